/*
 * Shows a list of files and folders, each row holding a name and a folder or file icon.
 * AddDirectoryContents replaces the whole list and tells the view to redraw. GetView builds a row
 * or reuses one, and keeps the row's two child views in a FileListRowViewHolder stored in its Tag,
 * so FindViewById runs only once per row view.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using Java.Lang;

namespace DORREZO
{
	public class FileListAdapter : ArrayAdapter<FileSystemInfo>
	{
		#region Fields

		private readonly Context _context;

		#endregion

		#region Constructor

		public FileListAdapter (Context context, IList<FileSystemInfo> fsi) : base (context, Resource.Layout.FileView, Android.Resource.Id.Text1, fsi)
		{
			_context = context;
		}

		#endregion



		#region Methods

		/// <summary>
		/// The list is cleared first, so old entries never mix with the new ones. An empty sequence
		/// leaves the adapter empty and reports the data as invalid rather than changed.
		/// </summary>
		public void AddDirectoryContents (IEnumerable<FileSystemInfo> directoryContents)
		{
			Clear ();
			if (directoryContents.Any ()) {
				AddAll (directoryContents.ToArray ());
				NotifyDataSetChanged ();
			} else {
				NotifyDataSetInvalidated ();
			}
		}

		#endregion

		#region Overrides

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			var fsi = GetItem (position);

			FileListRowViewHolder vh;
			View ret;
			// A null convertView means no row is free to reuse. The new row is inflated with
			// attachToRoot false, which leaves adding it to parent to the list.
			if (convertView == null) {
				ret = _context.GetLayoutInflater ().Inflate (Resource.Layout.FileView, parent, false);
				vh = new FileListRowViewHolder (
					ret.FindViewById<TextView> (Resource.Id.filetext),
					ret.FindViewById<ImageView> (Resource.Id.fileimage)
				);
				ret.Tag = vh;
			} else {
				ret = convertView;
				vh = (FileListRowViewHolder)ret.Tag;
			}

			// Directories get the folder icon; every other entry, including one whose IsDirectory
			// is false, gets the file icon.
			vh.Update (fsi.Name, fsi.IsDirectory () ? Resource.Drawable.folder : Resource.Drawable.file);

			return ret;
		}

		#endregion
	}	
	/// <summary>
	/// Derives from Java.Lang.Object because a view's Tag can hold only Java objects.
	/// </summary>
	public class FileListRowViewHolder : Java.Lang.Object
	{
		public FileListRowViewHolder (TextView textView, ImageView imageView)
		{
			TextView = textView;
			ImageView = imageView;
		}

		public ImageView ImageView { get; private set; }
		public TextView TextView { get; private set; }

		public void Update (string fileName, int fileImageResourceId)
		{
			TextView.Text = fileName;
			ImageView.SetImageResource (fileImageResourceId);
		}
	}
}
