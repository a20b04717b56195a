// Stands in for the Android platform: the widgets, layouts, list adapters and toasts the app uses.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        string text = "";
        internal bool TextColorSet;

        public TextView(Context context) : base(context)
        {
        }

        public string Text
        {
            get => text;
            set => text = value ?? "";
        }

        public int CurrentTextColor { get; private set; } = Color.Black.ToArgb();

        public void SetTextColor(Color color)
        {
            CurrentTextColor = color.ToArgb();
            TextColorSet = true;
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public class RadioButton : Button
    {
        bool isChecked;

        public RadioButton(Context context) : base(context)
        {
        }

        // Checking one button of a RadioGroup unchecks the others.
        public bool Checked
        {
            get => isChecked;
            set
            {
                isChecked = value;
                if (value && Parent is RadioGroup group)
                    foreach (RadioButton other in group.Children.OfType<RadioButton>().Where(b => b != this))
                        other.isChecked = false;
            }
        }

        public override bool PerformClick()
        {
            if (!Checked)
                Checked = true;
            return base.PerformClick();
        }
    }

    public class ImageView : View
    {
        public enum ScaleType
        {
            CenterCrop,
            FitCenter
        }

        public ImageView(Context context) : base(context)
        {
        }

        // The picture shown, for the host's screen dump and drawing cache.
        public Bitmap Bitmap { get; private set; }

        public int ResourceId { get; private set; }

        public void SetImageBitmap(Bitmap bm)
        {
            Bitmap = bm;
            ResourceId = 0;
        }

        public void SetImageResource(int resId)
        {
            ResourceId = resId;
            Bitmap = null;
        }

        public void SetMaxWidth(int maxWidth)
        {
        }

        public void SetMaxHeight(int maxHeight)
        {
        }

        public void SetScaleType(ScaleType scaleType)
        {
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context)
        {
        }
    }

    public class TableLayout : LinearLayout
    {
        public TableLayout(Context context) : base(context)
        {
        }
    }

    public class TableRow : LinearLayout
    {
        public TableRow(Context context) : base(context)
        {
        }
    }

    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context) : base(context)
        {
        }
    }

    public class AbsListView : ViewGroup
    {
        public AbsListView(Context context) : base(context)
        {
        }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }

    public class ListView : AbsListView
    {
        internal Action<View, int, long> ItemClick;

        public ListView(Context context) : base(context)
        {
        }

        public IListAdapter Adapter { get; set; }

        public bool PerformItemClick(View view, int position, long id)
        {
            ItemClick?.Invoke(view, position, id);
            return ItemClick != null;
        }
    }

    public interface IListAdapter
    {
        int Count { get; }

        long GetItemId(int position);

        View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        public abstract int Count { get; }

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);
    }

    public class ArrayAdapter<T> : Java.Lang.Object, IListAdapter
    {
        readonly Context context;
        readonly int resource;
        readonly int textViewResourceId;
        readonly List<T> items;

        public ArrayAdapter(Context context, int resource, int textViewResourceId, IList<T> objects)
        {
            this.context = context;
            this.resource = resource;
            this.textViewResourceId = textViewResourceId;
            items = new List<T>(objects);
        }

        public virtual int Count => items.Count;

        public T GetItem(int position) => items[position];

        public virtual long GetItemId(int position) => position;

        public void Clear() => items.Clear();

        public void AddAll(ICollection<T> collection) => items.AddRange(collection);

        // The list asks the adapter for its rows whenever it is shown, so there is nothing to redraw.
        public void NotifyDataSetChanged()
        {
        }

        public void NotifyDataSetInvalidated()
        {
        }

        public virtual View GetView(int position, View convertView, ViewGroup parent)
        {
            View row = convertView ?? new LayoutInflater(context).Inflate(resource, parent, false);
            ((row as TextView) ?? row.FindViewById<TextView>(textViewResourceId)).Text = items[position]?.ToString();
            return row;
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    // A toast is printed on the console and kept for the host's screen dump.
    public class Toast : Java.Lang.Object
    {
        string text;

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast { text = text };
        }

        public void Show()
        {
            Host.AddToast(text);
        }
    }
}
