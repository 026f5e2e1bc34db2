using System;
using System.Linq;
using Android.Host;
using Xunit;

namespace SpeedKop.Tests
{
    public class ReportTests : Phone
    {
        /// <summary>Opens the report form from the main screen while moving at 97 km/h.</summary>
        static void OpenReport()
        {
            Launch();
            // 25 m/s is 90 km/h, and its speed band adds 7, so the form opens showing 97 km/h.
            Device.Fix(-26.2, 28.0, 25);
            Device.Tap("ll_btnstoredspeed");
            Until(() => Device.Top is ReportIncident);
            Assert.Equal("97 km/h", Text("tv_report_speed_details"));
        }

        [Fact]
        public void Report_MissingPlateOrCommentsAreShown()
        {
            OpenReport();
            // With no plate the plate error shows first. Once a plate is typed, the comments error
            // appears in the same view.
            Device.Tap("btn_report_incident1");
            Assert.Equal(Constant.c_ErrorNoVehiclePlateMessage, Text("tv_error_numberplate"));
            Device.Type("et_number_plate", "abc123gp");
            Device.Tap("btn_report_incident1");
            Assert.Equal(Constant.c_ErrorCommentsMessage, Text("tv_error_numberplate"));
        }

        [Fact]
        public void Save_KeepsTheIncidentAndTheOkayDialogClosesTheForm()
        {
            OpenReport();
            Device.Type("et_comments", "Ran a red light");
            // Saving needs no plate, which is kept as an empty string. The okay dialog may take up
            // to 5 s.
            Device.Tap("btn_report_incident_save");
            Until(() => Text("tv_okay_dialog_subtitle") == Constant.c_ReportIncidentOkayDialogMessage1, 5);
            Device.Tap("btn_okay_view_report_btn");
            Assert.IsType<MainActivity>(Device.Top);

            var kept = Assert.Single(LocalDB.GetReportIncidentDetails());
            // In km/h only speed_kmh holds a number and speed_mph gets c_no_speed. Longitude 28.0
            // is kept as "28".
            Assert.Equal(("97", Constant.c_no_speed, "", "Ran a red light", "-26.2", "28"),
                (kept.speed_kmh, kept.speed_mph, kept.no_plate, kept.comments, kept.gps_latitude, kept.gps_longitude));
        }

        [Fact]
        public void Report_SendsToTheService()
        {
            Online();
            OpenReport();
            // The plate is typed in lower case and goes out upper-cased: "xyz987gp" is sent as
            // "XYZ987GP".
            Device.Type("et_number_plate", "xyz987gp");
            Device.Type("et_comments", "Speeding");
            Device.Tap("btn_report_incident1");
            Until(() => Text("tv_okay_dialog_subtitle") == Constant.c_ReportIncidentSuccessMessage1);
            Device.Tap("btn_okay_view_report_btn");
            Assert.IsType<MainActivity>(Device.Top);

            var sent = Assert.Single(Service.Received("ReportIncident"));
            Assert.Equal(("XYZ987GP", "97", Constant.c_no_speed), ((string)sent["no_plate"], (string)sent["speed_kmh"], (string)sent["speed_mph"]));
        }

        [Fact]
        public void Report_QueuedWhenTheServiceIsDown()
        {
            Online();
            // Refused tokens stop the post, so the report lands in the ReportedIncidents queue
            // with its plate upper-cased, and the service records nothing.
            Service.RefuseTokens = true;
            OpenReport();
            Device.Type("et_number_plate", "qq11gp");
            Device.Type("et_comments", "Tailgating");
            Device.Tap("btn_report_incident1");
            Until(() => Text("tv_okay_dialog_subtitle") == Constant.c_ReportIncidentSavedMessage1);
            Assert.Equal(new[] { "QQ11GP|Tailgating" }, Sql("SELECT no_plate, comments FROM ReportedIncidents"));
            Assert.Empty(Service.Received("ReportIncident"));
        }

