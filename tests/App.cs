using System;
using System.IO;
using System.Runtime.InteropServices;
using Android.App;
using Android.Widget;
using DORREZO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DORREZO.Tests
{
    // Starts the app in the stand-in host the way the start does, one test at a time.
    static class App
    {
        [DllImport("libc", EntryPoint = "setenv")]
        static extern int setenv(string name, string value, int overwrite);

        public static string Storage;

        public static void Setting(string name, string value)
        {
            Environment.SetEnvironmentVariable(name, value);
            setenv(name, value ?? "", 1);
        }

        public static DORREZOActivity Start(string ssid)
        {
            Host.Reset();
            Storage = Path.Combine(Path.GetTempPath(), "dorrezo-" + Guid.NewGuid().ToString("N"));
            Setting("ANDROID_STORAGE_DIR", Storage);
            Setting("ANDROID_SSID", ssid);
            Setting("DORREZO_WIFI_HOST", "127.0.0.1");
            Host.Launch(typeof(DORREZOActivity).Assembly);
            Assert.True(Host.WaitUntil(() => Host.Top is DORREZOActivity), "the splash screen closes by itself");
            return (DORREZOActivity)Host.Top;
        }

        public static string Text(int id) => Host.Run(() => Host.Top.FindViewById<TextView>(id).Text);

        public static bool Until(Func<bool> condition, int timeoutMs = 20000) => Host.WaitUntil(condition, timeoutMs);
    }
}
