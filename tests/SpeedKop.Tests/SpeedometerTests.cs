using System;
using System.Reflection;
using Android.Host;
using Android.Locations;
using Xunit;

namespace SpeedKop.Tests
{
    public class SpeedometerTests : Phone
    {
        [Fact]
        public void Start_ShowsStoredMaxLimitAndDistanceInChosenUnit()
        {
            // Values are seeded after install and before launch, so the first screen reads them.
            Installed();
            LocalDB.UpdateMaxSpeeds(100, 12.5);
            LocalDB.SetMaxSpeeds(80, LocalDB.SpeedMaxType.SpeedLimit);
            LocalDB.ChooseUnit(WsClasses.MphFormat);

            Launch(allow: null);

            // Values are stored in km/h and shown in mph: 100 km/h is 62, the limit of 80 is 50,
            // and 12.5 km is 7.77 miles.
            Assert.Equal("mph", Text("txtunit"));
            Assert.Equal("62", Text("txtmaxspeed"));
            Assert.Equal("50", Text("txtspeedlimit"));
            Assert.Equal("7.77", Text("txtdistance"));
        }

        [Fact]
        public void Start_DeniedOrGpsOff_OffersOnlyToCloseTheApp()
        {
            Launch(allow: false);
            Assert.Equal(WsClasses.insufficientpermissions_title, Text("textViewCADTitle"));
            Device.Tap("btnCADClose");
            // Closing from this dialog ends the app and leaves no top activity. With GPS off, the
            // unsupported-device title shows instead.
            Assert.Null(Device.Top);

            Device.GpsOn = false;
            Launch(allow: null);
            Assert.Equal(WsClasses.devicedoesnotsupported_title, Text("textViewCADTitle"));
            Device.Tap("btnCADClose");
            Assert.Null(Device.Top);
        }

        [Fact]
        public void LiveSpeed_ShowsKmhMphDistanceMaximumThenRests()
        {
            Launch();
            Device.Fix(-26.2, 28.0, 25);
            // 0.001° of latitude is about 0.11 km. 25 m/s shows as 97 km/h, as in the band test.
            Device.Fix(-26.201, 28.0, 25);
            Assert.Equal("97", Text("txtspeed"));
            Assert.Equal("97", Text("txtmaxspeed"));
            Assert.Equal("0.11", Text("txtdistance"));
            // The private timer handler is found by name, so renaming StoreSpeedTimerEvent breaks
            // these calls.
            StoreTimerTicks();

            Device.Menu("Speed in mph");
            // 97 km/h is 60 mph. The second step makes 0.222 km in total, about 0.14 miles.
            Device.Fix(-26.202, 28.0, 25);
            Assert.Equal("60", Text("txtspeed"));
            Assert.Equal("mph", Text("txtunit"));
            Assert.Equal("0.14", Text("txtdistance"));
            StoreTimerTicks();
            // Each sample holds only the unit shown at its tick, and the other column is 0.
            Assert.Equal(new[] { "97|0", "0|60" }, Sql("SELECT speed_kmh || '|' || speed_mph FROM SpeedHistory"));

            // With no fresh fix the reading falls back to its initial text within 6 s, while the
            // max stays.
            Until(() => Text("txtspeed") == WsClasses.CurrentSpeedInitial, 6);
            Assert.Equal("97", LocalDB.GetSpeedMaxes().max_speed);
        }

        /// <summary>The two-minute store timer's tick, without the wait.</summary>
        static void StoreTimerTicks() => typeof(MainActivity).GetMethod("StoreSpeedTimerEvent", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Device.Top, new object[] { null, null });

        /// <summary>
        /// Speed is m/s × 3.6 plus the band offset, tested in pairs around each edge: 9 stays 9,
        /// 10.08 gives 14, 50.4 gives 54, 51.12 gives 58, 120.24 gives 127, and 122.4 gives 130.
        /// </summary>
        [Theory]
        [InlineData(2.5f, "9")]
        [InlineData(2.8f, "14")]
        [InlineData(14.0f, "54")]
        [InlineData(14.2f, "58")]
        [InlineData(33.4f, "127")]
        [InlineData(34.0f, "130")]
        public void LiveSpeed_AddsTheOffsetOfItsBand(float metresPerSecond, string kmh)
        {
            Launch();
            Device.Fix(-26.2, 28.0, metresPerSecond);
            Assert.Equal(kmh, Text("txtspeed"));
        }

