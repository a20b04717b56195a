using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.App;
using Android.OS;

namespace DORREZO
{
    /// <summary>
    /// Grid adapter for thumbnails; the id array is empty, so Count is 0 and GetView is never
    /// called.
    /// </summary>
    public class ImageAdapter : BaseAdapter
    {
        Context context;
        int[] thumbIds = new int[] { };

        public ImageAdapter(Context c)
        {
            context = c;
        }

        //---returns the number of images---
        public override int Count
        {
            get
            {
                return thumbIds.Length;
            }
        }
        //---returns the ID of an item---
        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {
            return 0;
        }
        //---returns an ImageView view---
        public override global::Android.Views.View GetView(int position, global::Android.Views.View convertView, ViewGroup parent)
        {
            ImageView imageView;
            if (convertView == null)
            {
                imageView = new ImageView(context);
                // Fixed 85 x 85 cells, center-cropped, with 8 px padding on each side.
                imageView.LayoutParameters = new AbsListView.LayoutParams(85, 85);
                imageView.SetScaleType(ImageView.ScaleType.CenterCrop);
                imageView.SetPadding(8, 8, 8, 8);
            }
            else
                imageView = (ImageView)convertView;

            // Position must be below Count, or the array index throws.
            imageView.SetImageResource(thumbIds[position]);
            return imageView;
        }

       
    }
}
