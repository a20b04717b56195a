using System.IO;
using Android.App;
using Android.Graphics;
using Android.Widget;
using Xunit;

namespace DORREZO.Tests
{
    public class UsbCameraTests
    {
        static Bitmap Shown(DORREZOActivity main) => Host.Run(() => main.FindViewById<ImageView>(Resource.Id.imageView).Bitmap);

        static int Gray(Bitmap b, int x, int y)
        {
            int[] pixel = new int[1];
            b.GetPixels(pixel, 0, 1, x, y, 1, 1);
            return pixel[0] & 0xFF;
        }

        // The picture itself, uncropped: cladding at the centre, ferrule in the corner.
        static bool IsLiveFrame(Bitmap b) => b != null && b.Width == 640 && b.Height == 480
            && Gray(b, 320, 240) == Pictures.Cladding && Gray(b, 20, 20) == Pictures.Ferrule;

        [Fact]
        public void DirectCameraShowsLiveFramesAndAnalyzeGradesOne()
        {
            string picture = Path.Combine(Path.GetTempPath(), "usbcam-" + System.Guid.NewGuid().ToString("N") + ".ppm");
            App.Setting("IMAGEPROC_PICTURE", Pictures.Ppm(Pictures.Fibre(), picture));
            try
            {
                var main = App.Start("HomeNetwork");
                Assert.Contains("Direct Camera Started", Host.Toasts);
                Assert.True(App.Until(() => IsLiveFrame(Shown(main))), "a live frame is shown");

                Assert.True(Host.Click("button3"));
                Assert.True(App.Until(() => App.Text(Resource.Id.SelectedImageText) != ""), "the frame is graded");
                Assert.Equal("PASS", App.Text(Resource.Id.SelectedImageText));
                Assert.Equal(("PASS", "P", "P", "P"), (App.Text(Resource.Id.textResults1), App.Text(Resource.Id.textViewR14),
                    App.Text(Resource.Id.textViewR25), App.Text(Resource.Id.textViewR34)));
                Bitmap annotated = Shown(main);
                Assert.InRange(annotated.Width, 276, 300);
                Assert.Equal(annotated.Width, annotated.Height);
                System.Threading.Thread.Sleep(300);
                Assert.Same(annotated, Shown(main));

                Assert.True(Host.Click("button4"));
                Assert.True(App.Until(() => IsLiveFrame(Shown(main))), "live frames again");
                Assert.Equal(("", "Press Analyze to Begin Test"), (App.Text(Resource.Id.SelectedImageText), App.Text(Resource.Id.textResults1)));
            }
            finally
            {
                App.Setting("IMAGEPROC_PICTURE", null);
                Host.Reset();
                File.Delete(picture);
            }
        }
    }
}
