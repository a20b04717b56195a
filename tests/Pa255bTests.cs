using System;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Android.App;
using Android.Graphics;
using Android.Widget;
using Devices;
using Xunit;

namespace DORREZO.Tests
{
    public class Pa255bTests
    {
        static readonly int[] Zones = { Resource.Id.textViewR14, Resource.Id.textViewR25, Resource.Id.textViewR34 };

        static int[] Pixels(Bitmap bitmap)
        {
            int[] pixels = new int[bitmap.Width * bitmap.Height];
            bitmap.GetPixels(pixels, 0, bitmap.Width, 0, 0, bitmap.Width, bitmap.Height);
            return pixels;
        }

        // The whole 640 x 480 frame scaled to the view: the disk in the middle, the ferrule at the corner.
        static bool LiveFrame(ImageView view)
        {
            int width = DORREZOActivity.widthInPixels, height = DORREZOActivity.previewHeight;
            if (view.Bitmap?.Width != width || view.Bitmap.Height != height)
                return false;
            int[] p = Pixels(view.Bitmap);
            return (p[height / 2 * width + width / 2] & 0xFF) > 150 && (p[10 * width + 10] & 0xFF) is > 40 and < 100;
        }

        static void Graded(string grade, Color color)
        {
            Assert.True(App.Until(() => App.Text(Resource.Id.SelectedImageText) == grade), grade);
            Assert.Equal(color.ToArgb(), Host.Run(() => Host.Top.FindViewById<TextView>(Resource.Id.SelectedImageText).CurrentTextColor));
            Assert.Equal(grade, App.Text(Resource.Id.textResults1));
        }

        static void Run(Action<DORREZOActivity, Pa255bCamera, PowerMeter, ImageView> test, int meterWavelength = 1)
        {
            // A USB meter left plugged in would take the Wavelength and dB/dBm buttons.
            Android.Hardware.Usb.PowerMeterStandIn.Detach();
            using (var camera = new Pa255bCamera(Pictures.Jpeg(Pictures.Fibre())))
            using (var meter = new PowerMeter("-20.00", meterWavelength))
            {
                camera.Start();
                meter.Start();
                var main = App.Start("PA255-1");
                try
                {
                    var view = Host.Run(() => main.FindViewById<ImageView>(Resource.Id.imageView));
                    Assert.True(App.Until(() => LiveFrame(view)), "a live frame is shown");
                    test(main, camera, meter, view);
                }
                finally
                {
                    // The app never ends its decoder: GetImage would keep UDP 5003 from the next test and
                    // WhileCaptureButton would spin. The meter's loop ends when its stand-in hangs up.
                    main.PA255BDec.EndStream();
                }
            }
        }

        [Fact]
        public void LiveFramesAnalyzeAndMeterReading()
        {
            Run((main, camera, meter, view) =>
            {
                Assert.True(App.Until(() => App.Text(Resource.Id.textViewUPM) == "-20dBm λ 1310"));
                // A datagram that is no picture is passed over.
                using (var udp = new UdpClient())
                    udp.Send(new byte[] { 1, 2, 3 }, 3, "127.0.0.1", 5003);
                Thread.Sleep(300);
                Host.WaitIdle();
                Host.Click("button3");
                Graded("PASS", Color.Green);
                Assert.Equal(new[] { "P", "P", "P" }, Zones.Select(App.Text));
                // The annotated crop: not the live size, with the analysis' green circle drawn on it.
                Assert.NotEqual(DORREZOActivity.widthInPixels, Host.Run(() => view.Bitmap.Width));
                Assert.Contains(Host.Run(() => Pixels(view.Bitmap)), p => (p >> 8 & 0xFF) > 200 && (p >> 16 & 0xFF) < 80 && (p & 0xFF) < 80);
            });
        }

