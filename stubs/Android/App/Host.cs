// Stands in for the Android platform: the system side that runs the app (UI thread, back stack, resources) and what a person does on the screen.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public static class Host
    {
        internal static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static readonly Thread ui;
        static int pending;
        static readonly List<Exception> errors = new List<Exception>();
        static readonly List<string> toasts = new List<string>();
        static System.Type resource;

        internal static readonly List<Activity> Stack = new List<Activity>();
        internal static readonly List<AlertDialog> Dialogs = new List<AlertDialog>();
        internal static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Context)> Receivers = new List<(BroadcastReceiver, IntentFilter, Context)>();
        internal static readonly List<Service> Services = new List<Service>();
        internal static IMenu OpenMenu;

        static Host()
        {
            ui = new Thread(Loop) { IsBackground = true, Name = "UI" };
            ui.Start();
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new UiContext());
            foreach (Action action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    lock (errors)
                        errors.Add(e);
                    Console.Error.WriteLine("error on the UI thread: " + e);
                }
                finally
                {
                    Interlocked.Decrement(ref pending);
                }
            }
        }

        class UiContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Host.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }

        public static bool OnUiThread => Thread.CurrentThread == ui;

        public static void Post(Action action)
        {
            Interlocked.Increment(ref pending);
            queue.Add(action);
        }

        public static void Run(Action action) => Run<object>(() => { action(); return null; });

        // Runs on the UI thread and waits; the function's exception is thrown here.
        public static T Run<T>(Func<T> function)
        {
            if (OnUiThread)
                return function();
            var done = new TaskCompletionSource<T>();
            Post(() =>
            {
                try
                {
                    done.SetResult(function());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        // Waits until the UI queue is empty; throws what the UI thread failed with since the last wait.
        public static void WaitIdle()
        {
            while (!OnUiThread && Volatile.Read(ref pending) > 0)
                Thread.Sleep(2);
            lock (errors)
            {
                if (errors.Count == 0)
                    return;
                var failed = new AggregateException(errors);
                errors.Clear();
                throw failed;
            }
        }

        // Checks the condition on the UI thread until it holds or the time is up.
        public static bool WaitUntil(Func<bool> condition, int timeoutMs = 10000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!Run(condition))
            {
                if (DateTime.Now > end)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }

        public static Activity Launch(Assembly app)
        {
            System.Type main = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            return Launch(main);
        }

        public static Activity Launch(System.Type activity, Intent intent = null)
        {
            resource = activity.Assembly.GetType(activity.Namespace + ".Resource") ?? activity.Assembly.GetTypes().First(t => t.Name == "Resource");
            intent = intent ?? new Intent(Application.Context, activity);
            intent.Component = activity;
            Run(() => Activity.StartNow(null, intent, -1));
            WaitIdle();
            return Top;
        }

        public static Activity Top => Run(() => Stack.LastOrDefault());

        public static AlertDialog OpenDialog => Run(() => Dialogs.LastOrDefault());

        // A typed click: does nothing (and returns false) when the view is disabled.
        public static bool Click(string id) => Act(() =>
        {
            View view = FindOnScreen(id);
            if (view.Enabled)
                view.PerformClick();
            return view.Enabled;
        });

        public static bool LongClick(string id) => Act(() =>
        {
            View view = FindOnScreen(id);
            if (view.Enabled)
                view.PerformLongClick();
            return view.Enabled;
        });

        // Focuses the field (FocusChange fires) and then sets its text.
        public static void Type(string id, string text) => Act(() =>
        {
            var field = (TextView)FindOnScreen(id);
            object owner = (object)Dialogs.LastOrDefault(d => d.FindViewById(field.Id) == field) ?? Stack.Last();
            View old = owner is AlertDialog dialog ? dialog.Focused : ((Activity)owner).Focused;
            if (old != field)
            {
                old?.ChangeFocus(false);
                if (owner is AlertDialog d)
                    d.Focused = field;
                else
                    ((Activity)owner).Focused = field;
                field.ChangeFocus(true);
            }
            field.Text = text;
            return true;
        });

        public static bool Menu(string id) => Act(() =>
        {
            Activity top = TopOrThrow();
            IMenu menu = OpenMenu ?? top.CreateMenu();
            OpenMenu = null;
            IMenuItem item = ((OptionsMenu)menu).Items.FirstOrDefault(i => i.ItemId == IdOf(id)) ?? throw new ArgumentException("no menu item " + id);
            return top.SelectMenuItem(item);
        });

        public static bool Dialog(string button) => Act(() =>
        {
            AlertDialog dialog = Dialogs.LastOrDefault() ?? throw new InvalidOperationException("no dialog open");
            return dialog.Press(button);
        });

        public static bool Pick(int position) => Act(() =>
        {
            ListView list = TopOrThrow().Content.Find<ListView>(v => v is ListView) ?? throw new InvalidOperationException("no list on the screen");
            if (list.Adapter == null || position < 0 || position >= list.Adapter.Count)
                throw new ArgumentOutOfRangeException(nameof(position), "no row " + position);
            return list.PerformItemClick(list.Adapter.GetView(position, null, list), position, list.Adapter.GetItemId(position));
        });

        // Back closes an open dialog when it is cancelable, otherwise it goes to the top screen.
        public static void Back() => Act(() =>
        {
            AlertDialog dialog = Dialogs.LastOrDefault();
            if (dialog != null)
            {
                if (dialog.Cancelable)
                    dialog.Dismiss();
            }
            else
                TopOrThrow().OnBackPressed();
            return true;
        });

        static bool Act(Func<bool> action)
        {
            bool done = Run(action);
            WaitIdle();
            return done;
        }

        static Activity TopOrThrow() => Stack.LastOrDefault() ?? throw new InvalidOperationException("no screen open");

        static View FindOnScreen(string id)
        {
            int number = IdOf(id);
            foreach (AlertDialog dialog in Enumerable.Reverse(Dialogs))
            {
                View found = dialog.FindViewById(number);
                if (found != null)
                    return found;
            }
            return TopOrThrow().FindViewById(number) ?? throw new ArgumentException("no view " + id + " on the screen");
        }

        // The top screen, any open dialog and menu, and the toasts since the last Show.
        public static string Show() => Run(() =>
        {
            var text = new StringBuilder();
            Activity top = Stack.LastOrDefault();
            text.AppendLine("screen: " + (top == null ? "none" : top.GetType().Name));
            if (top?.Content != null)
                Describe(top.Content, text);
            foreach (AlertDialog dialog in Dialogs)
            {
                text.AppendLine("dialog: " + Quote(dialog.Title) + (dialog.Message == null ? "" : " " + Quote(dialog.Message)));
                if (dialog.View != null)
                    Describe(dialog.View, text);
                text.AppendLine("  buttons: " + string.Join(" | ", dialog.Buttons.Select(b => b.Text)));
            }
            if (OpenMenu != null)
                text.AppendLine("menu: " + string.Join(" | ", ((OptionsMenu)OpenMenu).Items.Select(i => NameOf(i.ItemId, "Id") + " " + Quote(i.Title))));
            lock (toasts)
            {
                foreach (string toast in toasts)
                    text.AppendLine("toast: " + toast);
                toasts.Clear();
            }
            return text.ToString();
        });

        static void Describe(View view, StringBuilder text)
        {
            string name = view.Id == 0 ? null : NameOf(view.Id, "Id");
            if (name != null)
            {
                string line = "  " + name + ": ";
                if (view is TextView textView)
                {
                    line += Quote(textView.Text);
                    if (textView.TextColorSet)
                        line += " (" + ColorName(textView.CurrentTextColor) + ")";
                    if (view is RadioButton button)
                        line += button.Checked ? " [checked]" : " [unchecked]";
                }
                else if (view is ImageView image)
                    line += image.Bitmap != null ? "picture " + image.Bitmap.Width + "x" + image.Bitmap.Height
                        : image.ResourceId != 0 ? "@drawable/" + NameOf(image.ResourceId, "Drawable") : "no picture";
                else if (view is Webkit.WebView web)
                    line += "page " + Quote(web.Url) + " at " + web.InitialScale + "%";
                else
                    line += view.GetType().Name;
                if (!view.Enabled)
                    line += " [disabled]";
                if (view.Visibility != ViewStates.Visible)
                    line += " [" + view.Visibility.ToString().ToLowerInvariant() + "]";
                text.AppendLine(line);
                if (view is ListView list && list.Adapter != null)
                    for (int i = 0; i < list.Adapter.Count; i++)
                    {
                        View row = list.Adapter.GetView(i, null, list);
                        var texts = new List<string>();
                        row.Find<View>(v => { if (v is TextView t) texts.Add(t.Text); return false; });
                        text.AppendLine("    [" + i + "] " + Quote(string.Join(" ", texts)));
                    }
            }
            if (view is ViewGroup group && !(view is ListView))
                foreach (View child in group.Children)
                    Describe(child, text);
        }

        static string Quote(string s) => "\"" + OneLine(s) + "\"";

        static string OneLine(string s) => Regex.Replace(s ?? "", @"\s*\n\s*", " ");

        static string ColorName(int argb)
        {
            foreach (var (name, color) in new[] { ("black", Graphics.Color.Black), ("white", Graphics.Color.White), ("red", Graphics.Color.Red), ("green", Graphics.Color.Green), ("yellow", Graphics.Color.Yellow) })
                if (color.ToArgb() == argb)
                    return name;
            return "#" + argb.ToString("X8");
        }

        // The toasts since the last Show, oldest first.
        public static string[] Toasts
        {
            get
            {
                lock (toasts)
                    return toasts.ToArray();
            }
        }

        internal static void AddToast(string text)
        {
            lock (toasts)
                toasts.Add(OneLine(text));
            Console.WriteLine("toast: " + OneLine(text));
        }

        // Delivers a broadcast on the UI thread to every registered receiver whose filter has its action.
        internal static void Broadcast(Intent intent) => Post(() =>
        {
            foreach (var r in Receivers.Where(r => r.Filter.HasAction(intent.Action)).ToList())
                r.Receiver.OnReceive(r.Context, intent);
        });

        // Finishes every screen and service and forgets receivers, dialogs, menus, toasts and errors.
        public static void Reset()
        {
            Run(() =>
            {
                Dialogs.Clear();
                OpenMenu = null;
                foreach (Activity activity in Enumerable.Reverse(Stack).ToList())
                    Quietly(activity.Destroy);
                Stack.Clear();
                foreach (Service service in Services)
                    Quietly(service.OnDestroy);
                Services.Clear();
                Receivers.Clear();
            });
            try
            {
                WaitIdle();
            }
            catch (AggregateException)
            {
            }
            lock (toasts)
                toasts.Clear();
        }

        static void Quietly(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("error while resetting: " + e.Message);
            }
        }

        // The app's Resource class: nested Layout, Id, Menu, Drawable constants.
        internal static string NameOf(int value, string kind)
        {
            FieldInfo field = resource?.GetNestedType(kind)?.GetFields().FirstOrDefault(f => f.IsStatic && Equals(f.GetValue(null), value));
            return field?.Name;
        }

        internal static int IdOf(string name)
        {
            object value = resource?.GetNestedType("Id")?.GetField(name)?.GetValue(null);
            return value as int? ?? throw new ArgumentException("no id " + name + " in Resource.Id");
        }

        internal static string ResourceFile(string folder, int value, string kind, string extension)
        {
            string name = NameOf(value, kind) ?? throw new ArgumentException("no Resource." + kind + " with value " + value);
            return Path.Combine(AppContext.BaseDirectory, "Resources", folder, name + extension);
        }

        // Resolves @+id/x, @id/x, @android:id/x and @string/x as the resource compiler does.
        internal static int ParseId(string value)
        {
            if (value.StartsWith("@android:id/"))
                return (int)typeof(Android.Resource.Id).GetFields().First(f => f.Name.Equals(value.Substring(12), StringComparison.OrdinalIgnoreCase)).GetValue(null);
            return IdOf(value.Substring(value.IndexOf('/') + 1));
        }

        internal static string ParseText(string value)
        {
            if (value == null || !value.StartsWith("@string/"))
                return value;
            string folder = Path.Combine(AppContext.BaseDirectory, "Resources", "values");
            return Directory.GetFiles(folder, "*.xml").SelectMany(f => XDocument.Load(f).Root.Elements("string"))
                .FirstOrDefault(e => (string)e.Attribute("name") == value.Substring(8))?.Value ?? value;
        }
    }
}
