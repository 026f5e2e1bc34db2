/*
 * Lets the user describe a speeding incident and then either keep it on the device or post it to
 * the web service. OnCreate fills the form from intent extras and, when a gps_incident_id extra is
 * present, from the matching record in LocalDB. The save button writes through
 * LocalDB.SaveIncidents on the UI thread after a one second delay, while the report button runs
 * PostIncident on a background task. Both paths share the progress dialog field, the GPS and date
 * fields and the visibility flag, and every result dialog is shown only while that flag is true. A
 * timer armed in OnResume tries to show an advertisement at most once per resume.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Ads;
using Android.Gms.Analytics;
using static Android.Gms.Analytics.HitBuilders;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Android.Telephony;
using Newtonsoft.Json;

using Timer = System.Timers.Timer;
using ElapsedEventArgs = System.Timers.ElapsedEventArgs;

namespace SpeedKop
{
    /// <summary>
    /// Portrait-only activity that reads the string extras speed_kmh, gps_longitude, gps_latitude
    /// and gps_incident_id. Each extra is read only when present, and a missing one leaves its
    /// field as initialised.
    /// </summary>
    [Activity(Label = "Report Incident",
         MainLauncher = false,
         ScreenOrientation = ScreenOrientation.Portrait,
         Theme = "@style/Theme.DesignDemo")]
    public class ReportIncident : AppCompatActivity
    {
        private Button btn_report = null, btn_report_save = null;
        private TextView tv_speed_details = null, tv_error_numberplate = null;
        private EditText et_vehicle_number_plate = null, et_comments = null;

        /// <summary>
        /// Values sent or stored with the incident. Latitude and longitude come from the extras,
        /// and the date comes only from a stored incident, so a new report keeps it as
        /// string.Empty.
        /// </summary>
        private string v_date_created = string.Empty, v_gps_latitude = string.Empty;
        private string v_gps_longitude = string.Empty, v_gps_incident_id = string.Empty;

        /// <summary>
        /// Progress dialog for the current save or post. Each button click dismisses any earlier
        /// one before creating a new one, and the validation and result paths dismiss it again.
        /// </summary>
        private ProgressDialog dialog = null;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, which is why
        /// ShowAdvertisement posts its UI work through RunOnUiThread.
        /// </summary>
        private Timer advertisementTimer;

        /// <summary>
        /// Filled lazily by GAScreenTracking on its first call.
        /// </summary>
        private AnalyticsApplication application;
        private Tracker tracker;

        /// <summary>
        /// Shown while an advertisement loads. It is created once in OnCreate and passed by ref to
        /// the Advertisement dialog.
        /// </summary>
        private ProgressDialog v_ad_loader = null;

        /// <summary>
        /// True between OnResume and OnPause. Advertisements and result dialogs check it before
        /// being shown.
        /// </summary>
        private bool v_isVisible = false;


        protected override void OnCreate(Bundle bundle)
        {
            // All setup is inside the try, so a failure part-way is only logged and leaves later
            // fields null.
            try
            {
                base.OnCreate(bundle);
                this.SetContentView(Resource.Layout.OpenReportIncident);

                Android.Support.V7.Widget.Toolbar toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
                SetSupportActionBar(toolbar);

                SupportActionBar.SetDisplayHomeAsUpEnabled(true);

                tv_speed_details = FindViewById<TextView>(Resource.Id.tv_report_speed_details);
                et_vehicle_number_plate = FindViewById<EditText>(Resource.Id.et_number_plate);
                et_comments = FindViewById<EditText>(Resource.Id.et_comments);
                tv_error_numberplate = FindViewById<TextView>(Resource.Id.tv_error_numberplate);

                // The speed extra is shown as given, and a stored incident loaded below replaces
                // it.
                if (this.Intent.GetStringExtra("speed_kmh") != null)
                {
                    tv_speed_details.Text = this.Intent.GetStringExtra("speed_kmh");
                }

                if (this.Intent.GetStringExtra("gps_longitude") != null)
                {
                    v_gps_longitude = this.Intent.GetStringExtra("gps_longitude");
                }

                if (this.Intent.GetStringExtra("gps_latitude") != null)
                {
                    v_gps_latitude = this.Intent.GetStringExtra("gps_latitude");
                }

                advertisementTimer = new Timer();
                // The interval comes from WsClasses, and the timer stays off until OnResume
                // enables it.
                advertisementTimer.Interval = WsClasses.ShowAdvertOnLoadDelayMilliseconds();
                advertisementTimer.Elapsed += AdvertisementTimer_Elapsed;

                btn_report = FindViewById<Button>(Resource.Id.btn_report_incident1);
                btn_report.Click += Btn_report_Click;

                btn_report_save = FindViewById<Button>(Resource.Id.btn_report_incident_save);
                btn_report_save.Click += Btn_report_save_Click;

                // A gps_incident_id extra means the form edits an earlier saved incident, and its
                // stored values override the speed extra.
                if (this.Intent.GetStringExtra("gps_incident_id") != null)
                {
                    v_gps_incident_id = this.Intent.GetStringExtra("gps_incident_id");
                    LocalDB.ReportIncidentDetails r = LocalDB.GetReportIncidentDetails(v_gps_incident_id);

                    if (r != null)
                    {

                        // The speed text is rebuilt with a unit suffix because the save and post
                        // paths later pick the unit by searching this text for c_KMUnit. km/h wins
                        // when both speeds are set, and c_default_string is shown when neither is.
                        // For example, a stored speed_kmh of 84 shows as "84 km/h".
                        string vp_speed = Constant.c_default_string;

                        if (r.speed_kmh != Constant.c_no_speed)
                        {
                            vp_speed = r.speed_kmh + " km/h";
                        }
                        else if (r.speed_mph != Constant.c_no_speed)
                        {
                            vp_speed = r.speed_mph + " mph";
                        }

                        tv_speed_details.Text = vp_speed;
                        et_vehicle_number_plate.Text = r.no_plate;
                        et_comments.Text = r.comments;
                        // Carried into the JSON and into StoreFailedReportIncidents by
                        // PostIncident.
                        v_date_created = r.date_created;
                    }

                }

                // Built here because the Advertisement dialog receives this instance before it is
                // first shown.
                v_ad_loader = new ProgressDialog(this);
                v_ad_loader.SetMessage(Constant.c_AdLoadingMessage);
                v_ad_loader.SetCanceledOnTouchOutside(false);

            }
            catch (Exception ex)
            {
                Tools.LogException(ex);
            }
        }

        /// <summary>
        /// Casts the Application to AnalyticsApplication once and reuses its default tracker for
        /// every screen-view hit. A failed cast or a null tracker is logged, and that hit is
        /// dropped.
        /// </summary>
        private void GAScreenTracking(string screenName)
        {
            try
            {
                if (application == null)
                {
                    application = (AnalyticsApplication)Application;
                    tracker = application.DefaultTracker;
                }

                tracker.SetScreenName(screenName);
                tracker.Send(new ScreenViewBuilder().Build());
            }
            catch (Exception ex)
            {
                Tools.LogException(ex);
            }
        }

        /// <summary>
        /// Validates the form for both buttons. The plate is checked only when the argument is
        /// true, but comments are required either way, and whitespace-only text counts as empty. On
        /// failure the message goes into the plate error label, which is used for both errors, and
        /// any open progress dialog is dismissed. For example, IsFormComplete(false) with an empty
        /// plate and the comment "late" returns true.
        /// </summary>
        private bool IsFormComplete(bool vp_vehicle_plate_required)
        {
            bool ret = false;

            //check if incident has a vehicle plate
            if (et_vehicle_number_plate.Text.Trim() != string.Empty || !vp_vehicle_plate_required)
            {
                //check if incident has comments
                if (et_comments.Text.Trim() != string.Empty)
                {
                    ret = true;

                }
                else
                {
                    tv_error_numberplate.Text = Constant.c_ErrorCommentsMessage;
                    if (dialog != null)
                    {
                        dialog.Dismiss();
                    }

                }
            }
            else
            {
                tv_error_numberplate.Text = Constant.c_ErrorNoVehiclePlateMessage;
                if (dialog != null)
                {
                    dialog.Dismiss();
                }

            }

            return ret;


        }

        /// <summary>
        /// Home closes the form. Other items are matched by title text against constants, so a
        /// changed menu title no longer matches. A unit choice is only stored through
        /// LocalDB.ChooseUnit, and the speed text already on this form is not rebuilt.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                this.Finish();
                return true;
            }


            //About the app text "Disclaimer"
            if (item.TitleFormatted.ToString() == Constant.c_DisclaimerOptionMenu)
            {
                Intent intent = new Intent(this, typeof(AboutApp));
                this.StartActivity(intent);
                return true;
            }


            // change speed unit to kmh
            if (item.TitleFormatted.ToString() == Constant.c_KmPerHour)
            {
                LocalDB.ChooseUnit(Constant.c_KMUnit);
                return true;
            }

            // change speed unit to mph
            if (item.TitleFormatted.ToString() == Constant.c_MilesPerHour)
            {
                LocalDB.ChooseUnit(Constant.c_MiUnit);
                return true;
            }


            //Reset the Maximum Speeds you have travelled at
            if (item.TitleFormatted.ToString() == Constant.c_ResetMaximumSpeeds)
            {
                // Opens ResetSpeeds, and because this branch has no return, the result still comes
                // from the base handler.
                Intent intent = new Intent(this, typeof(ResetSpeeds));
                this.StartActivity(intent);
            }

            return base.OnOptionsItemSelected(item);
        }

        //Instantiate the menu for the Activity - this manages the different options for some acitivities only
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            //Option menu to located in Resources/menu/mainmenu.xml
            this.MenuInflater.Inflate(Resource.Menu.mainmenu, menu);
            return true;
        }


        private void AdvertisementTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Disabling first limits each OnResume to a single attempt. Without internet
                // nothing is shown, and the timer stays off until the next resume.
                advertisementTimer.Enabled = false;

                if (Tools.IsInternetAvailable())
                {
                    ShowAdvertisement();
                }
            }
            catch (Exception ex)
            {
                Tools.LogException(ex);
            }
        }

        protected void ShowAdvertisement()
        {
            // Shows the ad only when LocalDB allows it, no fragment with the ad tag exists and the
            // form is visible. The two RunOnUiThread calls run in order, so the ad dialog is shown
            // before its loader.
            if (LocalDB.ShowAdvert() && FragmentManager.FindFragmentByTag(Constant.c_myAdvertisement) == null && v_isVisible == true)
            {
                Android.App.FragmentTransaction transaction = FragmentManager.BeginTransaction();
                Advertisement dialog = new Advertisement(ref v_ad_loader);
                RunOnUiThread(() => dialog.Show(transaction, Constant.c_myAdvertisement));

                RunOnUiThread(ShowLoadDialog);
            }
        }

        protected override void OnResume()
        {
            try
            {
                base.OnResume();

                v_isVisible = true;

                // Re-arms the advertisement timer on every resume.
                advertisementTimer.Enabled = true;

                GAScreenTracking(Constant.c_ReportIncidentOnCreateFormGA);

            }
            catch (Exception ex)
            {
                Tools.LogException(ex);
            }
        }

        protected override void OnPause()
        {
            try
            {
                base.OnPause();

                // The timer is not stopped here. An elapse while paused reaches ShowAdvertisement,
                // which shows nothing because this flag is false.
                v_isVisible = false;

                GAScreenTracking(Constant.c_ReportIncidentOnPauseFormGA);

            }
            catch (Exception ex)
            {
                Tools.LogException(ex);
            }
        }

        /// <summary>
        /// Ad listener that closes the ad loading dialog once an ad has loaded or been closed. The
        /// constructor stores the dialog object it is given, so assigning a different dialog to the
        /// caller's variable afterwards does not reach this listener.
        /// </summary>
        private class AdDialogDismissListener : AdListener
        {
            private ProgressDialog v_ad_loader;

            public AdDialogDismissListener(ref ProgressDialog v_dialog)
            {
                v_ad_loader = v_dialog;
            }

            public override void OnAdLoaded()
            {
                base.OnAdLoaded();

                if (v_ad_loader != null)
                {
                    v_ad_loader.Dismiss();
                }

            }

            public override void OnAdClosed()
            {
                if (v_ad_loader != null)
                {
                    v_ad_loader.Dismiss();
                }
            }

        }

        private void Btn_report_save_Click(object sender, EventArgs e)
        {
            // Keeps the incident on the device, and the plate is optional here.
            if (IsFormComplete(false) == true)
            {
                if (dialog != null)
                {
                    dialog.Dismiss();
                }

                dialog = new ProgressDialog(this);
                dialog.SetMessage(Constant.c_ReportIncidentWait);
                dialog.SetCanceledOnTouchOutside(false);
                dialog.Show();

                // A Handler created on the UI thread posts SaveIncidentsRecord back to that
                // thread, where it runs one second after the progress dialog is shown.
                new Handler().PostDelayed(SaveIncidentsRecord, 1000);
            }
        }

        private void Btn_report_Click(object sender, EventArgs e)
        {
            // Sending requires a plate.
            if (IsFormComplete(true) == true)
            {
                if (dialog != null)
                {
                    dialog.Dismiss();
                }

                dialog = new ProgressDialog(this);

                dialog.SetMessage(Constant.c_ReportIncidentWait);
                dialog.SetCanceledOnTouchOutside(false);
                dialog.Show();

                // PostIncident runs on a background task, so the click returns while the progress
                // dialog stays up until a result path dismisses it.
                SendToServer();
            }

        }

        /// <summary>
        /// Stores the form through LocalDB.SaveIncidents, passing the extra's id to update the
        /// earlier record or 0 to create a new one. The id extra must be a decimal integer string
        /// for Convert.ToInt32. A confirmation follows whose Okay button finishes the form.
        /// </summary>
        private void SaveIncidentsRecord()
        {

            // Only one of the two speeds is filled, and the other keeps c_no_speed. The unit is
            // found by searching the lower-cased text for c_KMUnit, then the matching suffix
            // constant is removed from the original text, and whatever text remains is stored.
            string v_speed_kmh = Constant.c_no_speed, v_speed_mph = Constant.c_no_speed;

            // set the speed to kmh or mph
            if (tv_speed_details.Text.ToLower().Contains(Constant.c_KMUnit))
            {
                v_speed_kmh = tv_speed_details.Text.Replace(Constant.c_KilometerPerHour, string.Empty);
            }
            else
            {
                v_speed_mph = tv_speed_details.Text.Replace(Constant.c_MilePerHour, string.Empty);
            }

            TelephonyManager systemService;
            systemService = (TelephonyManager)GetSystemService(Context.TelephonyService);

            if (this.Intent.GetStringExtra("gps_incident_id") != null)
            {
                // update
                LocalDB.SaveIncidents(systemService.DeviceId.Trim(), v_speed_kmh, v_speed_mph, v_gps_longitude, v_gps_latitude, et_vehicle_number_plate.Text.ToUpper().Trim(), et_comments.Text.Trim(), Convert.ToInt32(this.Intent.GetStringExtra("gps_incident_id")));
            }
            else
            {
                //New 
                LocalDB.SaveIncidents(systemService.DeviceId.Trim(), v_speed_kmh, v_speed_mph, v_gps_longitude, v_gps_latitude, et_vehicle_number_plate.Text.ToUpper().Trim(), et_comments.Text.Trim(), 0);
            }

            if (systemService != null)
            {
                systemService.Dispose();
            }


            if (dialog != null)
            {
                dialog.Dismiss();
            }

            // Shown only when no confirmation with this tag exists and the form is visible. The
            // final true makes its Okay button finish this form.
            if (FragmentManager.FindFragmentByTag(Constant.c_ReportIncidentOkayDialogTitle) == null & v_isVisible == true)
            {
                Android.App.FragmentTransaction transaction = FragmentManager.BeginTransaction();
                ReportIncidentOkayDialog okay = new ReportIncidentOkayDialog(Constant.c_ReportIncidentOkayDialogTitle, Constant.c_ReportIncidentOkayDialogMessage1, Constant.c_ReportIncidentOkayDialogMessage2, this, true);
                okay.Show(transaction, Constant.c_ReportIncidentOkayDialogTitle);
            }

        }

        private void ShowLoadDialog()
        {
            // Reached only through RunOnUiThread from ShowAdvertisement.
            v_ad_loader.Show();
        }

        // Report an incident to the server
        protected async void SendToServer()
        {

            // The task is not awaited. PostIncident catches its own exceptions and posts its
            // dialogs back with RunOnUiThread.
            Task.Factory.StartNew(PostIncident);

        }

        /// <summary>
        /// Runs on a background thread and ends in one of four ways. If the service accepts the
        /// report, any stored copy is deleted and the form closes on Okay; if it rejects it, the
        /// form stays open. If the service is down, the report is kept through
        /// StoreFailedReportIncidents and the form closes on Okay; with no internet, only a notice
        /// is shown and nothing is stored. The HTTP calls block with Result, holding this thread
        /// rather than the UI thread, and Result wraps failures in an AggregateException that the
        /// catch receives.
        /// </summary>
        protected void PostIncident()
        {
            try
            {
                if (Tools.IsInternetAvailable())
                {
                    // set speed to kmh or mph
                    string v_speed_kmh = Constant.c_no_speed, v_speed_mph = Constant.c_no_speed;

                    // Same unit detection as SaveIncidentsRecord, so only one speed leaves
                    // c_no_speed.
                    if (tv_speed_details.Text.ToLower().Contains(Constant.c_KMUnit))
                    {
                        v_speed_kmh = tv_speed_details.Text.Replace(Constant.c_KilometerPerHour, string.Empty);
                    }
                    else
                    {
                        v_speed_mph = tv_speed_details.Text.Replace(Constant.c_MilePerHour, string.Empty);
                    }

                    // get device id
                    TelephonyManager systemService;
                    systemService = (TelephonyManager)GetSystemService(Context.TelephonyService);

                    //Variables to put into the ReportIncident Class for the JSON to send
                    WsClasses.device_id = systemService.DeviceId.Trim();

                    // Filled by Tools.IsServiceUp through ref and sent below as the Authorization
                    // token.
                    string v_token = string.Empty;

                    // Check if service is up, before sending request to the server
                    if (Tools.IsServiceUp(ref v_token, WsClasses.device_id) == true)
                    {

                        //Create the request data
                        WsClasses.ReportIncidentInput jsonData = new WsClasses.ReportIncidentInput
                        {
                            device_id = WsClasses.device_id,
                            gps_longitude = v_gps_longitude,
                            gps_latitude = v_gps_latitude,
                            speed_kmh = v_speed_kmh,
                            speed_mph = v_speed_mph,
                            no_plate = et_vehicle_number_plate.Text.ToUpper().Trim(),
                            comments = et_comments.Text.Trim(),
                            date_created = v_date_created
                        };

                        using HttpClient client = new HttpClient();

                        client.DefaultRequestHeaders.Accept.Clear();
                        // The same constant serves as the Accept header here and as the request
                        // body's media type.
                        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(Constant.c_client_accept_header));

                        // add token
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(Constant.c_client_authentication_header, v_token);

                        var contentData = new StringContent(JsonConvert.SerializeObject(jsonData), Encoding.UTF8, Constant.c_client_accept_header);

                        using HttpResponseMessage response = client.PostAsync(WsClasses.GetWsLink() + Constant.WsReportIncident, contentData).Result;

                        // Dismissed as soon as the response arrives, before its body is read.
                        if (dialog != null)
                        {
                            dialog.Dismiss();
                        }

                        //Converts the result of the JSON response to a string
                        string result = response.Content.ReadAsStringAsync().Result;
                        // After c_ws_result is removed, the body must equal c_ws_result_true
                        // exactly. Any other body, including an error page, follows the rejection
                        // branch.
                        string v_result = result.Replace(Constant.c_ws_result, string.Empty);

                        //check if response is "true"
                        if (v_result == Constant.c_ws_result_true)
                        {
                            //Delete the incident from local database

                            if (this.Intent.GetStringExtra("gps_incident_id") != null)
                            {
                                // Only a report opened from a stored incident has a local copy to
                                // delete.
                                LocalDB.DeleteReportIncident(this.Intent.GetStringExtra("gps_incident_id"));
                            }

                            if (FragmentManager.FindFragmentByTag(Constant.c_ReportIncidentOkayDialogTitle) == null & v_isVisible == true)
                            {
                                Android.App.FragmentTransaction transaction = FragmentManager.BeginTransaction();
                                // Success dialog with closeForm true, so Okay finishes this form.
                                ReportIncidentOkayDialog okay = new ReportIncidentOkayDialog(Constant.c_ReportIncidentSuccessTitle, Constant.c_ReportIncidentSuccessMessage1, Constant.c_ReportIncidentSuccessMessage2, this, true);
                                RunOnUiThread(() => okay.Show(transaction, Constant.c_ReportIncidentOkayDialogTitle));
                            }

                        }
                        else
                        {
                            if (FragmentManager.FindFragmentByTag(Constant.c_ReportIncidentOkayDialogTitle) == null & v_isVisible == true)
                            {
                                Android.App.FragmentTransaction transaction = FragmentManager.BeginTransaction();
                                // closeForm is false on rejection, so the form stays open with
                                // its data for another try.
                                ReportIncidentOkayDialog okay = new ReportIncidentOkayDialog(Constant.c_ReportIncidentSuccessTitle, Constant.c_ReportIncidentFailedMessage1, Constant.c_ReportIncidentSuccessMessage2, this, false);
                                RunOnUiThread(() => okay.Show(transaction, Constant.c_ReportIncidentOkayDialogTitle));

                            }

                            // Logs the rejection with the device id. Unlike the service-down
                            // branch, this branch stores nothing locally.
                            Tools.LogException(new Exception(Constant.c_ReportIncidentErrorInAPI + jsonData.device_id));
                        }

                        // The client and response are also released by their using declarations
                        // when the post throws; the telephony wrapper only here.
                        if (client != null)
                        {
                            client.Dispose();
                        }

                        if (response != null)
                        {
                            response.Dispose();
                        }

                        if (systemService != null)
                        {
                            systemService.Dispose();
                        }
                    }
                    else
                    {
                        // Call failed due to service being down.

                        //store incidents in local database / update incidents in local database
                        LocalDB.StoreFailedReportIncidents(WsClasses.device_id, v_gps_longitude, v_gps_latitude, v_speed_kmh, v_speed_mph, et_vehicle_number_plate.Text.ToUpper().Trim(), et_comments.Text.Trim(), v_date_created);

                        if (dialog != null)
                        {
                            dialog.Dismiss();
                        }

                        if (FragmentManager.FindFragmentByTag(Constant.c_ReportIncidentOkayDialogTitle) == null & v_isVisible == true)
                        {
                            Android.App.FragmentTransaction transaction = FragmentManager.BeginTransaction();
                            // The saved-locally message closes the form on Okay, and the report
                            // remains in the local store.
                            ReportIncidentOkayDialog okay = new ReportIncidentOkayDialog(Constant.c_ReportIncidentSuccessTitle, Constant.c_ReportIncidentSavedMessage1, Constant.c_ReportIncidentSuccessMessage2, this, true);
                            RunOnUiThread(() => okay.Show(transaction, Constant.c_ReportIncidentOkayDialogTitle));
                        }

                    }
                }
                else
                {
                    // No internet connection available
                    if (dialog != null)
                    {
                        dialog.Dismiss();
                    }

                    // The no-internet notice uses the reset-speeds notice tag, so it is not shown
                    // while any fragment with that tag is showing.
                    if (FragmentManager.FindFragmentByTag(Constant.c_ResetSpeedNoticeFragment) == null & v_isVisible == true)
                    {
                        Android.App.FragmentTransaction transaction = FragmentManager.BeginTransaction();
                        Notifications notice = new Notifications(Constant.c_NoInternetTitle, Constant.c_NoInternetSubtitle, Constant.c_NoInternetMessage);
                        RunOnUiThread(() => notice.Show(transaction, Constant.c_ResetSpeedNoticeFragment));
                    }
                }

            }
            catch (Exception ex)
            {
                Tools.LogException(ex);

                // A failed post closes the progress dialog and leaves the form open for another try.
                if (dialog != null)
                {
                    dialog.Dismiss();
                }

                if (FragmentManager.FindFragmentByTag(Constant.c_ReportIncidentOkayDialogTitle) == null & v_isVisible == true)
                {
                    Android.App.FragmentTransaction transaction = FragmentManager.BeginTransaction();
                    // Same failure dialog as a rejection, with closeForm false.
                    ReportIncidentOkayDialog okay = new ReportIncidentOkayDialog(Constant.c_ReportIncidentSuccessTitle, Constant.c_ReportIncidentFailedMessage1, Constant.c_ReportIncidentSuccessMessage2, this, false);
                    RunOnUiThread(() => okay.Show(transaction, Constant.c_ReportIncidentOkayDialogTitle));
                }
            }

        }
    }
}