        [Fact]
        public void LiveAfterAnalyzeStreamsAgainAndCaptureButtonGrades()
        {
            Run((main, camera, meter, view) =>
            {
                Host.Click("button3");
                Graded("PASS", Color.Green);
                Host.Click("button4");
                Assert.Equal("", App.Text(Resource.Id.SelectedImageText));
                Assert.Equal("Press Analyze to Begin Test", App.Text(Resource.Id.textResults1));
                Assert.True(App.Until(() => LiveFrame(view)), "the second GetImage receives on UDP 5003 again");

                camera.Picture = Pictures.Jpeg(Pictures.Fibre(320, 240, 48, (330, 250, 6)));
                int width = DORREZOActivity.widthInPixels, spot = 250 * DORREZOActivity.previewHeight / 480 * width + 330 * width / 640;
                Assert.True(App.Until(() => LiveFrame(view) && (Pixels(view.Bitmap)[spot] & 0xFF) < 100), "the spotted picture is live");
                camera.Capture();
                Graded("FAIL", Color.Red);
                Assert.Contains("F", Zones.Select(App.Text));
                Host.Click("button4");
                Assert.True(App.Until(() => LiveFrame(view)), "Live after the capture button streams again");
            });
        }

        [Fact]
        public void CameraSwitchedOnLateStreamsAfterAFailedReconnect()
        {
            Android.Hardware.Usb.PowerMeterStandIn.Detach();
            var main = App.Start("PA255-1");
            var view = Host.Run(() => main.FindViewById<ImageView>(Resource.Id.imageView));
            try
            {
                // With no camera, each Analyze and Live tries it again.
                for (int i = 0; i < 2; i++)
                {
                    Host.Click("button3");
                    Host.Click("button4");
                    Thread.Sleep(1000);
                }
                using (var camera = new Pa255bCamera(Pictures.Jpeg(Pictures.Fibre())))
                {
                    camera.Start();
                    Host.Click("button3");
                    Host.Click("button4");
                    Assert.True(App.Until(() => LiveFrame(view)), "the camera's frames are shown");
                }
            }
            finally
            {
                main.PA255BDec.EndStream();
            }
        }

        [Fact]
        public void MeterOnAnUnknownWavelengthIsSetTo850AndReadInACommaLocale()
        {
            CultureInfo culture = CultureInfo.DefaultThreadCurrentCulture;
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            try
            {
                Run((main, camera, meter, view) =>
                {
                    Assert.True(App.Until(() => App.Text(Resource.Id.textViewUPM) == "-20dBm λ 850"));
                    Assert.Equal(0, meter.Wavelength);
                }, 7);
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentCulture = culture;
            }
        }

        [Fact]
        public void MeterWavelengthCycleReferenceAndHangup()
        {
            Run((main, camera, meter, view) =>
            {
                Func<string> reading = () => App.Text(Resource.Id.textViewUPM);
                Assert.True(App.Until(() => reading() == "-20dBm λ 1310"));
                foreach (var (code, nm) in new[] { (2, "1490"), (3, "1550"), (0, "850"), (1, "1310") })
                {
                    Host.Click("buttonWavelength");
                    Assert.True(App.Until(() => meter.Wavelength == code && reading() == "-20dBm λ " + nm), nm);
                }

                Host.Click("buttondbm");
                Assert.True(App.Until(() => reading() == "-20dB λ 1310"), "dB without a reference");
                Host.LongClick("buttondbm");
                Assert.Contains("Cannot set reference in dB", Host.Toasts);
                Host.Click("buttondbm");
                Assert.True(App.Until(() => reading() == "-20dBm λ 1310"));
                Host.LongClick("buttondbm");
                Assert.True(App.Until(() => reading() == "0dB λ 1310"), "the reference is set");
                meter.SetReading("-23.00");
                Assert.True(App.Until(() => reading() == "3dB λ 1310"), "readings against the reference");
                meter.SetReading("--.--");
                Assert.True(App.Until(() => reading().Trim() == "--.-- λ 1310"));

                meter.CloseReadings();
                Assert.True(App.Until(() => reading() == "No UPM"));
                Host.Show();
                Host.LongClick("buttondbm");
                Assert.Equal(new[] { "No UPM Connected" }, Host.Toasts);
            });
        }
    }
}
