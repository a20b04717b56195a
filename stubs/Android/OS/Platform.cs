// Stands in for the Android platform: Bundle, binders, storage folders, logging, display metrics, Wi-Fi state and the framework's resource ids.
using System;
using System.IO;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }

    public interface IBinder
    {
    }

    public class RemoteException : Exception
    {
    }

    // External storage is ANDROID_STORAGE_DIR ("storage" in the current directory); app data is ANDROID_DATA_DIR ("<storage>/data").
    public static class Environment
    {
        public const string DirectoryPictures = "Pictures";
        public const string DirectoryDownloads = "Download";

        static string StoragePath => Path.GetFullPath(System.Environment.GetEnvironmentVariable("ANDROID_STORAGE_DIR") ?? "storage");

        internal static string AppDataPath => Path.GetFullPath(System.Environment.GetEnvironmentVariable("ANDROID_DATA_DIR") ?? Path.Combine(StoragePath, "data"));

        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            return new Java.IO.File(Path.Combine(StoragePath, type));
        }
    }
}

namespace Android.Util
{
    public enum LogPriority
    {
        Verbose = 2,
        Debug = 3,
        Info = 4,
        Warn = 5,
        Error = 6
    }

    // Warnings and errors go to standard error; quieter messages are dropped.
    public static class Log
    {
        public static int WriteLine(LogPriority priority, string tag, string msg)
        {
            if (priority >= LogPriority.Warn)
                Console.Error.WriteLine(priority.ToString()[0] + "/" + tag + ": " + msg);
            return 0;
        }

        public static int Debug(string tag, string msg) => WriteLine(LogPriority.Debug, tag, msg);
    }

    public class LogPrinter : Java.Lang.Object
    {
        public LogPrinter(LogPriority priority, string tag)
        {
        }
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }

        public int HeightPixels { get; set; }

        public float Density => WidthPixels / 360f;
    }
}

namespace Android.Net.Wifi
{
    // The network the phone is joined to is ANDROID_SSID.
    public class WifiManager : Java.Lang.Object
    {
        public WifiInfo ConnectionInfo => new WifiInfo { SSID = System.Environment.GetEnvironmentVariable("ANDROID_SSID") ?? "<unknown ssid>" };
    }

    public class WifiInfo : Java.Lang.Object
    {
        public string SSID { get; internal set; }

        public override string ToString() => "SSID: " + SSID;
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}

namespace Android
{
    public static class Resource
    {
        public static class Id
        {
            public const int Text1 = 16908308;
        }

        public static class Attribute
        {
            public const int AlertDialogIcon = 16843605;
        }
    }
}