        [Fact]
        public void Report_FailedPostClosesTheLoaderAndKeepsTheForm()
        {
            Online();
            Service.DropPosts = true;
            OpenReport();
            Device.Type("et_number_plate", "xyz987gp");
            Device.Type("et_comments", "Speeding");
            Device.Tap("btn_report_incident1");
            Until(() => Text("tv_okay_dialog_subtitle") == Constant.c_ReportIncidentFailedMessage1);
            // The loader must be gone once the failure dialog shows. After the dialog the form
            // still holds the plate as typed.
            Assert.DoesNotContain("progress:", Device.Screen());
            Device.Tap("btn_okay_view_report_btn");
            Assert.Equal("xyz987gp", Text("et_number_plate"));
        }

        [Fact]
        public void Report_OfflineShowsTheNoInternetNotice()
        {
            // Online() is not called here, so the device has no connection.
            OpenReport();
            Device.Type("et_number_plate", "xyz987gp");
            Device.Type("et_comments", "Speeding");
            Device.Tap("btn_report_incident1");
            Until(() => Text("textViewNFGeneralSubTitle") == Constant.c_NoInternetSubtitle);
        }

        [Fact]
        public void SavedIncidents_ListReopenUpdateAndDelete()
        {
            // SaveIncidents takes longitude before latitude. The second row has only an mph speed,
            // so its details begin with "60 mph".
            LocalDB.SaveIncidents("1", "97", Constant.c_no_speed, "28", "-26.2", "ABC123GP", "Ran a red light");
            LocalDB.SaveIncidents("1", Constant.c_no_speed, "60", "28", "-26.2", "XYZ987GP", "Speeding");
            Launch();
            Device.Tap("ll_brnstoreincident");
            // Rows list in the order saved, so index 2 is the second saved incident.
            Assert.Equal("XYZ987GP", Text("tv_incident_no_plate", 2));
            Assert.StartsWith("60 mph, ", Text("tv_incident_details", 2));

            Device.Tap("ll_incident", 2);
            Assert.Equal("60 mph", Text("tv_report_speed_details"));
            Assert.Equal("Speeding", Text("et_comments"));
            Device.Type("et_comments", "Speeding at night");
            // Saving an opened incident updates its row in place: there are still two rows in the
            // same order, with the new comment.
            Device.Tap("btn_report_incident_save");
            Until(() => Text("tv_okay_dialog_title") == Constant.c_ReportIncidentOkayDialogTitle, 5);
            Device.Tap("btn_okay_view_report_btn");
            Assert.IsType<SavedIncidents>(Device.Top);
            Assert.Equal(new[] { "Ran a red light", "Speeding at night" }, LocalDB.GetReportIncidentDetails().Select(i => i.comments));

            // Index 1 is ABC123GP, and its plate appears in the confirm title.
            Device.Tap("btn_incident_delete", 1);
            Assert.Equal("Are you sure you want to delete ABC123GP", Text("textViewDCTitle"));
            Device.Tap("btnDCYes");
            Assert.True(Shown("toast: Incident has been successfully deleted."));
            Assert.Equal("XYZ987GP", Text("tv_incident_no_plate"));
            // Only one row remains, so asking for a second one throws.
            Assert.Throws<InvalidOperationException>(() => Device.Find("tv_incident_no_plate", 2));
        }

        [Fact]
        public void SavedIncident_SentIsRemoved()
        {
            LocalDB.SaveIncidents("1", "97", Constant.c_no_speed, "28", "-26.2", "ABC123GP", "Ran a red light");
            Online();
            Launch();
            Device.Tap("ll_brnstoreincident");
            Device.Tap("ll_incident");
            Device.Tap("btn_report_incident1");
            Until(() => Text("tv_okay_dialog_subtitle") == Constant.c_ReportIncidentSuccessMessage1);
            Device.Tap("btn_okay_view_report_btn");

            // Once the service accepts a stored incident, it is deleted locally and drops off the
            // list.
            Assert.Empty(LocalDB.GetReportIncidentDetails());
            Assert.Throws<InvalidOperationException>(() => Device.Find("ll_incident"));
            var sent = Assert.Single(Service.Received("ReportIncident"));
            Assert.Equal("ABC123GP", (string)sent["no_plate"]);
            // Coordinates go out as stored. Given SaveIncidents' argument order, "28" is the
            // longitude.
            Assert.Equal("28", (string)sent["gps_longitude"]);
            Assert.Equal("-26.2", (string)sent["gps_latitude"]);
        }
    }
}
