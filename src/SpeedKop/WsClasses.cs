using Android.Content;
using Android.Net;

using Java.Lang;


namespace SpeedKop
{
    /// <summary>
    /// JsonConvert sends property names unchanged, so these snake_case names are the wire field
    /// names. Renaming one changes the request.
    /// </summary>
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

        /// <summary>
        /// IsServiceUp counts a reply as success only when access_token is neither null nor empty.
        /// </summary>
        public class Token
        {
            public string access_token { get; set; }
            public string token_type { get; set; }
            public string expires_in { get; set; }
        }


        /// <summary>
        /// Empty until DeviceRegistrationService fills it, so error reports sent before that carry
        /// an empty device_id.
        /// </summary>
        public static string device_id = string.Empty;

        //Web service
        public const string APIFormat = "application/json";
        public const string authenticationType = "Bearer";
        public const string sendaccount_path = "NewUser";
        /// <summary>
        /// Equals the quote that service answers are stripped of before comparison.
        /// </summary>
        public const string FlashMsg = "\"";
        public const string SuccessCompleteAction = "Saved";
        //What Tools.IsServiceUp leaves in the token when the service refuses the app's credentials
        public const string IsUpdateAvailable = "!ok";
        public const string exceptioninmain_initializinguser = "Unable to register DeviceID : ";

        //Units: KmhFormat and MphFormat are the values LocalDB.ChooseUnit stores
        public const string KmhFormat = Constant.c_KMUnit;
        public const string MphFormat = Constant.c_MiUnit;
        public const string lblkmhunit_text = "km/h";
        public const string lblmphunit_text = "mph";
        public const string lblkmhspeed_text = "km/h";
        public const string text_km = "km";
        public const string text_mile = "miles";
        public const string DefaultSpace = " ";
        public const string CurrentSpeedInitial = "0";
        public const string MinimumSpeedToCaptureManual = "0";

        //Intent extras, as ReportIncident and MyGcmListenerService name them
        public const string speedtext_key = "speed_kmh";
        public const string gpslongitude_key = "gps_longitude";
        public const string gpslatitude_key = "gps_latitude";
        /// <summary>
        /// Paired with notification_from. MyGcmListenerService puts GCMTitle under
        /// notification_title to mark an intent as coming from a push.
        /// </summary>
        public const string notification_type_key = "notification_title";
        public const string notification_from = "GCMTitle";
        public const string notification_title_key = "title";
        public const string notification_title_button_last_key = "shortMessage";
        public const string notification_title_message_last_key = "longMessage";

        //Fragment tags
        public const string fragment_advert = "Advertisement";
        public const string fragment_notifications = "Notifications";
        public const string fragment_rateus = "RateUs";
        public const string fragment_closeappdialog = "CloseAppDialog";

        //Menu titles (Resources/menu/toolbar_hamburger.xml)
        public const string hamburger_learnmore = "Learn more";
        public const string hamburger_mphunit = "Speed in mph";
        public const string hamburger_kmhunit = "Speed in km/h";
        public const string hamburger_resetmaxspeed = "Reset max speed";

        //Analytics screen names
        public const string google_mainscreen_title = "Main Screen - Opened";
        public const string google_mainscreen_paused = "Main Screen - Paused";
        public const string google_settings_speedkmh = "Settings - Speed km/h";
        public const string google_settings_speedmph = "Settings - Speed mph";
        public const string google_settings_resetkmh = "Settings - Reset Speeds";

        //Texts
        public const string message_loader_pleasewait = "Please wait ...";
        public const string message_notifications_tracked_title = "Distance";
        public const string message_notifications_tracked_button_text = "Distance limit reached";
        public const string message_notifications_featuredistance_onemillion = "Your distance has reached the most Speed Cop counts and is no longer added to. Reset the distance in {0} under Reset max speed.";
        public const string devicedoesnotsupported_title = "GPS";
        public const string devicedoesnotsupported_message = "Location is not available";
        public const string devicedoesnotsupported_buttonok = "Speed Cop needs GPS. Please switch GPS on and start the app again.";
        public const string insufficientpermissions_title = "Permissions";
        public const string insufficientpermissions_message = "Speed Cop cannot measure your speed without access to your location. Please start the app again and allow it.";

        /// <summary>
        /// Setting: when SPEEDKOP_SERVICE holds a base address (such as http://127.0.0.1:5080/), the
        /// service and the internet check are asked there; unset, the given address stays.
        /// </summary>
        public static string ServiceAddress(string address)
        {
            // Only the path of address survives. With the setting at a base ending in '/',
            // GetWsLink becomes that base plus /wsspeedkop/api/services/. Query and fragment are
            // dropped, and the setting's trailing '/' is trimmed so no double slash forms. An
            // unparsable address throws only when the setting is present.
            string host = System.Environment.GetEnvironmentVariable("SPEEDKOP_SERVICE");
            return string.IsNullOrEmpty(host) ? address : host.TrimEnd('/') + new System.Uri(address).AbsolutePath;
        }


        public static bool ShowAdvert()
        {
            return true;
        }
        public static int ShowAdvertAfterMinutes()
        {
            //240 = 4 hours
            return 240;
        }
        /// <summary>
        /// 4 × 1000 = 4000 ms, four seconds.
        /// </summary>
        public static int ShowAdvertOnLoadDelayMilliseconds()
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

        /// <summary>
        /// Ends in '/', so callers append the method name directly, such as SaveGCMDetails.
        /// </summary>
        public static string GetWsLink()
        {
            return ServiceAddress("https://api.example/wsspeedkop/api/services/");
        }

        /// <summary>
        /// IsServiceUp appends Authenticate to this root.
        /// </summary>
        public static string GetWsTokenLink()
        {

            return ServiceAddress("https://api.example/");
        }

        /// <summary>
        /// 2 × 1000 × 60 = 120000 ms, two minutes.
        /// </summary>
        public static int StoreSpeedIntervalManual()
        {
            return 2 * 1000 * 60;
        }

        /// <summary>
        /// 5 × 1000 × 60 × 60 = 18000000 ms, five hours, well inside int range.
        /// </summary>
        public static int StoreSpeedIntervalAutomatic()
        {
            return 5 * 1000 * 60 * 60;
        }

        /// <summary>
        /// 10 km/h and 6 mph are the same floor: 10 × 0.621371 ≈ 6.2, rounded down.
        /// </summary>
        public static int MinimumSpeedToCaptureManualKmh()
        {
            return 10;
        }
        public static int MinimumSpeedToCaptureManualMph()
        {
            return 6;
        }

        public static int CaptureSpeedWithGpsLocationOnly()
        {
            return 1;
        }

        /// <summary>
        /// Same km/h and mph pair as the manual floor: 10 km/h ≈ 6.2 mph.
        /// </summary>
        public static int MinimumSpeedToCaptureAutomaticKmh()
        {
            return 10;
        }

        public static int MinimumSpeedToCaptureAutomaticMph()
        {
            return 6;
        }

        public static int SubmitSpeedHistoryOlderThanXHours()
        {
            return -1;
        }

        public static int DeleteSpeedHistoryOlderThanXDaysIfFailedToSend()
        {
            return -2;
        }
    }
}
