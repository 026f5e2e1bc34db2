using Android.Content;
using Android.Net;

using Java.Lang;


namespace SpeedKop
{
    public class WsClasses
    {
        public class NewUserInput
        {           
            public string device_id { get; set; }
            public string gps_longitude { get; set; }
            public string gps_latitude { get; set; }
            public string os_version { get; set; }
            public string phone_name { get; set; }
        }

        public class SpeedHistoryInput
        {
            public string device_id { get; set; }
            public string gps_longitude { get; set; }
            public string gps_latitude { get; set; }
            public string speed_kmh { get; set; }
            public string speed_mph { get; set; }
            public string transaction_type { get; set; }
            public string date_created { get; set; }
        }

        public class ReportIncidentInput
        {
            public string device_id { get; set; }
            public string speed_kmh { get; set; }
            public string speed_mph { get; set; }
            public string gps_longitude { get; set; }
            public string gps_latitude { get; set; }
            public string no_plate { get; set; }
            public string comments { get; set; }
            public string date_created { get; set; }
        }

        public class ContactUsInput
        {
            public string device_id { get; set; }
            public string email { get; set; }
            public string message { get; set; }
            public string name { get; set; }
            public string surname { get; set; }
            public string date_reported { get; set; }
        }

        public class GcmDetailsInput
        {
            public string device_id { get; set; }
            public string gcm_token { get; set; }
        }

        public class ErrorInput
        {
            public string device_id { get; set; }
            public string trace_stack { get; set; }
        }

        public class Token
        {
            public string access_token { get; set; }
            public string token_type { get; set; }
            public string expires_in { get; set; }
        }


        public static string device_id = string.Empty;


        public static bool ShowAdvert()
        {
            return true;
        }
        public static int ShowAdvertAfterMinutes()
        {
            //240 = 4 hours
            return 240;
        }
        public static int ShowAdvertOnLoadDelaySeconds()
        {
            return 4 * 1000;
        }

        public static int RateUsPostponeDays()
        {
            return 2;
        }

        public static int RateUsPostponeHours()
        {
            return 5;
        }

        public static string GetWsLink()
        {
            return "https://api.example/wsspeedkop/api/services/";
        }

        public static string GetWsTokenLink()
        {

            return "https://api.example/";
        }

        public static int StoreSpeedIntervalManual()
        {
            int StoreSpeedInterval = 2 * 1000 * 60;
            return StoreSpeedInterval;
        }

        public static int StoreSpeedIntervalAutomatic()
        {
            int StoreSpeedInterval = 5 * 1000 * 60 * 60;
            return StoreSpeedInterval;
        }

        public static int MinimumSpeedToCaptureManualKmh()
        {
           int Value = 10;
          
            return Value;
        }
        public static int MinimumSpeedToCaptureManualMph()
        {
            int Value = 6;

            return Value;
        }

        public static int CaptureSpeedWithGpsLocationOnly()
        {
            int Value = 1;

            return Value;
        }

        public static int MinimumSpeedToCaptureAutomaticKmh()
        {
            int Value = 10;

            return Value;
        }

        public static int MinimumSpeedToCaptureAutomaticMph()
        {
            int Value = 6;

            return Value;
        }

        public static int SubmitSpeedHistoryOlderThanXHours()
        {
            int Value = -1;
            return Value;
        }

        public static int DeleteSpeedHistoryOlderThanXDaysIfFailedToSend()
        {
            int Value = -2;
            return Value;
        }
    }
}
