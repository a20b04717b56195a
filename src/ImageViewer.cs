/*
 * Shows one image file, named by the "filepath" extra, in a zoomable WebView on black. The
 * starting scale makes the image's width fit the screen's width.
 */
using Android.App;
using Android.OS;
using Android.Webkit;
using Android.Graphics;

namespace DORREZO
{
	[Activity (Label = "GVIS Image Viewer", Icon = "@drawable/gicon")]			
	public class ImageViewer : Activity
	{
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			SetContentView (Resource.Layout.ImageViewer);
			string filepath = Intent.GetStringExtra("filepath");

			WebView webview = FindViewById<WebView> (Resource.Id.imagebrowser);
			webview.Settings.BuiltInZoomControls = true;


			webview.SetInitialScale (getScale (filepath));
			webview.SetBackgroundColor (Color.Black);
			webview.LoadUrl ("file://" + filepath);
		}

		public override void OnBackPressed ()
		{
			base.OnBackPressed ();
			Finish ();
		}

		/// <summary>
		/// Returns the scale as a percent: screen width divided by image width, times 100. A
		/// 1080-pixel screen and a 2160-pixel-wide image give 50. The whole bitmap is decoded just
		/// to read its width.
		/// </summary>
		int getScale(string filepath){
			Bitmap bm = BitmapFactory.DecodeFile (filepath);
			int pixelsWidth = Resources.DisplayMetrics.WidthPixels;
			return (int)((pixelsWidth/(double)bm.Width) * 100);
		}
	}
}
