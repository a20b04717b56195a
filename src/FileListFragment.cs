using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using ListFragment = Android.Support.V4.App.ListFragment;

namespace DORREZO
{
	/// <summary>
	/// Lists the visible files and folders of Pictures/RENRODEX. Picking a folder lists it;
	/// picking a file hands its full path back to the caller as "filepath".
	/// </summary>
	public class FileListFragment : ListFragment
	{
		private FileListAdapter _adapter;
		private string _directory = Android.OS.Environment.GetExternalStoragePublicDirectory (Android.OS.Environment.DirectoryPictures) + "/RENRODEX";

		public override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			_adapter = new FileListAdapter (Activity, new FileSystemInfo[0]);
			ListAdapter = _adapter;
		}

		public override void OnResume ()
		{
			base.OnResume ();
			RefreshFilesList (_directory);
		}

		public override void OnListItemClick (ListView l, View v, int position, long id)
		{
			var fsi = _adapter.GetItem (position);
			if (fsi.IsDirectory ()) {
				RefreshFilesList (fsi.FullName);
			} else {
				var intent = new Intent ();
				intent.PutExtra ("filepath", fsi.FullName);
				Activity.SetResult (Result.Ok, intent);
				Activity.Finish ();
			}
		}

		private void RefreshFilesList (string directory)
		{
			try {
				// Sorted by name so the rows keep the same order on every file system.
				var visible = new DirectoryInfo (directory).GetFileSystemInfos ()
					.Where (item => item.IsVisible ())
					.OrderBy (item => item.Name, StringComparer.Ordinal);
				_adapter.AddDirectoryContents (visible);
				_directory = directory;
			} catch (Exception) {
				Toast.MakeText (Activity, "Cannot open " + directory, ToastLength.Short).Show ();
			}
		}
	}
}
