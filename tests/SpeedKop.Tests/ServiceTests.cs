using System;
using System.Linq;
using System.Threading;
using Android.Host;
using Xunit;

namespace SpeedKop.Tests
{
    public class ServiceTests : Phone
    {
        static readonly TimeSpan TwoHours = TimeSpan.FromHours(2);

        /// <summary>A stored sample, then its date moved back.</summary>
        static void OldSample(string kmh, string deviceId, TimeSpan age)
        {
            // With the network off, StoreSpeed only stores and cannot send earlier samples. The
            // caller's network state is restored after the date is moved back.
            bool online = Device.NetworkOn;
            Device.NetworkOn = false;
            LocalDB.StoreSpeed(deviceId, "28", "-26.2", kmh, "0", true);
            Sql("UPDATE SpeedHistory SET date_created = $1 WHERE speed_kmh = $2", Ago(age), kmh);
            Device.NetworkOn = online;
        }

        [Fact]
        public void SpeedSamples_OlderThanAnHourAreSentTogetherAndDeletedOnTrue()
        {
            // Samples aged 2 h and 90 min are past the hour, so they go out together on the next
            // online store. The fresh 99 stays until it ages.
            OldSample("90", "1", TwoHours);
            OldSample("95", "1", TimeSpan.FromMinutes(90));
            Online();
            LocalDB.StoreSpeed("1", "28", "-26.2", "99", "0", true);

            Assert.Equal(new[] { "90", "95" }, Service.Received("SpeedHistory").Select(r => (string)r["speed_kmh"]));
            Assert.Equal(new[] { "99" }, Sql("SELECT speed_kmh FROM SpeedHistory"));
        }

        [Fact]
        public void SpeedSamples_KeptWhenTheServiceIsDown()
        {
            OldSample("90", "1", TwoHours);
            Online();
            // With tokens refused nothing is sent, and both the old and the new sample stay.
            Service.RefuseTokens = true;
            LocalDB.StoreSpeed("1", "28", "-26.2", "99", "0", true);
            Assert.Equal(new[] { "90", "99" }, Sql("SELECT speed_kmh FROM SpeedHistory ORDER BY speed_kmh"));
        }

        [Fact]
        public void SpeedSamples_NotAcceptedAreDroppedOnlyPastTwoDays()
        {
            // A sample with a null device id is never sent. One 3 days old is deleted, while one 2
            // hours old is kept.
            OldSample("80", null, TimeSpan.FromDays(3));
            OldSample("90", null, TwoHours);
            Online();
            LocalDB.StoreSpeed("1", "28", "-26.2", "99", "0", true);

            Assert.Empty(Service.Received("SpeedHistory"));
            Assert.Equal(new[] { "90", "99" }, Sql("SELECT speed_kmh FROM SpeedHistory ORDER BY speed_kmh"));
        }

        [Fact]
        public void Advert_ShowsWithLoaderLoadsClosesAndNotAgainWithin240Minutes()
        {
            Device.NetworkOn = true;
            Launch();
            // The loader comes up first (within 15 s). The advert then loads within 5 s, and the
            // loader must be closed by then.
            Until(() => Device.Screen().Contains("progress: " + WsClasses.message_loader_pleasewait), 15);
            Until(() => Shown("advert loaded"), 5);
            Assert.DoesNotContain("progress:", Device.Screen());
            Device.Tap("textViewAdClose");
            Assert.DoesNotContain("Advertisement", Device.Screen());

            // Once the advert has shown it is not due. Moving NextTimeToShowAdvert a minute into
            // the past makes it due again.
            Assert.False(LocalDB.ShowAdvert());
            Sql("UPDATE ShowAdvertTime SET NextTimeToShowAdvert = $1", Ago(TimeSpan.FromMinutes(1)));
            Assert.True(LocalDB.ShowAdvert());
        }

        [Fact]
        public void Resubmission_SendsQueuedMessagesIncidentsAndSamples()
        {
            LocalDB.StoreFailedContactUs("1", "ann@example.com", "Hello", "Ann", "Lee");
            LocalDB.StoreFailedReportIncidents("1", "28", "-26.2", "97", Constant.c_no_speed, "QQ11GP", "Tailgating", "");
            // One queued item of each kind is stored, and launching online resubmits all three.
            OldSample("90", "1", TwoHours);
            Online();
            Launch();

            // The app empties its queues only once each reply is back, a moment after the service records it.
            Until(() => Sql("SELECT (SELECT COUNT(*) FROM ContactUs) || '', (SELECT COUNT(*) FROM ReportedIncidents) || '', (SELECT COUNT(*) FROM SpeedHistory) || ''").Single() == "0|0|0", 45);
            Assert.Equal("90", (string)Assert.Single(Service.Received("SpeedHistory"))["speed_kmh"]);
            Assert.Equal("Hello", (string)Assert.Single(Service.Received("ContactUs"))["message"]);
            Assert.Equal("QQ11GP", (string)Assert.Single(Service.Received("ReportIncident"))["no_plate"]);
        }

