namespace SpeedKop
{
    /// <summary>
    /// Texts, keys and service names shared by the report, reset and settings screens.
    /// </summary>
    public class Constant
    {
        //Web service
        public const string WsReportIncident = "ReportIncident";
        public const string c_client_accept_header = "application/json";
        public const string c_client_authentication_header = "Bearer";
        /// <summary>
        /// Only this one-character text is shown; what a result is compared with it for does not
        /// appear here.
        /// </summary>
        public const string c_ws_result = "\"";
        public const string c_ws_result_true = "true";

        //Units: c_KMUnit and c_MiUnit are the values LocalDB.ChooseUnit stores
        public const string c_KMUnit = "km";
        public const string c_MiUnit = "mi";
        /// <summary>
        /// The leading space is there because this is appended straight after the number: "80"
        /// gives "80 km/h".
        /// </summary>
        public const string c_KilometerPerHour = " km/h";
        public const string c_MilePerHour = " mph";
        /// <summary>
        /// .NET custom numeric format with exactly two decimals: 3.5 gives "3.50", 0.004 gives
        /// "0.00".
        /// </summary>
        public const string c_decimalStringFormat = "0.00";
        public const string c_default_string = "-";
        public const string c_default_zero = "0";
        /// <summary>
        /// SavedIncidents treats a speed_kmh equal to this text as absent and shows speed_mph
        /// instead.
        /// </summary>
        public const string c_no_speed = "N/A";

        //Option menu (Resources/menu/mainmenu.xml)
        public const string c_DisclaimerOptionMenu = "About and disclaimer";
        public const string c_KmPerHour = "Speed in km/h";
        public const string c_MilesPerHour = "Speed in mph";
        public const string c_ResetMaximumSpeeds = "Reset maximum speeds";

        //Fragment tags
        public const string c_myAdvertisement = "Advertisement";
        /// <summary>
        /// Tags are matched as exact strings, so the same constant must be used where a fragment is
        /// shown and where it is looked up.
        /// </summary>
        public const string c_ResetSpeedNoticeFragment = "ResetSpeedNotice";

        //Report incident
        public const string c_AdLoadingMessage = "Loading ...";
        public const string c_ReportIncidentWait = "Please wait ...";
        public const string c_ErrorNoVehiclePlateMessage = "Please enter the vehicle's number plate.";
        public const string c_ErrorCommentsMessage = "Please enter your comments.";
        public const string c_ReportIncidentOkayDialogTitle = "Report Incident";
        public const string c_ReportIncidentOkayDialogMessage1 = "The incident has been saved on your phone.";
        public const string c_ReportIncidentOkayDialogMessage2 = "You can open it again under saved incidents.";
        public const string c_ReportIncidentSuccessTitle = "Report Incident";
        public const string c_ReportIncidentSuccessMessage1 = "The incident has been reported.";
        public const string c_ReportIncidentSuccessMessage2 = "Thank you for helping to keep the roads safe.";
        public const string c_ReportIncidentFailedMessage1 = "Sorry, the incident could not be reported. Please try again.";
        public const string c_ReportIncidentSavedMessage1 = "The service is not available now. The incident will be sent later.";
        /// <summary>
        /// Ends in ": " so the device ID can follow directly.
        /// </summary>
        public const string c_ReportIncidentErrorInAPI = "Report incident not accepted for DeviceID : ";
        public const string c_ReportIncidentOnCreateFormGA = "Report Incident - Opened";
        public const string c_ReportIncidentOnPauseFormGA = "Report Incident - Closed";
        public const string c_NoInternetTitle = "Internet!";
        public const string c_NoInternetSubtitle = "No Internet Access";
        public const string c_NoInternetMessage = "You are currently browsing in offline mode and no internet access could be found. Please ensure you have an active internet connection, to access this feature.";

        //Reset speeds
        public const string c_ResetSpeedGA = "Reset Speeds - Opened";
        /// <summary>
        /// Unlike c_KilometerPerHour, this has no leading space.
        /// </summary>
        public const string c_resetKmh = "km/h";
        public const string c_resetMiles = "mph";
        public const string c_resetSpeedLimitKm = "Speed limit (km/h)";
        public const string c_resetSpeedLimitMiles = "Speed limit (mph)";
        public const string c_resetDistanceKm = "km";
        public const string c_resetDistanceMiles = "miles";
        public const string c_ResetMaximumSpeedsToast = "Maximum speed has been reset.";
        public const string c_ResetLimitToast = "Speed limit has been saved.";
        public const string c_SpeedPositionResetMessageToast = "Speed limit has been reset.";
        public const string c_ResetDistanceToast = "Distance has been reset.";
        public const string c_ResetSpeedAlertTitle = "Speed limit";
        public const string c_ResetSpeedAlertMessage = "Please enter a speed limit before saving it.";
    }
}
