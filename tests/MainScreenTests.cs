using Android.App;
using Android.Views;
using Android.Widget;
using Xunit;

namespace DORREZO.Tests
{
    public class MainScreenTests
    {
        [Fact]
        public void WithoutCameraNetworkOrUsbCameraShowsNoDevice()
        {
            App.Setting("IMAGEPROC_PICTURE", null);
            var main = App.Start("HomeNetwork");

            Assert.Equal("No Milalio Wireless Device Found", App.Text(Resource.Id.textResults1));
            Assert.Equal("", App.Text(Resource.Id.SelectedImageText));
            Assert.Equal(ViewStates.Invisible, Host.Run(() => main.FindViewById<TableLayout>(Resource.Id.tableResults).Visibility));
            Assert.DoesNotContain("Direct Camera Started", Host.Toasts);
        }
    }
}