        [Fact]
        public void Resubmission_KeepsWhatTheServiceRejects()
        {
            // An empty email and an empty comment are rejected and stay queued. Only QQ11GP is
            // accepted, and it is removed.
            LocalDB.StoreFailedContactUs("1", "", "No address", "Ann", "Lee");
            LocalDB.StoreFailedReportIncidents("1", "28", "-26.2", "97", Constant.c_no_speed, "NO1GP", "", "");
            LocalDB.StoreFailedReportIncidents("1", "28", "-26.2", "97", Constant.c_no_speed, "QQ11GP", "Tailgating", "");
            Online();
            Launch();

            Until(() => Sql("SELECT no_plate FROM ReportedIncidents").SequenceEqual(new[] { "NO1GP" }), 45);
            Assert.Equal("QQ11GP", (string)Assert.Single(Service.Received("ReportIncident"))["no_plate"]);
            Assert.Equal(new[] { "No address" }, Sql("SELECT message FROM ContactUs"));
        }

        [Fact]
        public void Registration_FirstStartPostsTheAccountOnce()
        {
            Online();
            Launch();
            // The first start posts the account with the device id and the fix's latitude.
            Until(() => LocalDB.UserExists(Device.DeviceId));
            var accounts = Service.Received(WsClasses.sendaccount_path);
            Assert.Equal((Device.DeviceId, "-26.2"), ((string)accounts[0]["device_id"], (string)accounts[0]["gps_latitude"]));

            // Waiting for a new push registration shows the second start ran far enough. The
            // account count must not grow.
            int registrations = Service.Received("SaveGCMDetails").Count;
            Device.Back();
            Launch(allow: null);
            Until(() => Service.Received("SaveGCMDetails").Count > registrations);
            Assert.Equal(accounts.Count, Service.Received(WsClasses.sendaccount_path).Count);
        }

        [Fact]
        public void Registration_RefusedCredentialsRecordTheUserOfflineDoesNot()
        {
            Device.Fix(-26.2, 28.0, 0);
            Launch();
            // A fixed sleep is used because the check is that something does not happen: offline,
            // no user is recorded.
            Thread.Sleep(4000);
            Assert.False(LocalDB.UserExists(Device.DeviceId));

            Device.Back();
            Online();
            // With tokens refused the user is still recorded locally, but no account is posted.
            Service.RefuseTokens = true;
            Launch(allow: null);
            Until(() => LocalDB.UserExists(Device.DeviceId));
            Assert.Empty(Service.Received(WsClasses.sendaccount_path));
        }

        [Fact]
        public void PushRegistration_PostsTheTokenAndRegistersAgainOnRefresh()
        {
            Online();
            Launch();
            Until(() => Service.Received("SaveGCMDetails").Count == 1);
            // A refreshed token is posted again. Both tokens start with "gcm-" and differ.
            Device.TokenRefresh();
            Until(() => Service.Received("SaveGCMDetails").Count == 2);

            var tokens = Service.Received("SaveGCMDetails").Select(r => (string)r["gcm_token"]).ToList();
            Assert.All(tokens, t => Assert.StartsWith("gcm-", t));
            Assert.NotEqual(tokens[0], tokens[1]);
        }

        [Fact]
        public void PushMessage_BecomesANotificationThatOpensTheMainScreenWithIt()
        {
            Launch();
            Device.Push("Road works", "N1 closed", "The N1 is closed tonight.");
            // The notification text is the subtitle, " - ", then the message. Opening it puts all
            // three fields on the main screen.
            Assert.True(Shown("notification: N1 closed - The N1 is closed tonight."));

            Device.OpenNotification();
            Assert.IsType<MainActivity>(Device.Top);
            Assert.Equal(("Road works", "N1 closed", "The N1 is closed tonight."),
                (Text("textViewNFGeneralTitle"), Text("textViewNFGeneralSubTitle"), Text("textViewNFGeneralMessage")));
        }

        [Fact]
        public void ErrorLog_PostsTheTraceCutAt999Characters()
        {
            Online();
            // A 2000-character message is cut to 999 characters, counting the "System.Exception: "
            // prefix. A string trace goes to SaveErrorsApp unchanged.
            Tools.LogException(new Exception(new string('x', 2000)));
            Tools.LogException("trace from the app");

            Until(() => Service.Received("SaveErrors").Count == 1 && Service.Received("SaveErrorsApp").Count == 1);
            string trace = (string)Service.Received("SaveErrors")[0]["trace_stack"];
            Assert.Equal(999, trace.Length);
            Assert.StartsWith("System.Exception: xxx", trace);
            Assert.Equal("trace from the app", (string)Service.Received("SaveErrorsApp")[0]["trace_stack"]);
        }
    }
}
