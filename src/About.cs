using Android.App;
using Android.OS;
using Android.Widget;

namespace DORREZO
{
    /// <summary>
    /// Shows the app's name (from the layout) and the version of this build; Back closes it.
    /// </summary>
    [Activity(Label = "About", Icon = "@drawable/gicon")]
    public class About : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.About);

            FindViewById<TextView>(Resource.Id.aboutVersion).Text = "Version " + typeof(About).Assembly.GetName().Version.ToString(2);
        }
    }
}
