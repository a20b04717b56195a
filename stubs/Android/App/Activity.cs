// Stands in for the Android platform: activities with their lifecycle and results, services, the application context and the manifest attributes.
using System;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    public class Activity : Context
    {
        Activity caller;
        int requestCode = -1;
        Result resultCode = Result.Canceled;
        Intent resultData;
        bool finishing;
        readonly Window window = new Window();
        internal ViewGroup Content;
        internal View Focused;

        public Intent Intent { get; set; }

        public LayoutInflater LayoutInflater => new LayoutInflater(this);

        public MenuInflater MenuInflater => new MenuInflater();

        public Window Window => window;

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public virtual void OnAttachedToWindow()
        {
        }

        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual bool OnCreateOptionsMenu(IMenu menu)
        {
            return true;
        }

        public virtual bool OnPrepareOptionsMenu(IMenu menu)
        {
            return true;
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item)
        {
            return false;
        }

        public bool RequestWindowFeature(WindowFeatures featureId)
        {
            return true;
        }

        public void SetContentView(int layoutResID)
        {
            Content = new Widget.FrameLayout(this);
            LayoutInflater.Inflate(layoutResID, Content);
        }

        public View FindViewById(int id)
        {
            return Content?.FindViewById(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewById(id);
        }

        public void OpenOptionsMenu()
        {
            Host.OpenMenu = CreateMenu();
        }

        internal IMenu CreateMenu()
        {
            var menu = new OptionsMenu();
            OnCreateOptionsMenu(menu);
            OnPrepareOptionsMenu(menu);
            return menu;
        }

        internal bool SelectMenuItem(IMenuItem item)
        {
            return OnOptionsItemSelected(item);
        }

        // Runs at once on the UI thread, otherwise queues the action there.
        public void RunOnUiThread(Action action)
        {
            if (Host.OnUiThread)
                action();
            else
                Host.Post(action);
        }

        public void StartActivity(Intent intent)
        {
            StartActivityForResult(intent, -1);
        }

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            Host.Post(() => StartNow(this, intent, requestCode));
        }

        public void SetResult(Result resultCode, Intent data)
        {
            this.resultCode = resultCode;
            resultData = data;
        }

        public virtual void Finish()
        {
            if (finishing)
                return;
            finishing = true;
            Host.Post(() =>
            {
                if (!Host.Stack.Contains(this))
                    return;
                bool top = Host.Stack.Last() == this;
                Host.Stack.Remove(this);
                Host.Dialogs.RemoveAll(d => d.Context == this);
                if (top)
                {
                    Host.OpenMenu = null;
                    OnPause();
                }
                if (requestCode >= 0 && Host.Stack.Contains(caller))
                    caller.OnActivityResult(requestCode, resultCode, resultData);
                if (top && Host.Stack.Count > 0)
                    Host.Stack.Last().Resume();
                OnDestroy();
            });
        }

        // The caller pauses, the new screen is created, resumed and attached to its window.
        internal static void StartNow(Activity caller, Intent intent, int requestCode)
        {
            var activity = (Activity)System.Activator.CreateInstance(intent.Component);
            activity.Intent = intent;
            activity.caller = caller;
            activity.requestCode = requestCode;
            Host.OpenMenu = null;
            Host.Stack.LastOrDefault()?.OnPause();
            Host.Stack.Add(activity);
            activity.OnCreate(null);
            activity.Resume();
            activity.OnAttachedToWindow();
        }

        void Resume()
        {
            OnResume();
            (this as Support.V4.App.FragmentActivity)?.ResumeFragments();
        }

        internal void Destroy()
        {
            finishing = true;
            OnPause();
            OnDestroy();
        }
    }

    public abstract class Service : Context
    {
        public virtual void OnStart(Intent intent, int startId)
        {
        }

        public virtual void OnDestroy()
        {
        }

        public abstract IBinder OnBind(Intent intent);
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class PendingIntent : Java.Lang.Object
    {
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, int flags)
        {
            return new PendingIntent();
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class MetaDataAttribute : Attribute
    {
        public MetaDataAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public string Resource { get; set; }
    }
}
