// Stands in for the Android platform: views, view groups, layout and menu inflation from the app's Resources folder, windows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Support.V4.App;
using Android.Views.Animations;
using Android.Widget;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public class View : Java.Lang.Object
    {
        float x;
        Bitmap drawingCache;
        internal ViewGroup Parent;

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public int Id { get; set; }

        public bool Enabled { get; set; } = true;

        public ViewStates Visibility { get; set; }

        public Java.Lang.Object Tag { get; set; }

        public bool DrawingCacheEnabled { get; set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public event EventHandler Click;

        public event EventHandler<LongClickEventArgs> LongClick;

        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus)
            {
                HasFocus = hasFocus;
            }

            public bool HasFocus { get; }
        }

        // Clicks whatever the enabled state, as Android's performClick does.
        public virtual bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        public bool PerformLongClick()
        {
            var e = new LongClickEventArgs(true);
            LongClick?.Invoke(this, e);
            return LongClick != null && e.Handled;
        }

        internal void ChangeFocus(bool hasFocus)
        {
            FocusChange?.Invoke(this, new FocusChangeEventArgs(hasFocus));
        }

        public float GetX() => x;

        public void SetX(float x) => this.x = x;

        public void SetMinimumWidth(int minWidth)
        {
        }

        public void SetMinimumHeight(int minHeight)
        {
        }

        public void SetPadding(int left, int top, int right, int bottom)
        {
        }

        public void StartAnimation(Animation animation)
        {
        }

        public void SetBackgroundColor(Color color)
        {
        }

        // The stand-in renders no layout: a view's picture is that of the ImageView it is or holds.
        public void BuildDrawingCache()
        {
            Bitmap shown = Find<ImageView>(v => v is ImageView image && image.Bitmap != null)?.Bitmap;
            drawingCache = shown?.Copy(Bitmap.Config.Argb8888, true);
        }

        public void DestroyDrawingCache()
        {
            drawingCache = null;
        }

        public Bitmap GetDrawingCache(bool autoScale)
        {
            if (DrawingCacheEnabled)
                BuildDrawingCache();
            return drawingCache;
        }

        public View FindViewById(int id)
        {
            return Find<View>(v => v.Id == id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewById(id);
        }

        // Depth first, this view included.
        internal T Find<T>(Func<View, bool> match) where T : View
        {
            if (match(this))
                return (T)this;
            if (this is ViewGroup group)
                foreach (View child in group.Children)
                {
                    T found = child.Find<T>(match);
                    if (found != null)
                        return found;
                }
            return null;
        }
    }

    public class ViewGroup : View
    {
        internal readonly List<View> Children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public void AddView(View child)
        {
            child.Parent = this;
            Children.Add(child);
        }

        public class LayoutParams : Java.Lang.Object
        {
            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        static readonly string[] viewNamespaces = { "Android.Widget.", "Android.Views.", "Android.Webkit." };
        readonly Context context;

        internal LayoutInflater(Context context)
        {
            this.context = context;
        }

        public View Inflate(int resource, ViewGroup root)
        {
            return Inflate(resource, root, root != null);
        }

        // Reads Resources/layout/<name>.axml beside the app, the name taken from Resource.Layout.
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            View view = Create(XDocument.Load(Host.ResourceFile("layout", resource, "Layout", ".axml")).Root);
            if (root == null || !attachToRoot)
                return view;
            root.AddView(view);
            return root;
        }

        View Create(XElement element)
        {
            View view = element.Name.LocalName == "fragment" ? CreateFragment(element) : CreateView(element);
            string id = Attribute(element, "id");
            if (id != null)
                view.Id = Host.ParseId(id);
            if (view is TextView textView && Attribute(element, "text") != null)
                textView.Text = Host.ParseText(Attribute(element, "text"));
            if (Attribute(element, "visibility") is string visibility)
                view.Visibility = Enum.Parse<ViewStates>(visibility, true);
            view.Enabled = Attribute(element, "enabled") != "false";
            if (view is RadioButton button)
                button.Checked = Attribute(element, "checked") == "true";
            if (view is ViewGroup group && element.Name.LocalName != "fragment")
                foreach (XElement child in element.Elements())
                    group.AddView(Create(child));
            return view;
        }

        View CreateView(XElement element)
        {
            string name = element.Name.LocalName;
            Type type = name.Contains('.') ? FindType(name) : viewNamespaces.Select(ns => typeof(View).Assembly.GetType(ns + name)).FirstOrDefault(t => t != null);
            if (type == null)
                return element.HasElements ? new FrameLayout(context) : new View(context);
            return (View)Activator.CreateInstance(type, context);
        }

        // A <fragment class="..."/> (or android:name) is created and attached to the hosting activity.
        View CreateFragment(XElement element)
        {
            string name = (string)element.Attribute("class") ?? Attribute(element, "name");
            var fragment = (Fragment)Activator.CreateInstance(FindType(name) ?? throw new ArgumentException("no fragment class " + name));
            return ((FragmentActivity)context).Attach(fragment);
        }

        static Type FindType(string name)
        {
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
        }

        static string Attribute(XElement element, string name)
        {
            return (string)element.Attribute(Host.AndroidNs + name);
        }
    }

    public interface IMenu
    {
    }

    public interface IMenuItem
    {
        int ItemId { get; }
    }

    class OptionsMenu : IMenu
    {
        public readonly List<MenuItem> Items = new List<MenuItem>();
    }

    class MenuItem : IMenuItem
    {
        public int ItemId { get; set; }

        public string Title { get; set; }
    }

    public class MenuInflater : Java.Lang.Object
    {
        // Reads Resources/menu/<name>.xml: each <item> with android:id and android:title.
        public void Inflate(int menuRes, IMenu menu)
        {
            XNamespace android = Host.AndroidNs;
            foreach (XElement item in XDocument.Load(Host.ResourceFile("menu", menuRes, "Menu", ".xml")).Root.Elements("item"))
                ((OptionsMenu)menu).Items.Add(new MenuItem { ItemId = Host.ParseId((string)item.Attribute(android + "id")), Title = Host.ParseText((string)item.Attribute(android + "title")) });
        }
    }

    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 128
    }

    public enum WindowFeatures
    {
        NoTitle = 1
    }

    public class Window : Java.Lang.Object
    {
        internal WindowManagerFlags Flags;

        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask)
        {
            Flags = (Flags & ~mask) | (flags & mask);
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum ShowFlags
    {
        Implicit = 1
    }

    // There is no soft keyboard: text arrives through the host's typed commands.
    public class InputMethodManager : Java.Lang.Object
    {
        public bool ShowSoftInput(View view, ShowFlags flags)
        {
            return true;
        }
    }
}

namespace Android.Views.Animations
{
    // Nothing is drawn, so an animation has no visible effect.
    public class Animation : Java.Lang.Object
    {
        public long Duration { get; set; }

        public int RepeatCount { get; set; }
    }

    public class AlphaAnimation : Animation
    {
        public AlphaAnimation(float fromAlpha, float toAlpha)
        {
        }
    }
}
