using Android.App;
using Android.Hardware.Usb;
using Xunit;

namespace DORREZO.Tests
{
    public class UsbMeterTests
    {
        // The meter reader and its flags are statics: start them as a fresh process would.
        static DORREZOActivity StartWithMeter()
        {
            App.Setting("IMAGEPROC_PICTURE", null);
            var main = App.Start("HomeNetwork");
            DORREZOActivity.upmclass = new UPM100();
            DORREZOActivity.UPMconnected = DORREZOActivity.alreadyconnected = false;
            PowerMeterStandIn.WavelengthCode = 0;
            PowerMeterStandIn.Attach("-20.00");
            Assert.True(Shows("-20dBm  λ 850"));
            return main;
        }

        static bool Shows(string text) => App.Until(() => DORREZOActivity.UPMreading.Text == text, 5000);

        // Unplugs the meter and waits for the reader to stop.
        static void Unplug()
        {
            PowerMeterStandIn.Detach();
            App.Until(() => !DORREZOActivity.upmclass.execute, 3000);
        }

        [Fact]
        public void AttachedMeterShowsTheAverageWithItsWavelength()
        {
            try
            {
                StartWithMeter();
                Assert.Equal("-20dBm  λ 850", App.Text(Resource.Id.textViewUPM));
            }
            finally
            {
                Unplug();
            }
        }

        [Fact]
        public void WavelengthButtonStepsTheMeterRoundItsFourWavelengths()
        {
            try
            {
                StartWithMeter();
                foreach (var (code, shown) in new[] { (1, "1310"), (2, "1490"), (3, "1550"), (0, "850") })
                {
                    Assert.True(Host.Click("buttonWavelength"));
                    Assert.True(Shows("-20dBm  λ " + shown), shown);
                    Assert.Equal(code, PowerMeterStandIn.WavelengthCode);
                }
            }
            finally
            {
                Unplug();
            }
        }

        [Fact]
        public void DbSwitchesTheUnitAndLongPressSetsTheReference()
        {
            try
            {
                StartWithMeter();
                Host.Click("buttondbm");
                Assert.True(Shows("-20dB  λ 850"));
                Host.Click("buttondbm");
                Assert.True(Shows("-20dBm  λ 850"));

                Host.LongClick("buttondbm");
                Assert.True(Shows("0dB  λ 850"));
                PowerMeterStandIn.SetReading("-23.50");
                Assert.True(Shows("3.5dB  λ 850"));
                Host.LongClick("buttondbm");
                Assert.Contains("Cannot set reference in dB", Host.Toasts);
            }
            finally
            {
                Unplug();
            }
        }

        [Fact]
        public void DetachShowsNoUpmAndAReattachReadsAgain()
        {
            try
            {
                StartWithMeter();
                PowerMeterStandIn.Detach();
                Assert.True(Shows("No UPM"));
                Host.Menu("menu_updm");
                Host.LongClick("buttondbm");
                Assert.Equal(new[] { "No Power Meter Connected", "No UPM Connected" }, Host.Toasts);
                Assert.IsType<DORREZOActivity>(Host.Top);

                PowerMeterStandIn.Attach("-21.00");
                Assert.True(Shows("-21dBm  λ 850"));
            }
            finally
            {
                Unplug();
            }
        }

        [Fact]
        public void SettingsScreenSets1310AndTheMainScreenReclaimsTheMeter()
        {
            try
            {
                var main = StartWithMeter();
                Host.LongClick("buttondbm");
                Assert.True(Shows("0dB  λ 850"));

                Host.Menu("menu_updm");
                Assert.IsType<PowerMeterSettings>(Host.Top);
                Assert.True(Shows("No UPM"), "the main screen lets go of the meter");
                Host.Click("set1310");
                Assert.Contains("Changed Wavelength to 1310", Host.Toasts);
                Assert.Same(main, Host.Top);
                Assert.True(Shows("-20dBm  λ 1310"));
                Assert.Equal(1, PowerMeterStandIn.WavelengthCode);
                Host.Click("buttondbm");
                Assert.True(Shows("-20dB  λ 1310"), "the reference was cleared");

                Host.Menu("menu_updm");
                Host.Click("cancelsettings");
                Assert.True(Shows("-20dBm  λ 1310"));
                Host.Menu("menu_updm");
                Host.Back();
                Assert.Same(main, Host.Top);
                PowerMeterStandIn.SetReading("-22.00");
                Assert.True(Shows("-22dBm  λ 1310"));
                Assert.Equal(1, PowerMeterStandIn.WavelengthCode);

                // Unplugged while the settings screen is open, then Cancel.
                Host.Menu("menu_updm");
                PowerMeterStandIn.Detach();
                Host.Click("cancelsettings");
                Assert.Same(main, Host.Top);
                Assert.True(Shows("No UPM"));
            }
            finally
            {
                Unplug();
            }
        }
    }
}
