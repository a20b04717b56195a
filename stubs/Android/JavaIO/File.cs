// Stands in for the Android platform: Java.IO.File and FileOutputStream over the local file system.
using System.IO;

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public static readonly string Separator = "/";

        public File(string pathname)
        {
            Path = pathname;
        }

        public string Path { get; }

        public string Name => System.IO.Path.GetFileName(Path);

        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        public File AbsoluteFile => new File(AbsolutePath);

        public bool Exists()
        {
            return System.IO.File.Exists(Path) || Directory.Exists(Path);
        }

        // True only when the folder did not exist and has been made, parents included.
        public bool Mkdirs()
        {
            if (Exists())
                return false;
            Directory.CreateDirectory(Path);
            return true;
        }

        public override string ToString()
        {
            return Path;
        }
    }

    public class FileOutputStream : Java.Lang.Object
    {
        private readonly FileStream stream;

        // Creates or empties the file as Java does.
        public FileOutputStream(string name)
        {
            stream = new FileStream(name, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
        }

        public void Close()
        {
            stream.Dispose();
        }
    }
}
