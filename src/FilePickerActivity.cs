/*
 * Shows the FileListView layout in a support-library FragmentActivity. OnCreate sets only that
 * layout, and pressing back closes the screen.
 */
using System.IO;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using File = System.IO.File;
using Activity = Android.Support.V4.App.FragmentActivity;

namespace DORREZO
{
	[Activity (Label = "@string/ApplicationName", Icon = "@drawable/gicon")]			
	public class FilePickerActivity : Activity
	{
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			SetContentView (Resource.Layout.FileListView);

		}

		public override void OnBackPressed ()
		{
			base.OnBackPressed ();
			Finish ();
		}
	}

}
