using System;
using System.Linq;
using Xunit;

namespace SpeedKop.Tests
{
    public class LocalDBTests : Phone
    {
        [Fact]
        public void Units_DefaultThenChosen()
        {
            // "M" is the unit on an empty database.
            Assert.Equal("M", LocalDB.GetUnitType());
            LocalDB.ChooseUnit(WsClasses.MphFormat);
            // Choosing again replaces the unit rather than adding a row: the later choice wins and
            // Config keeps one row.
            LocalDB.ChooseUnit(WsClasses.KmhFormat);
            Assert.Equal(WsClasses.KmhFormat, LocalDB.GetUnitType());
            Assert.Single(Sql("SELECT * FROM Config"));
        }

        [Fact]
        public void Maxes_DefaultRoundedAndUpdatedWithoutTheLimit()
        {
            var none = LocalDB.GetSpeedMaxes();
            // With nothing stored, all three read back as "0".
            Assert.Equal(("0", "0", "0"), (none.max_speed, none.speed_limit, none.distance));

            // Max speed reads back as a whole number (87.6 gives "88") and distance to two places
            // (12.345 gives "12.35").
            LocalDB.SetMaxSpeeds(87.6, LocalDB.SpeedMaxType.MaxSpeed);
            LocalDB.SetMaxSpeeds(70, LocalDB.SpeedMaxType.SpeedLimit);
            LocalDB.SetMaxSpeeds(12.345, LocalDB.SpeedMaxType.Distance);
            var set = LocalDB.GetSpeedMaxes();
            Assert.Equal(("88", "70", "12.35"), (set.max_speed, set.speed_limit, set.distance));

            // Only max speed and distance change; the speed limit set above stays "70".
            LocalDB.UpdateMaxSpeeds(120, 30.5);
            var updated = LocalDB.GetSpeedMaxes();
            Assert.Equal(("120", "70", "30.5"), (updated.max_speed, updated.speed_limit, updated.distance));
        }

        [Fact]
        public void Incidents_InsertUpdateDelete()
        {
            LocalDB.SaveIncidents("1", "97", Constant.c_no_speed, "28", "-26.2", "ABC123GP", "Red light");
            LocalDB.SaveIncidents("1", "50", Constant.c_no_speed, "29", "-27", "XYZ987GP", "Speeding");
            // The first listed incident is the ABC123GP one, as the last assertion shows.
            string id = LocalDB.GetReportIncidentDetails()[0].ref_id;

            // Updating by id changes plate and comments only: speed_kmh stays "97" and device_id
            // stays "1" though "10" and "2" are passed.
            LocalDB.SaveIncidents("2", "10", "6", "0", "0", "ABC123GQ", "Two red lights", Convert.ToInt32(id));
            var updated = LocalDB.GetReportIncidentDetails(id);
            Assert.Equal(("ABC123GQ", "Two red lights", "97", "1"), (updated.no_plate, updated.comments, updated.speed_kmh, updated.device_id));

            Assert.True(LocalDB.DeleteReportIncident(id));
            Assert.Null(LocalDB.GetReportIncidentDetails(id));
            Assert.Equal(new[] { "XYZ987GP" }, LocalDB.GetReportIncidentDetails().Select(i => i.no_plate));
        }

        [Fact]
        public void Rate_FirstCheckSchedulesInFiveHoursThenDueWhenAsked()
        {
            // The first check is never due; it stores a DateToShow five hours ahead, checked
            // within a minute.
            Assert.False(LocalDB.MustShowRateDialog());
            var scheduled = DateTime.Parse(Sql("SELECT DateToShow FROM Rated").Single());
            Assert.InRange(scheduled, DateTime.Now.AddHours(5).AddMinutes(-1), DateTime.Now.AddHours(5));

            // Moving the date one second into the past makes the dialog due.
            Sql("UPDATE Rated SET DateToShow = $1", Ago(TimeSpan.FromSeconds(1)));
            Assert.True(LocalDB.MustShowRateDialog());
            // Once rated, the dialog is not due again.
            LocalDB.RatedApp(true);
            Assert.False(LocalDB.MustShowRateDialog());
        }

        [Fact]
        public void CaptureSpeedAutomatically_DueAtMostOncePerInterval()
        {
            // The first call only schedules, so neither call is due.
            Assert.False(LocalDB.CaptureSpeedAutomatically());
            Assert.False(LocalDB.CaptureSpeedAutomatically());

            // Once due, it answers true once and then moves the next time five hours ahead; 4.99
            // hours allows for the time the test takes.
            Sql("UPDATE CaptureSpeedTime SET NextTimeToTakeSpeed = $1", Ago(TimeSpan.FromSeconds(1)));
            Assert.True(LocalDB.CaptureSpeedAutomatically());
            Assert.False(LocalDB.CaptureSpeedAutomatically());
            var next = DateTime.Parse(Sql("SELECT NextTimeToTakeSpeed FROM CaptureSpeedTime").Single());
            Assert.InRange(next - DateTime.Now, TimeSpan.FromHours(4.99), TimeSpan.FromHours(5));
        }

        [Fact]
        public void User_AddedOnceDetailsAreKeptAndUndoLetsItRegisterAgain()
        {
            Assert.False(LocalDB.UserExists("1"));
            Assert.True(LocalDB.AddUser("1"));
            // Adding the same device id again returns false.
            Assert.False(LocalDB.AddUser("1"));
            Assert.True(LocalDB.StoreUserDetails("Ann", "Lee", "ann@example.com"));
            var user = LocalDB.GetUserDetails();
            Assert.Equal(("Ann", "Lee", "ann@example.com"), (user.name, user.surname, user.email));

            // Undoing lets the same id be added again.
            LocalDB.UndoUserRegistration();
            Assert.False(LocalDB.UserExists("1"));
            Assert.True(LocalDB.AddUser("1"));
        }
    }
}
