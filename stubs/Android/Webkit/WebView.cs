// Stands in for the Android platform: Android.Webkit.WebView, which renders nothing and records what it was asked to show.
using Android.Content;

namespace Android.Webkit
{
    public class WebView : Android.Views.View
    {
        public WebView(Context context) : base(context)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();

        // The address last loaded and the initial zoom in percent (0 when never set).
        public string Url { get; private set; }

        public int InitialScale { get; private set; }

        public void SetInitialScale(int scaleInPercent)
        {
            InitialScale = scaleInPercent;
        }

        public void LoadUrl(string url)
        {
            Url = url;
        }
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool BuiltInZoomControls { get; set; }
    }
}
