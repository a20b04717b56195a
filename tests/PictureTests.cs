using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Xunit;

namespace DORREZO.Tests
{
    public class PictureTests : IDisposable
    {
        // The main screen with the USB camera stand-in showing a clean fibre.
        internal static DORREZOActivity StartWithCamera()
        {
            App.Setting("IMAGEPROC_PICTURE", Pictures.Ppm(Pictures.Fibre(), System.IO.Path.Combine(System.IO.Path.GetTempPath(), "dorrezo-fibre.ppm")));
            return App.Start("HomeNetwork");
        }

        internal static void Analyse()
        {
            Host.Click("button3");
            Assert.True(App.Until(() => App.Text(Resource.Id.SelectedImageText) == "PASS"), "the analysis grades the fibre");
        }

        internal static string Picture(string folder, string name) => System.IO.Path.Combine(App.Storage, "Pictures", folder, name);

        static string SaveAs(string name)
        {
            Host.Click("button2");
            Host.Type("dialogEntry", name);
            Host.Dialog("Save");
            return Picture("RENRODEX", name + ".jpg");
        }

        static string Report(string name, int row)
        {
            Host.Click("buttonReport");
            Host.Type("dialogEntry", name);
            Host.Dialog("Save");
            Assert.IsType<FilePickerActivity>(Host.Top);
            Host.Pick(row);
            Assert.IsType<DORREZOActivity>(Host.Top);
            return File.ReadAllText(System.IO.Path.Combine(App.Storage, "Download", "RENRODEX", name + ".html"));
        }

        static string WriteFibre(string name, string userComment = null)
        {
            string path = Picture("RENRODEX", name);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            File.WriteAllBytes(path, Pictures.Jpeg(Pictures.Fibre()));
            if (userComment != null)
            {
                var exif = new ExifInterface(path);
                exif.SetAttribute("UserComment", userComment);
                exif.SaveAttributes();
            }
            return path;
        }

        public void Dispose()
        {
            App.Setting("IMAGEPROC_PICTURE", null);
            Host.Reset();
        }

        [Fact]
        public void SaveAfterAnalysisWritesTheStampedPictureWithItsResult()
        {
            StartWithCamera();
            Analyse();

            // Storage that can't take the picture: a file stands where its folder goes.
            string folder = System.IO.Path.Combine(App.Storage, "Pictures", "RENRODEX");
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(folder));
            File.WriteAllText(folder, "");
            SaveAs("fibre1");
            Assert.Contains("IMAGE NOT SAVED.", Host.Toasts);
            File.Delete(folder);

            string file = SaveAs("fibre1");

            Assert.Contains("Image Saved Successfully", Host.Toasts);
            Assert.Equal("PASS,P,P,P,SingleMode", new ExifInterface(file).GetAttribute("UserComment"));
            // The name is stamped white on black at the bottom centre; the ferrule around it is grey.
            Bitmap saved = BitmapFactory.DecodeFile(file);
            int[] bottom = new int[saved.Width * 30];
            saved.GetPixels(bottom, 0, saved.Width, 0, saved.Height - 30, saved.Width, 30);
            var centre = bottom.Where((p, i) => Math.Abs(i % saved.Width - saved.Width / 2) < 40).Select(p => p & 0xFF).ToList();
            Assert.True(centre.Count(v => v > 220) > 20 && centre.Count(v => v < 30) > 100, "white text on a black box");
            Assert.All(bottom.Where((p, i) => i % saved.Width < 40), p => Assert.InRange(p & 0xFF, 40, 80));

            Host.Click("button2");
            Assert.Null(Host.OpenDialog);
            Assert.Contains("Image already saved.", Host.Toasts);
        }

