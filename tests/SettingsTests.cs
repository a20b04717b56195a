using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using Xunit;

namespace DORREZO.Tests
{
    public class SettingsTests : IDisposable
    {
        public void Dispose()
        {
            App.Setting("IMAGEPROC_PICTURE", null);
            Host.Reset();
        }

        // The radio buttons as `show` lists them, without their labels.
        static string[] Radios() => Host.Show().Split('\n').Where(l => l.Contains(": \"")).Select(l => Regex.Replace(l.Trim(), " \"[^\"]*\"", ""))
            .Where(l => l.StartsWith("radio")).ToArray();

        // Red overlay pixels between 0.4r and 0.65r from the centre of the analysed 6r-wide crop.
        static int RedNearHalfRadius(Bitmap crop)
        {
            int[] pixels = new int[crop.Width * crop.Height];
            crop.GetPixels(pixels, 0, crop.Width, 0, 0, crop.Width, crop.Height);
            double r = crop.Width / 6.0;
            return pixels.Where((p, i) =>
            {
                double d = Math.Sqrt(Math.Pow(i % crop.Width - crop.Width / 2, 2) + Math.Pow(i / crop.Width - crop.Height / 2, 2));
                return d > 0.4 * r && d < 0.65 * r && (p >> 16 & 0xFF) > 200 && (p >> 8 & 0xFF) < 80 && (p & 0xFF) < 80;
            }).Count();
        }

        [Fact]
        public void MultimodeChosenInSettingsComesBackAndDrawsTheMultimodeRing()
        {
            var main = PictureTests.StartWithCamera();

            Host.Menu("menu_preferences");
            Assert.IsType<SettingsActivity>(Host.Top);
            Assert.Equal(new[] { "radioSingleMode: [checked]", "radioMultiMode: [unchecked]", "radioUPCPolish: [checked]",
                "radioPCMultiMode: [unchecked] [disabled]", "radioAPCPolish: [unchecked]", "radioPCPolish: [unchecked]" }, Radios());
            Host.Click("radioMultiMode");
            var multimode = new[] { "radioSingleMode: [unchecked]", "radioMultiMode: [checked]", "radioUPCPolish: [unchecked] [disabled]",
                "radioPCMultiMode: [checked]", "radioAPCPolish: [unchecked] [disabled]", "radioPCPolish: [unchecked] [disabled]" };
            Assert.Equal(multimode, Radios());
            Host.Back();
            Assert.Same(main, Host.Top);

            Host.Menu("menu_preferences");
            Assert.Equal(multimode, Radios());
            Host.Back();

            PictureTests.Analyse();
            Assert.True(RedNearHalfRadius(Host.Run(() => main.FindViewById<ImageView>(Resource.Id.imageView).Bitmap)) > 50, "the 0.52r ring of polish 2");
        }

        [Fact]
        public void ChangedPrefixNamesTheFolderTheNextSaveWritesTo()
        {
            var main = App.Start("HomeNetwork");

            Host.Menu("menu_preferences");
            Assert.Equal("Enter Prefix Here", App.Text(Resource.Id.PrefixText));
            Host.Type("PrefixText", "Shop 7_a-b");
            Host.Click("PrefixChangeButton");
            Assert.Contains("Prefix Changed", Host.Toasts);
            Assert.Equal("/Pictures/Shop 7_a-b", App.Text(Resource.Id.PrefixHeadingText));
            Host.Back();
            Host.Menu("menu_preferences");
            Assert.Equal("/Pictures/Shop 7_a-b", App.Text(Resource.Id.PrefixHeadingText));
            Host.Back();

            Host.Click("button2");
            Host.Type("dialogEntry", "live1");
            Host.Dialog("Save");
            Assert.Contains("Live Image Saved Successfully", Host.Toasts);
            Assert.True(File.Exists(PictureTests.Picture("Shop 7_a-b", "live1.jpg")));
            Assert.False(Directory.Exists(PictureTests.Picture("RENRODEX", "")));
        }

        [Fact]
        public void InvalidPrefixIsRefusedAndNotSaved()
        {
            var main = App.Start("HomeNetwork");
            Host.Menu("menu_preferences");
            Host.Show();

            foreach (string prefix in new[] { "", "Enter Prefix Here", "a/b", "x.y" })
            {
                Host.Type("PrefixText", prefix);
                Host.Click("PrefixChangeButton");
                Assert.Equal(new[] { "Text Not Valid" }, Host.Toasts);
                Host.Show();
            }
            Assert.Equal("/Pictures/GVIS", App.Text(Resource.Id.PrefixHeadingText));
            Assert.Null(Host.Run(() => main.GetSharedPreferences("report_settings", FileCreationMode.Private).GetString("prefix", null)));
        }

        [Fact]
        public void AboutOpensFromTheMenuAndBackReturns()
        {
            var main = App.Start("HomeNetwork");

            Host.Menu("menu_about");
            Assert.IsType<About>(Host.Top);
            Assert.StartsWith("Version ", App.Text(Resource.Id.aboutVersion));
            Host.Back();
            Assert.Same(main, Host.Top);
        }

        [Fact]
        public void SplashShowsOverTheNewMainScreenAndClosesAfterItsDelay()
        {
            App.Start("HomeNetwork");
            Host.Reset();

            var clock = Stopwatch.StartNew();
            Assert.IsType<SplashActivity>(Host.Launch(typeof(DORREZOActivity).Assembly));
            Assert.True(App.Until(() => Host.Top is DORREZOActivity));
            Assert.InRange(clock.ElapsedMilliseconds, 1000, 5000);
        }
    }
}
