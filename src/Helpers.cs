/*
 * Extension helpers: they get a LayoutInflater from a Context, sort FileSystemInfo entries by
 * their attributes, search a byte array for a pattern and run work with a time limit.
 */
using System.IO;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Java.Lang;

namespace DORREZO
{
	public static class Helpers
	{
		public static LayoutInflater GetLayoutInflater (this Context context)
		{
			return context.GetSystemService (Context.LayoutInflaterService).JavaCast<LayoutInflater> ();
		}

		public static bool IsDirectory (this FileSystemInfo fsi)
		{
			// A null entry counts as not a directory, so IsFile returns true for null.
			if (fsi == null)
				return false;
			return (fsi.Attributes & FileAttributes.Directory) == FileAttributes.Directory;
		}

		public static bool IsFile (this FileSystemInfo fsi)
		{
			return !IsDirectory (fsi);
		}

		/// <summary>
		/// Returns the index of the first match of pattern in array, or -1 if there is none. An
		/// empty pattern matches at 0.
		/// </summary>
		public static int Find (this byte[] array, byte[] pattern)
		{
			return System.MemoryExtensions.IndexOf (new System.ReadOnlySpan<byte> (array), pattern);
		}

		// Runs work on a pool thread and waits at most timeout ms; its own exception reaches the caller.
		public static object RunWithTimeout (System.Func<string, object> work, string arg, int timeout)
		{
			var task = System.Threading.Tasks.Task.Run (() => work (arg));
			// On timeout the task is not cancelled and keeps running on its pool thread.
			if (!((System.IAsyncResult)task).AsyncWaitHandle.WaitOne (timeout))
				throw new System.TimeoutException ();
			return task.GetAwaiter ().GetResult ();
		}

		public static bool IsVisible (this FileSystemInfo fsi)
		{
			// Null counts as hidden; any other entry is visible unless its Hidden attribute is
			// set.
			if (fsi == null)
				return false;
			return !((fsi.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden);
		}
	}


}
