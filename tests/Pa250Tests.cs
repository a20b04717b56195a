using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Devices;
using Xunit;

namespace DORREZO.Tests
{
    public class Pa250Tests
    {
        const string Url = "http://127.0.0.1:8080/640x480";

        static int Gray(Bitmap bitmap, int x, int y)
        {
            int[] pixel = new int[1];
            bitmap.GetPixels(pixel, 0, 1, x, y, 1, 1);
            return pixel[0] & 0xFF;
        }

        [Fact]
        public void LiveFramesAnalyzeAndLiveAgain()
        {
            App.Setting("DORREZO_PA250_URL", Url);
            using (var camera = new Pa250Camera(Pictures.Jpeg(Pictures.Fibre(300, 250, 48, (566, 422, 8)))))
            {
                camera.Start();
                var main = App.Start("PA250-1");
                var view = Host.Run(() => main.FindViewById<ImageView>(Resource.Id.imageView));
                int width = DORREZOActivity.widthInPixels, height = (int)(width * 0.75);
                // The 544 x 408 crop from (32, 24) to (576, 432), scaled to the view: the disk and a spot
                // near the corner land where that scale puts them.
                double scale = width / 544.0;
                Func<int, int, int> at = (x, y) => Gray(view.Bitmap, (int)((x - 32) * scale), (int)((y - 24) * scale));
                Func<bool> liveFrame = () => view.Bitmap.Width == width && view.Bitmap.Height == height
                    && at(300, 250) > 150 && at(300 - 44, 250) > 150 && at(300 - 52, 250) < 100 && at(566, 422) < 40 && at(550, 422) > 40;
                Assert.True(App.Until(liveFrame), "a live frame is shown");

                Assert.Equal("Analyzing", Host.Run(() =>
                {
                    main.FindViewById<Button>(Resource.Id.button3).PerformClick();
                    return main.FindViewById<TextView>(Resource.Id.textResults1).Text;
                }));
                Assert.True(App.Until(() => App.Text(Resource.Id.SelectedImageText) == "PASS"));
                Assert.Equal(Color.Green.ToArgb(), Host.Run(() => main.FindViewById<TextView>(Resource.Id.SelectedImageText).CurrentTextColor));
                Assert.Equal("PASS", App.Text(Resource.Id.textResults1));
                Assert.Equal(new[] { "P", "P", "P" }, new[] { Resource.Id.textViewR14, Resource.Id.textViewR25, Resource.Id.textViewR34 }.Select(App.Text));
                Assert.Equal(ViewStates.Visible, Host.Run(() => main.FindViewById<TableLayout>(Resource.Id.tableResults).Visibility));
                Assert.NotEqual(width, Host.Run(() => view.Bitmap.Width));

                Host.Click("button3");
                Assert.Contains("Please click Live before you Analyze", Host.Toasts);
                Assert.Equal("PASS", App.Text(Resource.Id.SelectedImageText));

                Host.Click("button4");
                Assert.Equal("", App.Text(Resource.Id.SelectedImageText));
                Assert.Equal("Press Analyze to Begin Test", App.Text(Resource.Id.textResults1));
                Assert.Equal("", App.Text(Resource.Id.textViewR14));
                Assert.True(App.Until(liveFrame), "frames stream again after Live");
            }
        }

        [Fact]
        public void DecoderRaisesWholeFramesOnTheCallersThreadAndErrors()
        {
            var noise = new Random(4);
            Bitmap big = Pictures.Fibre();
            big.SetPixels(Enumerable.Range(0, 640 * 480).Select(i => unchecked((int)0xFF000000) | noise.Next(0x1000000)).ToArray(), 0, 640, 0, 0, 640, 480);
            byte[] large = Pictures.Jpeg(big), small = Pictures.Jpeg(Pictures.Fibre());
            Assert.True(large.Length > 3 * 65536, "a frame spans several reads");

            var frames = new List<byte[]>();
            var errors = new List<Exception>();
            bool onUi = true;
            var decoder = new MjpegDecoder();
            decoder.FrameReady += (s, e) => { onUi &= Host.OnUiThread; frames.Add(e.FrameBuffer); };
            decoder.Error += (s, e) => { onUi &= Host.OnUiThread; errors.Add(e.GetException()); };
            using (var camera = new Pa250Camera(large))
            {
                camera.Start();
                Host.Run(() => decoder.ParseStream(new Uri(Url)));
                Assert.True(App.Until(() => frames.Count >= 2));
                camera.Picture = small;
                Assert.True(App.Until(() => frames.Count(f => f.Length == small.Length) >= 2));
                Assert.True(Host.Run(() => frames.All(f => f.SequenceEqual(f.Length == large.Length ? large : small))));
                Assert.Empty(Host.Run(() => errors.ToList()));
            }
            Assert.True(App.Until(() => errors.Count == 1), "a broken stream raises Error");

            Host.Run(() => decoder.ParseStream(new Uri(Url)));
            Assert.True(App.Until(() => errors.Count == 2), "a refused connection raises Error");
            Assert.IsType<HttpRequestException>(Host.Run(() => errors[1]));
            Assert.True(Host.Run(() => onUi));
        }
    }
}
