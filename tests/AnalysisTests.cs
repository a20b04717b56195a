using System.Linq;
using Android.App;
using Android.Graphics;
using Android.Widget;
using Emgu.CV;
using Emgu.CV.Structure;
using Xunit;

namespace DORREZO.Tests
{
    public class AnalysisTests
    {
        // The call the decoders make, on the UI thread; the zone views start as "P" so clearing them shows.
        static (string Result, string Core, string Cladding, string Contact, int Color, Image<Bgr, byte> Frame) Grade(Bitmap picture, int polish = 0)
        {
            return Host.Run(() =>
            {
                var image = new Image<Bgr, byte>(picture);
                var imageView = new ImageView(Application.Context);
                TextView t1 = new TextView(Application.Context), z14 = new TextView(Application.Context),
                    z25 = new TextView(Application.Context), z34 = new TextView(Application.Context);
                z14.Text = z25.Text = z34.Text = "P";
                string mode = "nothing";
                new ImageProcessor(640, 480).processAnalyzeCommand(ref image, ref imageView, ref t1, ref z14, ref z25, ref z34, polish, ref mode);
                return (t1.Text, z14.Text, z25.Text, z34.Text, t1.CurrentTextColor, image);
            });
        }

        [Fact]
        public void CleanFibreGradesPassAndHandsBackTheAnnotatedCrop()
        {
            var graded = Grade(Pictures.Fibre());

            Assert.Equal(("PASS", "P", "P", "P"), (graded.Result, graded.Core, graded.Cladding, graded.Contact));
            Assert.Equal(Color.Green.ToArgb(), graded.Color);
            // A 6r square around the disk; the centre row crosses the blue 0.92r and green 1.08r circles.
            Assert.InRange(graded.Frame.Width, 276, 300);
            Assert.Equal(graded.Frame.Width, graded.Frame.Height);
            var row = Enumerable.Range(0, graded.Frame.Width).Select(x => graded.Frame[graded.Frame.Height / 2, x]).ToList();
            Assert.Contains(row, p => p.Blue > 200 && p.Green < 100 && p.Red < 100);
            Assert.Contains(row, p => p.Green > 200 && p.Blue < 100 && p.Red < 100);
        }

        [Theory]
        [InlineData(354, 0, "P", "F", "P")]   // cladding ring, 0.7r from the centre
        [InlineData(320, 1, "F", "P", "P")]   // centre, graded pixel by pixel for polish 1
        public void DarkSpotFailsItsZone(int spotX, int polish, string core, string cladding, string contact)
        {
            var graded = Grade(Pictures.Fibre(spots: (spotX, 240, 3)), polish);

            Assert.Equal(("FAIL", core, cladding, contact), (graded.Result, graded.Core, graded.Cladding, graded.Contact));
            Assert.Equal(Color.Red.ToArgb(), graded.Color);
        }

        [Fact]
        public void MissingOrOffCentreDiskIsNotGraded()
        {
            var blank = Grade(Pictures.Fibre(radius: 0));
            Assert.Equal(("Image is too dirty or not focused", "", "", ""), (blank.Result, blank.Core, blank.Cladding, blank.Contact));
            Assert.Equal(Color.Yellow.ToArgb(), blank.Color);
            Assert.Equal(640, blank.Frame.Width);

            var edge = Grade(Pictures.Fibre(cx: 60));
            Assert.Equal(("Image is not suffiecently centered", "", "", ""), (edge.Result, edge.Core, edge.Cladding, edge.Contact));
        }

        [Fact]
        public void FindBitmapCladFindsTheDiskOnly()
        {
            var processor = new ImageProcessor(640, 480);
            int x = 0, y = 0, radius = 0;

            Assert.True(processor.FindBitmapClad(new Image<Bgr, byte>(Pictures.Fibre(300, 200)).Convert<Gray, byte>(), ref x, ref y, ref radius));
            Assert.InRange(x, 298, 302);
            Assert.InRange(y, 198, 202);
            Assert.InRange(radius, 45, 51);
            Assert.False(processor.FindBitmapClad(new Image<Bgr, byte>(Pictures.Fibre(radius: 0)).Convert<Gray, byte>(), ref x, ref y, ref radius));
        }

        [Fact]
        public void IecLimitsHoldTheGradingSizesForEveryProfile()
        {
            var profile = new iecProfileClass();
            profile.loadIECLimits();

            Assert.Equal(4, profile.iecLimits.Length);
            // The sizes the grading divides by the pixel scale (cladding 2 and 5, contact 10) and the cladding window count 5.
            Assert.All(profile.iecLimits, l => Assert.Equal((2, 5, 5, 10), (l.claddingLowerLimitDefectSize, l.claddingUpperLimitDefectSize,
                l.claddingWithinWindowLimitDefectCount, l.contactUpperLimitDefectSize)));
            // Core: none in single mode RL45, at most 4 under 5 in multimode, 2 under 3 in RL26.
            Assert.Equal((0, 0), (profile.iecLimits[0].coreUpperLimitDefectSize, profile.iecLimits[0].coreUpperLimitDefectCount));
            Assert.Equal((5, 4), (profile.iecLimits[1].coreUpperLimitDefectSize, profile.iecLimits[1].coreUpperLimitDefectCount));
            Assert.Equal((3, 2), (profile.iecLimits[3].coreUpperLimitDefectSize, profile.iecLimits[3].coreLowerLimitDefectCount));
        }
    }
}