        [Fact]
        public void LiveSpeed_FixWithoutSpeedIsIgnored()
        {
            Launch();
            Device.Fix(-26.2, 28.0, 0);
            // A zero-speed fix counts neither speed nor distance, even after a 0.1° jump.
            Device.Fix(-26.3, 28.0, 0);
            Assert.Equal("0", Text("txtspeed"));
            Assert.Equal("0.00", Text("txtdistance"));
        }

        [Fact]
        public void Alarm_AboveTheLimitBeepsVibratesAndFlashesUntilTheBeepEnds()
        {
            // 97 km/h is over the limit of 60. The limit flashes while the beep plays and is shown
            // steadily once it ends.
            LocalDB.SetMaxSpeeds(60, LocalDB.SpeedMaxType.SpeedLimit);
            Launch();
            Device.Fix(-26.2, 28.0, 25);

            Assert.True(Shown("sound: playing warning_beep.mp3"));
            Assert.True(Shown("vibrate: 500 ms"));
            Until(() => !Visible("txtspeedlimit"), 2);
            Until(() => Shown("warning_beep.mp3 ended"), 3);
            Assert.True(Visible("txtspeedlimit") && Visible("lblspeedlimit"));
        }

        [Fact]
        public void Alarm_NoLimitNeverSounds()
        {
            Launch();
            // With no limit set, even a 60 m/s fix plays nothing.
            Device.Fix(-26.2, 28.0, 60);
            Assert.False(Shown("sound:"));
        }

        [Fact]
        public void MainMenu_OpensAboutAndResetSpeedsAndSwitchesUnits()
        {
            Launch();
            Device.Menu("Speed in mph");
            Assert.Equal("mph", Text("lblmaxspeed"));
            Assert.Equal("miles", Text("lbldistance"));
            Assert.True(Shown("analytics: screenview " + WsClasses.google_settings_speedmph));
            Device.Menu("Speed in km/h");
            Assert.Equal("km/h", Text("lblmaxspeed"));
            Assert.True(Shown("analytics: screenview " + WsClasses.google_settings_speedkmh));

            Device.Menu(WsClasses.hamburger_learnmore);
            Assert.IsType<AboutApp>(Device.Top);
            Device.Up();
            Device.Menu(WsClasses.hamburger_resetmaxspeed);
            Assert.IsType<ResetSpeeds>(Device.Top);
        }

        [Theory]
        [InlineData(WsClasses.KmhFormat, "km")]
        [InlineData(WsClasses.MphFormat, "miles")]
        public void DistanceNotice_From100000KmNamesTheUnit(string unit, string named)
        {
            // A distance of 100000 km brings up the notice, and the unit word follows the chosen
            // unit.
            LocalDB.UpdateMaxSpeeds(0, 100000);
            LocalDB.ChooseUnit(unit);
            Launch();
            Assert.EndsWith(string.Format(WsClasses.message_notifications_featuredistance_onemillion, named), Text("textViewNFGeneralMessage"));
        }

        [Fact]
        public void About_ShowsYearAndManifestVersion()
        {
            Launch();
            Device.Menu(WsClasses.hamburger_learnmore);
            Assert.Equal(DateTime.Now.Year + " Speed Cop", Text("textViewAboutAppCopyright"));
            Assert.Equal("Version 1.0", Text("textViewAboutAppVersion"));
            Device.Menu("reset contact details...");
            Assert.IsType<ResetSpeeds>(Device.Top);
        }

        [Fact]
        public void UnitChosenInAbout_IsShownOnMainAndResetSpeeds()
        {
            Launch();
            Device.Menu(WsClasses.hamburger_learnmore);
            Device.Menu("miles");
            Device.Up();
            Assert.Equal("mph", Text("txtunit"));
            Device.Menu(WsClasses.hamburger_resetmaxspeed);
            Assert.Equal(Constant.c_resetMiles, Text("tv_settings_speed_unit"));
        }