        [Fact]
        public void ViewImagesOpensThePickedPictureAtScreenWidth()
        {
            var main = App.Start("HomeNetwork");
            WriteFibre("b.jpg");
            WriteFibre(".hidden.jpg");
            string picked = WriteFibre("older/a.jpg");

            Host.Click("buttonImages");
            Host.Back();
            Assert.Same(main, Host.Top);

            Host.Click("buttonImages");
            string list = Host.Show();
            Assert.Contains("[0] \"b.jpg\"", list);
            Assert.Contains("[1] \"older\"", list);
            Assert.DoesNotContain("hidden", list);
            Host.Pick(1);
            Host.Pick(0);

            var viewer = Assert.IsType<ImageViewer>(Host.Top);
            var web = Host.Run(() => viewer.FindViewById<Android.Webkit.WebView>(Resource.Id.imagebrowser));
            Assert.Equal("file://" + picked, web.Url);
            Assert.Equal(720 * 100 / 640, web.InitialScale);
        }

        [Fact]
        public void ReportEmbedsThePictureWithItsResults()
        {
            App.Start("HomeNetwork");
            string graded = WriteFibre("a.jpg", "FAIL,F,P,F,MultiMode");
            WriteFibre("b.jpg");

            string html = Report("job 1", 0);

            Assert.Contains("<h2>Result: FAIL</h2>", html);
            Assert.Contains("Zone A (core)</th><td>FAIL", html);
            Assert.Contains("Zone B (cladding)</th><td>PASS", html);
            Assert.Contains("Zone D (contact)</th><td>FAIL", html);
            Assert.Contains("<td>MultiMode</td>", html);
            Assert.Contains("<td>Customer Company</td>", html);
            Assert.Contains("src=\"data:image/jpeg;base64," + Convert.ToBase64String(File.ReadAllBytes(graded)) + "\"", html);
            Assert.DoesNotContain("odm.", html);

            html = Report("job-2", 1);
            Assert.Contains("<h2>Result: No Results</h2>", html);
            Assert.Contains("<td>SingleMode</td>", html);
        }

        [Fact]
        public void ReportSettingsAreSavedForTheNextReportAndCancelKeepsThem()
        {
            var main = App.Start("HomeNetwork");
            WriteFibre("a.jpg");
            string[] fields = { "custcompname", "contactname", "testcompname", "tester", "testlocation" };

            Host.Menu("menu_report");
            Assert.IsType<ReportSettings>(Host.Top);
            foreach (string field in fields)
                Host.Type(field, "My " + field);
            Host.Click("setreportsettings");
            Assert.Same(main, Host.Top);

            Host.Menu("menu_report");
            Host.Type("custcompname", "Other");
            Host.Click("cancelreportsettings");
            Assert.Same(main, Host.Top);

            var saved = Host.Run(() => main.GetSharedPreferences("report_settings", FileCreationMode.Private));
            Assert.Equal(fields.Select(f => "My " + f), fields.Select(f => saved.GetString(f, null)));
            string html = Report("job", 0);
            Assert.Contains("<td>My custcompname</td>", html);
            Assert.Contains("<td>My tester</td>", html);
            Assert.Contains("<td>My testlocation</td>", html);
        }

        [Fact]
        public void BadNamesSaveNothingAndAnExistingNameAsksFirst()
        {
            var main = StartWithCamera();
            Analyse();
            string old = WriteFibre("old.jpg");
            byte[] before = File.ReadAllBytes(old);

            foreach (string name in new[] { "", "../up", "a.b" })
            {
                SaveAs(name);
                Assert.Contains(Host.Toasts, t => t.StartsWith("ENTERED TEXT NOT VALID"));
                Host.Show();
            }
            Host.Click("buttonReport");
            Host.Type("dialogEntry", "re/port");
            Host.Dialog("Save");
            Assert.Same(main, Host.Top);
            Assert.Contains(Host.Toasts, t => t.StartsWith("ENTERED TEXT NOT VALID"));
            Assert.Equal(new[] { old }, Directory.GetFiles(App.Storage, "*", SearchOption.AllDirectories).Where(f => !f.StartsWith(System.IO.Path.Combine(App.Storage, "data"))));

            SaveAs("old");
            Assert.Contains("overwrite", Host.Show());
            Host.Dialog("Cancel");
            Assert.Contains("IMAGE NOT SAVED.", Host.Toasts);
            Assert.Equal(before, File.ReadAllBytes(old));

            SaveAs("old");
            Host.Dialog("OK");
            Assert.Equal("PASS,P,P,P,SingleMode", new ExifInterface(old).GetAttribute("UserComment"));
        }
    }
}
