using System;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Widget;
using Devices;
using Xunit;

namespace DORREZO.Tests
{
    // The camera decoders no screen creates, handed the main screen's views as its PA255 branch hands them to ImageDecoder.
    public class DecoderTests
    {
        static T View<T>(int id) where T : Android.Views.View => Host.Run(() => Host.Top.FindViewById<T>(id));

        static (int Width, int Height) Shown(ImageView image) => Host.Run(() => image.Bitmap == null ? (0, 0) : (image.Bitmap.Width, image.Bitmap.Height));

        // Red channel of the shown picture at (x, y).
        static int Shade(ImageView image, int x, int y) => Host.Run(() =>
        {
            int[] pixel = new int[1];
            image.Bitmap.GetPixels(pixel, 0, 1, x, y, 1, 1);
            return (pixel[0] >> 16) & 0xFF;
        });

        static string Zones() => App.Text(Resource.Id.textViewR14) + App.Text(Resource.Id.textViewR25) + App.Text(Resource.Id.textViewR34);

        // GetImage on a pool thread as the app runs it; the event is set when it returns.
        static ManualResetEventSlim Queue(Action getImage)
        {
            var done = new ManualResetEventSlim();
            ThreadPool.QueueUserWorkItem(o =>
            {
                getImage();
                done.Set();
            });
            return done;
        }

        [Fact]
        public void TcpDecoderShowsFramesAndGradesACapture()
        {
            App.Setting("IMAGEPROC_PICTURE", null);
            App.Start("HomeNetwork");
            var image = View<ImageView>(Resource.Id.imageView);
            TextView z14 = View<TextView>(Resource.Id.textViewR14), z25 = View<TextView>(Resource.Id.textViewR25),
                z28 = View<TextView>(Resource.Id.textViewR28), z34 = View<TextView>(Resource.Id.textViewR34), main = View<TextView>(Resource.Id.textResults1);
            using var camera = new TcpCamera(Pictures.Jpeg(Pictures.Fibre()));
            camera.Start();
            var decoder = new TCPDecoder();
            ManualResetEventSlim live()
            {
                decoder.StreamExecute(true);
                decoder.AnalyzedCalled(false);
                return Queue(() => decoder.GetImage(image, z14, z25, z28, z34, main));
            }
            decoder.ZoomEnabled(true);
            var done = live();
            try
            {
                // The centre 60 %: the disk's right edge (x 368 of 640) lies at x 240 of 384.
                Assert.True(App.Until(() => Shown(image) == (384, 288)), "zoomed frames shown");
                Assert.True(Shade(image, 234, 144) > 150 && Shade(image, 246, 144) < 100);
                decoder.ZoomEnabled(false);
                Assert.True(App.Until(() => Shown(image) == (640, 480)), "whole frames shown");

                camera.Capture();
                Assert.True(done.Wait(10000), "a capture ends the stream");
                Host.WaitIdle();
                Assert.Equal("PPP", Zones());
                Assert.InRange(Shown(image).Width, 276, 300);
                using (var data = new TcpClient("127.0.0.1", 5003))
                {
                    data.ReceiveTimeout = 300;
                    Assert.Throws<IOException>(() => data.GetStream().ReadByte());   // stopj was sent
                }

                // Live again on a picture with no disk, then Analyze from the caller's side.
                camera.Picture = Pictures.Jpeg(Pictures.Fibre(radius: 0));
                done = live();
                Assert.True(App.Until(() => Shown(image) == (640, 480) && Shade(image, 320, 240) < 100), "new frames shown");
                decoder.AnalyzedCalled(true);
                Assert.True(done.Wait(10000), "Analyze ends the stream");
                Host.WaitIdle();
                Assert.Equal("Image is too dirty or not focused", App.Text(Resource.Id.textResults1));
                Assert.Equal("", Zones());

                camera.Picture = Pictures.Jpeg(Pictures.Fibre());
                done = live();
                Assert.True(App.Until(() => Shade(image, 320, 240) > 150), "frames shown again");
            }
            finally
            {
                decoder.EndStream();
            }
            Assert.True(done.Wait(10000), "EndStream ends the stream");
        }

        [Fact]
        public void TcpDecoderGivesUpOnACameraThatNeverStartsItsStream()
        {
            App.Setting("IMAGEPROC_PICTURE", null);
            App.Start("HomeNetwork");
            var image = View<ImageView>(Resource.Id.imageView);
            var main = View<TextView>(Resource.Id.textResults1);
            // The PA255B stand-in takes the control connection but never answers "startj".
            using var camera = new Pa255bCamera(Pictures.Jpeg(Pictures.Fibre()));
            camera.Start();
            var decoder = new TCPDecoder();
            decoder.StreamExecute(true);
            var done = Queue(() => decoder.GetImage(image, main, main, main, main, main));
            try
            {
                Assert.True(done.Wait(10000), "the wait for the stream ends");
                Host.WaitIdle();
                Assert.Contains("\"Cannot Connect to Camera\"", Host.Show());
            }
            finally
            {
                decoder.EndStream();
            }
        }

        [Fact]
        public void ImageDecoderShowsDatagramsAndGradesTheLast()
        {
            App.Setting("IMAGEPROC_PICTURE", null);
            App.Start("HomeNetwork");
            var image = View<ImageView>(Resource.Id.imageView);
            TextView z14 = View<TextView>(Resource.Id.textViewR14), z25 = View<TextView>(Resource.Id.textViewR25),
                z34 = View<TextView>(Resource.Id.textViewR34), main = View<TextView>(Resource.Id.textResults1), results = View<TextView>(Resource.Id.SelectedImageText);
            using var camera = new Pa255bCamera(Pictures.Jpeg(Pictures.Fibre()));
            camera.Start();
            var decoder = new ImageDecoder();
            decoder.StreamExecute(true);
            decoder.AnalyzedCalled(false);
            var done = Queue(() => decoder.GetImage(image, z14, z25, z34, main, results));
            // The PA255 has no control connection in the app; the PA255B stand-in streams once told to start.
            using var control = new TcpClient("127.0.0.1", 5556);
            control.GetStream().Write(System.Text.Encoding.ASCII.GetBytes("start\n"));
            try
            {
                Assert.True(App.Until(() => Shown(image) == (720, 540)), "datagrams shown at the screen's width");
                using (var udp = new UdpClient())
                    udp.Send(new byte[] { 1, 2, 3 }, 3, "127.0.0.1", 5003);
                Thread.Sleep(300);
                Host.WaitIdle();   // a datagram that is no picture is passed over
                // A spot on the cladding at (354, 240), shown scaled by 720/640.
                camera.Picture = Pictures.Jpeg(Pictures.Fibre(spots: (354, 240, 3)));
                Assert.True(App.Until(() => Shade(image, 398, 270) < 100), "each datagram shown");
                decoder.AnalyzedCalled(true);
                Assert.True(done.Wait(10000), "Analyze ends the stream");
                Host.WaitIdle();
                Assert.Equal("PFP", Zones());
                Assert.Equal("FAIL", App.Text(Resource.Id.SelectedImageText));
                Assert.InRange(Shown(image).Width, 276, 300);
            }
            finally
            {
                decoder.StreamExecute(false);
                done.Wait(5000);
                // ImageDecoder binds UDP 5003 for its lifetime and has no member that lets it go.
                ((UdpClient)typeof(ImageDecoder).GetField("receivingUDPClient", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(decoder)).Close();
            }
        }
    }
}
