// Stands in for the Android platform: Context with its system services, intents, broadcasts and shared preferences kept in files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.App;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string UsbService = "usb";
        public const string WifiService = "wifi";
        public const string LayoutInflaterService = "layout_inflater";
        public const string InputMethodService = "input_method";

        static int startId;

        public Resources Resources => new Resources();

        public AssetManager Assets => new AssetManager();

        public object GetSystemService(string name)
        {
            switch (name)
            {
                case UsbService:
                    return Hardware.Usb.UsbManager.Instance;
                case WifiService:
                    return new Net.Wifi.WifiManager();
                case LayoutInflaterService:
                    return new Views.LayoutInflater(this);
                case InputMethodService:
                    return new Views.InputMethods.InputMethodManager();
                default:
                    return null;
            }
        }

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            return new SharedPreferences(name);
        }

        // Creates the service the first time; each start calls OnStart on the UI thread.
        public void StartService(Intent service)
        {
            Host.Post(() =>
            {
                Service running = Host.Services.FirstOrDefault(s => s.GetType() == service.Component);
                if (running == null)
                {
                    running = (Service)Activator.CreateInstance(service.Component);
                    Host.Services.Add(running);
                }
                running.OnStart(service, ++startId);
            });
        }

        public void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            Host.Run(() => Host.Receivers.Add((receiver, filter, this)));
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            Host.Run(() => Host.Receivers.RemoveAll(r => r.Receiver == receiver));
        }

        public void SendBroadcast(Intent intent)
        {
            Host.Broadcast(intent);
        }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";

        readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(Context packageContext, System.Type type)
        {
            Component = type;
        }

        internal System.Type Component;

        public string Action { get; set; }

        public string Type { get; private set; }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);

        public Intent PutExtra(string name, bool value) => Put(name, value);

        public Intent PutExtra(string name, int value) => Put(name, value);

        public Intent PutExtra(string name, IParcelable value) => Put(name, value);

        Intent Put(string name, object value)
        {
            extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name) => extras.GetValueOrDefault(name) as string;

        public bool GetBooleanExtra(string name, bool defaultValue) => extras.GetValueOrDefault(name) is bool value ? value : defaultValue;

        public int GetIntExtra(string name, int defaultValue) => extras.GetValueOrDefault(name) is int value ? value : defaultValue;

        public IParcelable GetParcelableExtra(string name) => extras.GetValueOrDefault(name) as IParcelable;
    }

    public class IntentFilter : Java.Lang.Object
    {
        readonly List<string> actions = new List<string>();

        public void AddAction(string action)
        {
            actions.Add(action);
        }

        public bool HasAction(string action)
        {
            return actions.Contains(action);
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    public enum FileCreationMode
    {
        Private = 0
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);

        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);

        bool Commit();

        void Apply();
    }

    // One JSON file per preferences name under ANDROID_DATA_DIR/shared_prefs.
    class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
    {
        static readonly object fileLock = new object();
        readonly string path;
        readonly Dictionary<string, string> changes = new Dictionary<string, string>();

        public SharedPreferences(string name)
        {
            path = Path.Combine(Android.OS.Environment.AppDataPath, "shared_prefs", name + ".json");
        }

        Dictionary<string, string> Read()
        {
            return File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
        }

        public string GetString(string key, string defValue)
        {
            lock (fileLock)
                return Read().GetValueOrDefault(key, defValue);
        }

        public ISharedPreferencesEditor Edit() => new SharedPreferences(Path.GetFileNameWithoutExtension(path));

        public ISharedPreferencesEditor PutString(string key, string value)
        {
            changes[key] = value;
            return this;
        }

        public bool Commit()
        {
            lock (fileLock)
            {
                Dictionary<string, string> values = Read();
                foreach (var change in changes)
                    values[change.Key] = change.Value;
                changes.Clear();
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonSerializer.Serialize(values));
            }
            return true;
        }

        public void Apply() => Commit();
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1
    }
}

namespace Android.Content.Res
{
    public enum Orientation
    {
        Portrait = 1,
        Landscape = 2
    }

    // The screen comes from ANDROID_SCREEN_WIDTH and ANDROID_SCREEN_HEIGHT (720 x 1280); density is width / 360.
    public class Resources : Java.Lang.Object
    {
        public Util.DisplayMetrics DisplayMetrics { get; } = new Util.DisplayMetrics
        {
            WidthPixels = Setting("ANDROID_SCREEN_WIDTH", 720),
            HeightPixels = Setting("ANDROID_SCREEN_HEIGHT", 1280)
        };

        public Configuration Configuration => new Configuration
        {
            Orientation = DisplayMetrics.HeightPixels >= DisplayMetrics.WidthPixels ? Orientation.Portrait : Orientation.Landscape
        };

        static int Setting(string name, int defaultValue)
        {
            return int.TryParse(System.Environment.GetEnvironmentVariable(name), out int value) ? value : defaultValue;
        }
    }

    public class Configuration : Java.Lang.Object
    {
        public Orientation Orientation { get; set; }
    }

    // The app's Assets folder beside its assemblies.
    public class AssetManager : Java.Lang.Object
    {
        public Stream Open(string fileName)
        {
            return File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Assets", fileName));
        }
    }
}