        [Fact]
        public void ResetSpeeds_ResetsMaxAndDistanceAndSavesAndZeroesTheLimit()
        {
            Installed();
            LocalDB.UpdateMaxSpeeds(120, 42.5);
            LocalDB.ChooseUnit(WsClasses.MphFormat);
            Launch(allow: null);
            Device.Menu(WsClasses.hamburger_resetmaxspeed);
            // 120 km/h is 75 mph, and 42.5 km is 26.41 miles.
            Assert.Equal("75", Text("tv_maximum_speed_details"));
            Assert.Equal("26.41", Text("tv_distance_travelled_details"));

            // The limit is typed in mph and stored in km/h, so 50 mph is saved as 80.
            Device.Type("et_speed_limit", "50");
            Device.Tap("btn_save_speed_limit");
            Assert.Equal("80", LocalDB.GetSpeedMaxes().speed_limit);
            Device.Tap("btn_reset_max");
            Device.Tap("btn_save_speed");
            var maxes = LocalDB.GetSpeedMaxes();
            Assert.Equal(("0", "0"), (maxes.max_speed, maxes.distance));
            Device.Tap("btn_reset_limit");
            Assert.Equal("0", LocalDB.GetSpeedMaxes().speed_limit);
            Assert.True(Shown("toast: " + Constant.c_SpeedPositionResetMessageToast));

            // An empty or non-numeric limit shows an alert and leaves the stored limit at 0.
            Device.Type("et_speed_limit", "");
            Device.Tap("btn_save_speed_limit");
            Assert.Equal(Constant.c_ResetSpeedAlertMessage, Text("textViewNFGeneralMessage"));
            Device.Tap("btnNFGeneralOkay");
            Device.Type("et_speed_limit", "fifty");
            Device.Tap("btn_save_speed_limit");
            Assert.Equal(Constant.c_ResetSpeedAlertMessage, Text("textViewNFGeneralMessage"));
            Assert.Equal("0", LocalDB.GetSpeedMaxes().speed_limit);
            Device.Tap("btnNFGeneralOkay");
            Device.Menu(Constant.c_KmPerHour);
            Assert.Equal(Constant.c_resetSpeedLimitKm, Text("tv_speedlimit_label"));
        }

        [Fact]
        public void RateUs_ShownWhenDue_YesOpensStore_NoPostpones()
        {
            LocalDB.RatedApp(false);
            Sql("UPDATE Rated SET DateToShow = $1", Ago(TimeSpan.FromMinutes(1)));
            Launch();
            Device.Tap("btnRateUsYes");
            Assert.True(Shown("intent outside the app: android.intent.action.VIEW https://play.google.com/store/apps/details"));
            // Yes opens the store and turns the dialog off for good (IsShow 0).
            Assert.Equal("0", Sql("SELECT IsShow FROM Rated")[0]);

            Sql("UPDATE Rated SET IsShow = 1");
            Device.Back();
            Launch(allow: null);
            // No keeps IsShow at 1 but moves DateToShow two days ahead, so the dialog isn't due
            // now.
            Device.Tap("btnRateUsNo");
            Assert.StartsWith(DateTime.Now.AddDays(2).ToString("yyyy-MM-dd"), Sql("SELECT DateToShow FROM Rated")[0]);
            Assert.Equal("1", Sql("SELECT IsShow FROM Rated")[0]);
            Assert.False(LocalDB.MustShowRateDialog());
        }

        [Fact]
        public void CalculateDistance_OneDegreeOfLatitudeAndAcrossTheDateLine()
        {
            Location At(double lat, double lon) => new Location("gps") { Latitude = lat, Longitude = lon };
            // 1° of latitude is 111.11 km. Going from 179 to −179 crosses the date line as 2°
            // (222.22 km), not 358°. A single location gives 0.
            Assert.Equal(111.11, MainActivity.CalculateDistance(At(0, 0), At(1, 0)), 2);
            Assert.Equal(222.22, MainActivity.CalculateDistance(At(0, 179), At(0, -179)), 2);
            Assert.Equal(0, MainActivity.CalculateDistance(At(0, 0)));
        }
    }
}
