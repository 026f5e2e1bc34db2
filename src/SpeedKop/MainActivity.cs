/*
 * Runs a GPS speedometer screen. Android location fixes arrive in OnLocationChanged, which turns
 * each moving fix into adjusted km/h and mph readings, adds travelled distance, records a new
 * maximum, and sounds an alarm and flashes the limit when a stored speed limit is passed.
 * System.Timers timers work beside it on pool threads: one blanks the speed after three seconds
 * without a moving fix, one keeps storing the speed in LocalDB, and one-shot timers resubmit
 * failed transactions and show an advertisement after each resume. OnCreate builds the timers
 * through OnResumeFunctions before OnResume enables them, and OnResume asks for missing runtime
 * permissions one request at a time. OnPause stops location updates and the repeating work and
 * saves the maximum speed and distance. Stored values stay in kilometres and km/h; only the
 * displayed text is converted when mph is chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Timers;
using System.Globalization;
using System.Net.Http.Headers;
using System.Threading.Tasks;

using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Gms.Common;
using Android.Gms.Analytics;
using Android.Locations;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Telephony;
using Android.Views;
using Android.Widget;

using Newtonsoft.Json;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;

using SpeedKop.Fragments;

namespace SpeedKop
{
    /// <summary>
    /// Launcher activity locked to portrait. The class is its own ILocationListener, so the
    /// location manager calls OnLocationChanged here, and it also receives the results of its own
    /// runtime permission requests.
    /// </summary>
    [Activity(Label = "Speed Cop", MainLauncher = true, Theme = "@style/Theme.DesignDemo", ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : AppCompatActivity, ILocationListener, ActivityCompat.IOnRequestPermissionsResultCallback
    {
        #region "Variable & Control declarations"
        /// <summary>
        /// These view references are filled in OnCreate. DisplayMaxSpeeds looks up the maximum,
        /// limit and distance views again before writing to them.
        /// </summary>
        private TextView txtspeed;
        private TextView txtunit;
        private TextView txtmaxspeed;
        private TextView lblmaxspeed;
        private TextView txtspeedlimit;
        private TextView lblspeedlimit;
        private TextView txtdistance;
        private TextView lbldistance;
        /// <summary>
        /// Latest adjusted readings from OnLocationChanged. Both stay 0 until the first fix with
        /// nonzero speed. They are static and are read by StoreSpeedTimerEvent on a timer thread.
        /// </summary>
        public static int CurrentKmh = 0;
        public static int CurrentMph = 0;

        /// <summary>
        /// Coordinates are kept as strings and start at the same placeholder constant used for the
        /// empty speed display. Each fix or position lookup overwrites them. StoreSpeedTimerEvent
        /// checks the trimmed length of longitude before storing.
        /// </summary>
        private string latitude = WsClasses.CurrentSpeedInitial;
        private string longitude = WsClasses.CurrentSpeedInitial;
        /// <summary>
        /// Static unit choice, set from LocalDB in OnResume and by the menu. StoreSpeedTimerEvent
        /// checks it to decide which of the two speed strings keeps its real value.
        /// </summary>
        private static string txtLastSelectedUnit = WsClasses.KmhFormat;
        /// <summary>
        /// Scratch strings rebuilt on each StoreSpeedTimerEvent tick before being passed to
        /// LocalDB.
        /// </summary>
        private string strkmh = string.Empty;
        private string strmph = string.Empty;
        /// <summary>
        /// True from OnResume until OnPause. The flash timer and the advertisement check read it to
        /// stop acting while the screen is paused.
        /// </summary>
        private bool _isResumeCalled = false;
        /// <summary>
        /// Becomes false when OnResume finds a missing permission. It only returns to true once
        /// OnResume sees no denied permission left, or once a grant arrives for a permission
        /// outside the checked list.
        /// </summary>
        private bool _permissionsGranted = true;
        private LinearLayout ll_btnstoredspeed;
        private LinearLayout ll_brnstoreincident;
        private LinearLayout ll_btncontactus;

        /// <summary>
        /// _lastlocation is replaced only by fixes with nonzero speed. Distance is therefore summed
        /// between consecutive moving fixes, and stationary fixes add nothing.
        /// </summary>
        private Location _currentLocation;
        string _locationProvider;
        private Location _lastlocation;
        /// <summary>
        /// Every timer raises Elapsed on a pool thread, so their handlers reach views only through
        /// RunOnUiThread. All are created once, in OnResumeFunctions.
        /// </summary>
        private System.Timers.Timer _updateSpeedtimer;
        private System.Timers.Timer _storeSpeedTimer;
        private System.Timers.Timer _ReSubmitFailedTransactionsTimer;
        private System.Timers.Timer _showAdvertisementTimer;
        private System.Timers.Timer _flashSpeedLimitTimer;
        private LocationManager _locationManager;

        /// <summary>
        /// Time of the last fix with nonzero speed. OneSecondTimerEvent blanks the speed once this
        /// is three seconds old.
        /// </summary>
        DateTime _lastMovingFixTime;
        /// <summary>
        /// Current phase of the speed limit blink, flipped on every flash timer tick.
        /// </summary>
        private bool _isSpeedLimitHidden;
        /// <summary>
        /// Guards TriggerPlayAlarm so that fixes over the limit start no new player while one beep
        /// is still playing.
        /// </summary>
        private bool _isAlarmPlaying = false;
        private AnalyticsApplication _app;
        private Tracker _tracker;

        protected Android.Gms.Ads.AdView mAdView;
        protected Android.Gms.Ads.InterstitialAd mInterstitialAd;
        private Android.App.ProgressDialog pd_advert;

        /// <summary>
        /// Maximum speed and speed limit are held in km/h and distance in km, whatever unit is
        /// shown. A speed limit of 0 means no limit. OnPause writes the maximum and distance back
        /// to LocalDB.
        /// </summary>
        private int g_maxspeed;
        private double p_distance;
        private int i_speedlimit;

        /// <summary>
        /// Set once the closing dialog for a denied permission has been shown, so that later
        /// OnResume calls stop asking for permissions.
        /// </summary>
        private bool _IsClosedByPermissions = false;
        #endregion
        #region "Events"
        #region "Main Events"
        /// <summary>
        /// Everything runs inside one try block. An exception is logged and skips all later steps,
        /// including location manager setup and the dialogs.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);
                this.SetContentView(Resource.Layout.Main);

                Android.Support.V7.Widget.Toolbar toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
                toolbar.SetNavigationIcon(Resource.Drawable.Icon);

                // Home-as-up shows the icon as a navigation button. OnOptionsItemSelected sends
                // Home to the base handler.
                this.SetSupportActionBar(toolbar);
                this.SupportActionBar.SetDisplayHomeAsUpEnabled(true);

                // Keeps the display on while this activity's window is visible.
                Window.AddFlags(WindowManagerFlags.KeepScreenOn);

                //Initialize controls from layout
                txtspeed = FindViewById<TextView>(Resource.Id.txtspeed);
                txtunit = FindViewById<TextView>(Resource.Id.txtunit);

                ll_btnstoredspeed = FindViewById<LinearLayout>(Resource.Id.ll_btnstoredspeed);
                ll_brnstoreincident = FindViewById<LinearLayout>(Resource.Id.ll_brnstoreincident);
                ll_btncontactus = FindViewById<LinearLayout>(Resource.Id.ll_btncontactus);

                //SpeedDisplay
                txtmaxspeed = FindViewById<TextView>(Resource.Id.txtmaxspeed);
                lblmaxspeed = FindViewById<TextView>(Resource.Id.lblmaxspeed); //KM/H Label

                txtspeedlimit = FindViewById<TextView>(Resource.Id.txtspeedlimit);
                lblspeedlimit = FindViewById<TextView>(Resource.Id.lblspeedlimit); //KM/H Label


                txtdistance = FindViewById<TextView>(Resource.Id.txtdistance);
                lbldistance = FindViewById<TextView>(Resource.Id.lbldistance);

                ll_btnstoredspeed.Click += ll_btnstoredspeed_Click;
                ll_brnstoreincident.Click += ll_brnstoreincident_Click;
                ll_btncontactus.Click += ll_btncontactus_Click;

                _IsClosedByPermissions = false;

                // Same checks as OnResume. When GPS is on and every listed permission is granted,
                // the timers and the first position lookup start here. Otherwise OnResume asks for
                // the missing permission and calls OnResumeFunctions itself once nothing is
                // denied.
                if (CanGetLocation() && ContextCompat.CheckSelfPermission(this, Manifest.Permission.AccessFineLocation) == Android.Content.PM.Permission.Granted && ContextCompat.CheckSelfPermission(this, Manifest.Permission.Internet) == Android.Content.PM.Permission.Granted && ContextCompat.CheckSelfPermission(this, Manifest.Permission.AccessNetworkState) == Android.Content.PM.Permission.Granted && ContextCompat.CheckSelfPermission(this, Manifest.Permission.Flashlight) == Android.Content.PM.Permission.Granted && ContextCompat.CheckSelfPermission(this, Manifest.Permission.ReceiveBootCompleted) == Android.Content.PM.Permission.Granted && ContextCompat.CheckSelfPermission(this, Manifest.Permission.WakeLock) == Android.Content.PM.Permission.Granted && _permissionsGranted)
                {
                    OnResumeFunctions();
                }

                //Initialize locationmanager
                _initializeLocationManager();

                // The distance is stored as an invariant-culture string in km. Once it reaches
                // 100000, a notification dialog is shown that names the distance unit (km or mile)
                // of the chosen speed unit.
                LocalDB.SpeedMaxes Maxes = LocalDB.GetSpeedMaxes();
                string txtDistance;
                if (Convert.ToDouble(Maxes.distance, CultureInfo.InvariantCulture) >= 100000)
                {
                    txtDistance = WsClasses.text_km;
                    if (LocalDB.GetUnitType() == WsClasses.MphFormat)
                        txtDistance = WsClasses.text_mile;

                    // Checking the tag first avoids stacking a second copy of the same dialog when
                    // one is already attached.
                    if (FragmentManager.FindFragmentByTag(WsClasses.fragment_notifications) == null)
                    {
                        Android.App.FragmentTransaction transaction = FragmentManager.BeginTransaction();
                        string message = String.Format(WsClasses.message_notifications_featuredistance_onemillion, txtDistance);
                        Notifications dialogFragment = new Notifications(WsClasses.message_notifications_tracked_title, WsClasses.message_notifications_tracked_button_text, message);
                        dialogFragment.Show(transaction, WsClasses.fragment_notifications);
                    }

                }
                // LocalDB decides when the rating dialog is due. The tag check again prevents a
                // duplicate.
                if (LocalDB.MustShowRateDialog())
                {
                    if (FragmentManager.FindFragmentByTag(WsClasses.fragment_rateus) == null)
                    {
                        Android.App.FragmentTransaction transaction = FragmentManager.BeginTransaction();
                        RateUs dialogFragment = new RateUs();
                        dialogFragment.Show(transaction, WsClasses.fragment_rateus);
                    }
                }
                // When the launching intent carries a notification type extra equal to
                // notification_from, its title, button and message extras fill the dialog. An
                // extra with any other value shows nothing. Only a launch without the extra starts
                // device registration.
                if (Intent.GetStringExtra(WsClasses.notification_type_key) != null)
                {
                    if (Intent.GetStringExtra(WsClasses.notification_type_key) == WsClasses.notification_from)
                    {
                        if (FragmentManager.FindFragmentByTag(WsClasses.fragment_notifications) == null)
                        {
                            Android.App.FragmentTransaction transaction = FragmentManager.BeginTransaction();
                            Notifications dialogFragment = new Notifications(Intent.GetStringExtra(WsClasses.notification_title_key), Intent.GetStringExtra(WsClasses.notification_title_button_last_key), Intent.GetStringExtra(WsClasses.notification_title_message_last_key));
                            dialogFragment.Show(transaction, WsClasses.fragment_notifications);
                        }
                    }
                }
                else
                {
                    //Start the device registration service
                    if (IsPlayServicesAvailable())
                    {
                        // Registration starts only when Play Services report success.
                        // IsPlayServicesAvailable may also finish the activity.
                        Intent registrationIntent = new Intent(this, typeof(PushServices.DeviceRegistrationService));
                        this.StartService(registrationIntent);
                    }
                }
            }
            catch (Exception ex)
            {
                Tools.LogException(ex);
            }
        }
        /// <summary>
        /// Returns true only for ConnectionResult.Success. Any other code returns false. If the
        /// error is not one the user can resolve, it also calls Finish, closing this activity.
        /// </summary>
        public bool IsPlayServicesAvailable()
        {
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            if (resultCode != ConnectionResult.Success)
            {
                if (!GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                    Finish();
                return false;
            }
            else
            {
                return true;
            }
        }
        /// <summary>Opens the incident report with the current speed and position.</summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private async void ll_btnstoredspeed_Click(object sender, EventArgs e)
        {
            // Any leftover loader is dismissed before a new one is shown, so at most one dialog
            // held by this field is on screen.
            try
            {
                if (pd_advert != null)
                    pd_advert.Dismiss();

                pd_advert = new Android.App.ProgressDialog(this);
                pd_advert.SetMessage("Saving Speed, please wait..");
                pd_advert.SetCanceledOnTouchOutside(false);
                pd_advert.Show();

                // A fresh position is requested only while no speed is shown; when a speed is
                // shown, fixes are arriving and OnLocationChanged keeps the coordinates current.
                // The request asks for 50 m accuracy and waits up to 10000 ms. A failure or
                // timeout falls through with the previous coordinates.
                if (txtspeed.Text == WsClasses.CurrentSpeedInitial)
                {
                    var locator = CrossGeolocator.Current;
                    locator.DesiredAccuracy = 50;
                    Position location = await locator.GetPositionAsync(10000);
                    latitude = location.Latitude.ToString();
                    longitude = location.Longitude.ToString();
                }
            }
            catch (Exception)
            {
                //The incident can still be reported without a new position
            }

            // Runs whether or not the lookup succeeded, so the report screen always opens. The
            // speed extra is the displayed speed and unit joined by WsClasses.DefaultSpace, and
            // the coordinates may still be the initial placeholder.
            if (pd_advert != null)
                pd_advert.Dismiss();

            Intent intent = new Intent(this, typeof(ReportIncident));
            intent.PutExtra(WsClasses.speedtext_key, txtspeed.Text + WsClasses.DefaultSpace + txtunit.Text);
            intent.PutExtra(WsClasses.gpslongitude_key, longitude);
            intent.PutExtra(WsClasses.gpslatitude_key, latitude);

            StartActivity(intent);
        }
        private void ll_brnstoreincident_Click(object sender, EventArgs e)
        {
            Intent intent = new Intent(this, typeof(SavedIncidents));
            StartActivity(intent);
        }
        private void ll_btncontactus_Click(object sender, EventArgs e)
        {
            Intent intent = new Intent(this, typeof(ContactUs));
            StartActivity(intent);
        }
        #endregion
        #region "Background Events"
        /// <summary>
        /// Runs on a pool thread started by ExecuteLocationLoad, so the blocking .Result calls do
        /// not hold the UI thread. It registers the device once: when LocalDB has no user for the
        /// device id, it posts the account as JSON with the current coordinates, OS release and
        /// model. The user is recorded locally only when the reply, with FlashMsg removed, equals
        /// the success constant. Any other reply or exception undoes the local registration and is
        /// logged.
        /// </summary>
        private void InitializeUser()
        {
            try
            {
                string accessToken = "";
                TelephonyManager mTelephonyMgr;
                mTelephonyMgr = (TelephonyManager)GetSystemService(Context.TelephonyService);

                // The trimmed device id is kept in the shared WsClasses.device_id for later use. A
                // null DeviceId throws here and ends in the catch.
                WsClasses.device_id = mTelephonyMgr.DeviceId.Trim();

                if (!LocalDB.UserExists(WsClasses.device_id))
                {
                    // IsServiceUp fills accessToken. That text is then sent as the
                    // authorization credential for the account post.
                    if (Tools.IsInternetAvailable() && Tools.IsServiceUp(ref accessToken, WsClasses.device_id))
                    {
                        WsClasses.NewUserInput account = new WsClasses.NewUserInput()
                        {
                            device_id = WsClasses.device_id,
                            gps_longitude = longitude,
                            gps_latitude = latitude,
                            os_version = Build.VERSION.Release,
                            phone_name = Build.Model
                        };


                        using HttpClient client = new HttpClient();
                        client.DefaultRequestHeaders.Accept.Clear();
                        // Both the Accept header and the body use APIFormat. The token goes into
                        // the Authorization header with authenticationType as its scheme.
                        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(WsClasses.APIFormat));
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(WsClasses.authenticationType, accessToken);

                        var content = new StringContent(JsonConvert.SerializeObject(account), Encoding.UTF8, WsClasses.APIFormat);
                        using var Response = client.PostAsync(WsClasses.GetWsLink() + WsClasses.sendaccount_path, content).Result;

                        var _content = Response.Content.ReadAsStringAsync().Result.Replace(WsClasses.FlashMsg, string.Empty);

                        if (_content == WsClasses.SuccessCompleteAction)
                            LocalDB.AddUser(WsClasses.device_id);
                        else
                        {
                            LocalDB.UndoUserRegistration();
                            Exception ex = new Exception(WsClasses.exceptioninmain_initializinguser + account.device_id);
                            Tools.LogException(ex);
                        }
                        if (client != null) client.Dispose();
                        if (Response != null) Response.Dispose();
                    }
                    else if (accessToken == WsClasses.IsUpdateAvailable)
                        LocalDB.AddUser(WsClasses.device_id);
                }
            }
            catch (Exception ex2)
            {
                // This catch also undoes registration, covering exceptions from the device id
                // read, the post or reading the reply.
                LocalDB.UndoUserRegistration();
                Tools.LogException(ex2);
            }
        }
        /// <summary>Handles the <see cref="E:OneSecondTimerEvent" /> event.</summary>
        /// <param name="source">The source of the event.</param>
        /// <param name="e">The <see cref="ElapsedEventArgs"/> instance containing the event data.</param>
        private void OneSecondTimerEvent(object source, ElapsedEventArgs e)
        {
            try
            {
                // Three seconds without a moving fix blanks the speed on the UI thread and stops
                // this timer. OnLocationChanged restarts it on the next fix with nonzero speed.
                // Example: a last moving fix 3.2 s ago resets the display; one 2.9 s ago does not.
                if ((DateTime.Now - _lastMovingFixTime).TotalSeconds >= 3)
                {
                    RunOnUiThread(ResetSpeedDisplay);
                    _updateSpeedtimer.Stop();
                    _updateSpeedtimer.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                Tools.LogException(ex);
            }
        }
        /// <summary>Handles the <see cref="E:StoreSpeedTimerEvent" /> event.</summary>
        /// <param name="source">The source of the event.</param>
        /// <param name="e">The <see cref="ElapsedEventArgs"/> instance containing the event data.</param>
        private void StoreSpeedTimerEvent(object source, ElapsedEventArgs e)
        {
            TelephonyManager mTelephonyMgr = null;

            try
            {
                mTelephonyMgr = (TelephonyManager)GetSystemService(Context.TelephonyService);

                // Nothing is stored unless at least one speed is above its minimum; for example, 0
                // km/h together with 0 mph returns here.
                if (CurrentKmh <= WsClasses.MinimumSpeedToCaptureManualKmh() && CurrentMph <= WsClasses.MinimumSpeedToCaptureManualMph()) return;

                strmph = CurrentMph.ToString();
                strkmh = CurrentKmh.ToString();

                // Only the chosen unit keeps its real value, and the other string is replaced by
                // the MinimumSpeedToCaptureManual constant. With mph chosen, strmph keeps the
                // converted speed and strkmh becomes that constant.
                if (txtLastSelectedUnit.ToLower().Contains(WsClasses.MphFormat))
                    strkmh = WsClasses.MinimumSpeedToCaptureManual;
                else
                    strmph = WsClasses.MinimumSpeedToCaptureManual;

                // A row is written only when longitude's trimmed length exceeds
                // CaptureSpeedWithGpsLocationOnly(). The device id is read again from the
                // TelephonyManager for each stored row.
                if ((CurrentKmh > WsClasses.MinimumSpeedToCaptureManualKmh() || CurrentMph > WsClasses.MinimumSpeedToCaptureManualMph()) && (longitude.Trim().Length > WsClasses.CaptureSpeedWithGpsLocationOnly()))
                    LocalDB.StoreSpeed(mTelephonyMgr.DeviceId.Trim(), longitude, latitude, strkmh, strmph, true);

            }
            catch (Exception ex)
            {
                Tools.LogException(ex);
            }
            finally
            {
                // The TelephonyManager wrapper is disposed on every path, including the early
                // return and exceptions.
                if (mTelephonyMgr != null)
                    mTelephonyMgr.Dispose();
            }
        }
        /// <summary>Handles the <see cref="E:ShowAdvertisementTimerEvent" /> event.</summary>
        /// <param name="source">The source of the event.</param>
        /// <param name="e">The <see cref="ElapsedEventArgs"/> instance containing the event data.</param>
        private void ShowAdvertisementTimerEvent(object source, ElapsedEventArgs e)
        {
            try
            {
                // Disabling first makes this a one-shot timer: it fires once after each OnResume
                // enables it. ShowAdvertisement then runs only if the internet is reachable.
                _showAdvertisementTimer.Enabled = false;
                if (Tools.IsInternetAvailable())
                    ShowAdvertisement();
            }
            catch (Exception ex)
            {
                Tools.LogException(ex);
            }
        }
        /// <summary>Handles the <see cref="E:ReSubmitFailedTransactionsTimerEvent" /> event.</summary>
        /// <param name="source">The source of the event.</param>
        /// <param name="e">The <see cref="ElapsedEventArgs"/> instance containing the event data.</param>
        private void ReSubmitFailedTransactionsTimerEvent(object source, ElapsedEventArgs e)
        {
            TelephonyManager mTelephonyMgr = null;
            try
            {
                // Also one-shot: failed LocalDB transactions are resubmitted once for this device,
                // 5000 ms after each resume enables the timer.
                _ReSubmitFailedTransactionsTimer.Enabled = false;
                mTelephonyMgr = (TelephonyManager)GetSystemService(Context.TelephonyService);
                LocalDB.ReSubmitFailedTransactions(mTelephonyMgr.DeviceId.Trim());
            }
            catch (Exception ex)
            {
                Tools.LogException(ex);
            }
            finally
            {
                if (mTelephonyMgr != null)
                    mTelephonyMgr.Dispose();
            }
        }
        /// <summary>Flashes the speed limit while the speed limit is exceeded.</summary>
        /// <param name="source">The source of the event.</param>
        /// <param name="e">The <see cref="ElapsedEventArgs"/> instance containing the event data.</param>
        private void FlashSpeedLimitTimerEvent(object source, ElapsedEventArgs e)
        {
            try
            {
                // Every 800 ms the limit value and label swap between visible and invisible, so a
                // full blink takes 1600 ms. Once paused, the next tick disables the timer instead.
                if (_isResumeCalled)
                {
                    if (_isSpeedLimitHidden)
                    {
                        _isSpeedLimitHidden = false;
                        RunOnUiThread(ShowSpeedLimitValue);
                        RunOnUiThread(ShowSpeedLimitLabel);
                    }
                    else
                    {
                        _isSpeedLimitHidden = true;
                        RunOnUiThread(HideSpeedLimitValue);
                        RunOnUiThread(HideSpeedLimitLabel);
                    }
                }
                else
                    _flashSpeedLimitTimer.Enabled = false;
            }
            catch (Exception ex)
            {
                Tools.LogException(ex);
            }
        }
        #endregion
        #endregion
        #region "Initialization"
        /// <summary>
        /// _locationManager must exist before OnResume requests updates and OnPause removes them.
        /// OnCreate calls this before the first OnResume.
        /// </summary>
        private void _initializeLocationManager()
        {

            _locationManager = (LocationManager)GetSystemService(Context.LocationService);
            Criteria criteriaForLocationService = new Criteria
            {
                Accuracy = Accuracy.Fine
            };
            IList<string> acceptableLocationProviders = _locationManager.GetProviders(criteriaForLocationService, true);

            if (acceptableLocationProviders.Any())
                _locationProvider = acceptableLocationProviders.First();
            else
                _locationProvider = string.Empty;
        }
        #endregion
        #region "Methods"
        #region "Main Functions"
        /// <summary>
        /// Called when [resume].
        /// </summary>
        protected override void OnResume()
        {
            // All steps share one try, so TrackScreen at the end runs only if nothing before it
            // threw.
            try
            {
                base.OnResume();
                _isResumeCalled = true;
                if (txtunit == null)
                {
                    txtunit = FindViewById<TextView>(Resource.Id.txtunit);
                }

                // The unit label and txtLastSelectedUnit are reset from LocalDB on every resume,
                // so a unit saved elsewhere is picked up. Any value other than mph counts as km/h.
                if (LocalDB.GetUnitType() != WsClasses.MphFormat)
                {
                    txtunit.Text = WsClasses.lblkmhunit_text;
                    txtLastSelectedUnit = WsClasses.KmhFormat;
                }
                else
                {
                    txtunit.Text = WsClasses.lblmphunit_text;
                    txtLastSelectedUnit = WsClasses.MphFormat;
                }

                if (CanGetLocation())
                {

                    // Enabling assumes OnResumeFunctions already created the timers, which
                    // OnCreate does under these same checks. GPS updates come at most every 1000
                    // ms and after at least 1 m of movement, delivered to OnLocationChanged.
                    if (ContextCompat.CheckSelfPermission(this, Manifest.Permission.AccessFineLocation) == Android.Content.PM.Permission.Granted && ContextCompat.CheckSelfPermission(this, Manifest.Permission.Internet) == Android.Content.PM.Permission.Granted && ContextCompat.CheckSelfPermission(this, Manifest.Permission.AccessNetworkState) == Android.Content.PM.Permission.Granted && ContextCompat.CheckSelfPermission(this, Manifest.Permission.Flashlight) == Android.Content.PM.Permission.Granted && ContextCompat.CheckSelfPermission(this, Manifest.Permission.ReceiveBootCompleted) == Android.Content.PM.Permission.Granted && ContextCompat.CheckSelfPermission(this, Manifest.Permission.WakeLock) == Android.Content.PM.Permission.Granted && _permissionsGranted)
                    {
                        _storeSpeedTimer.Enabled = true;
                        _showAdvertisementTimer.Enabled = true;
                        _ReSubmitFailedTransactionsTimer.Enabled = true;
                        _locationManager.RequestLocationUpdates(LocationManager.GpsProvider, 1000, 1, this);

                        DisplayMaxSpeeds();
                    }
                    else
                    {
                        // Permissions are requested one per call, with request code 1. Each system
                        // dialog pauses and then resumes this activity, so OnResume runs again and
                        // asks for the next denied one. When none is denied, the final branch also
                        // runs OnResumeFunctions and starts everything the granted path starts.
                        _permissionsGranted = false;
                        if (!_IsClosedByPermissions)
                        {
                            if (ContextCompat.CheckSelfPermission(this, Manifest.Permission.AccessFineLocation) == Android.Content.PM.Permission.Denied)
                            {
                                ActivityCompat.RequestPermissions(this, new String[] { Manifest.Permission.AccessFineLocation }, 1);
                            }
                            else if (ContextCompat.CheckSelfPermission(this, Manifest.Permission.AccessNetworkState) == Android.Content.PM.Permission.Denied)
                            {
                                ActivityCompat.RequestPermissions(this, new String[] { Manifest.Permission.AccessNetworkState }, 1);
                            }
                            else if (ContextCompat.CheckSelfPermission(this, Manifest.Permission.Flashlight) == Android.Content.PM.Permission.Denied)
                            {
                                ActivityCompat.RequestPermissions(this, new String[] { Manifest.Permission.Flashlight }, 1);
                            }
                            else if (ContextCompat.CheckSelfPermission(this, Manifest.Permission.ReceiveBootCompleted) == Android.Content.PM.Permission.Denied)
                            {
                                ActivityCompat.RequestPermissions(this, new String[] { Manifest.Permission.ReceiveBootCompleted }, 1);
                            }
                            else if (ContextCompat.CheckSelfPermission(this, Manifest.Permission.WakeLock) == Android.Content.PM.Permission.Denied)
                            {
                                ActivityCompat.RequestPermissions(this, new String[] { Manifest.Permission.WakeLock }, 1);
                            }
                            else
                            {
                                _permissionsGranted = true;
                                OnResumeFunctions();
                                _storeSpeedTimer.Enabled = true;
                                _ReSubmitFailedTransactionsTimer.Enabled = true;
                                _showAdvertisementTimer.Enabled = true;
                                _locationManager.RequestLocationUpdates(LocationManager.GpsProvider, 1000, 1, this);
                                DisplayMaxSpeeds();
                            }
                        }
                    }
                }
                else
                {
                    // With the GPS provider off, a dialog built with this activity is shown
                    // instead, and no updates or timers start.
                    Android.App.FragmentTransaction transaction = FragmentManager.BeginTransaction();
                    CloseAppDialog dialogFragment = new CloseAppDialog(WsClasses.devicedoesnotsupported_title, WsClasses.devicedoesnotsupported_message, WsClasses.devicedoesnotsupported_buttonok, GravityFlags.Center, this);
                    dialogFragment.Show(transaction, WsClasses.fragment_closeappdialog);
                }
                TrackScreen(WsClasses.google_mainscreen_title);
            }
            catch (Exception ex)
            {
                Tools.LogException(ex);
            }
        }
        /// <summary>
        /// Called when [pause].
        /// </summary>
        protected override void OnPause()
        {
            try
            {
                base.OnPause();
                // Clearing the flag also makes the flash timer turn itself off on its next tick
                // and blocks new advertisements.
                _isResumeCalled = false;
                if (CanGetLocation() && _locationManager != null)
                    _locationManager.RemoveUpdates(this);
                // Only the three work timers are stopped here. The one-second timer keeps running
                // until it stops itself.
                if (_storeSpeedTimer != null)
                    _storeSpeedTimer.Enabled = false;
                if (_ReSubmitFailedTransactionsTimer != null)
                    _ReSubmitFailedTransactionsTimer.Enabled = false;
                if (_showAdvertisementTimer != null)
                    _showAdvertisementTimer.Enabled = false;

                // Persists the in-memory maximum (km/h) and distance (km), so the next
                // DisplayMaxSpeeds reads them back.
                LocalDB.UpdateMaxSpeeds(g_maxspeed, p_distance);
                TrackScreen(WsClasses.google_mainscreen_paused);
            }
            catch (Exception ex)
            {
                Tools.LogException(ex);
            }
        }
        public void TrackScreen(string ScreenName)
        {
            try
            {

                // The tracker is taken from the application object on first use, so the
                // Application must be an AnalyticsApplication. A failed cast is caught and logged.
                if (_app == null)
                {
                    _app = (AnalyticsApplication)this.Application;
                    _tracker = _app.DefaultTracker;
                }
                _tracker.SetScreenName(ScreenName);
                _tracker.Send(new HitBuilders.ScreenViewBuilder().Build());

            }
            catch (Exception ex)
            {
                Tools.LogException(ex);
            }
        }
        

        /// <summary>
        /// Ons the OnResume functions.
        /// </summary>
        protected void OnResumeFunctions()
        {
            // Resetting the moving-fix time gives the one-second timer a full three seconds before
            // it blanks the display.
            _lastMovingFixTime = DateTime.Now;
            // Each timer is created and hooked only while null, so repeated calls never attach a
            // second Elapsed handler. Only the one-second timer starts enabled. The others wait
            // for OnResume, and the flash timer waits for a speed over the limit.
            if (_updateSpeedtimer == null)
            {
                _updateSpeedtimer = new System.Timers.Timer();
                _updateSpeedtimer.Interval = 1000;
                _updateSpeedtimer.Elapsed += OneSecondTimerEvent;
                _updateSpeedtimer.Enabled = true;
            }
            if (_storeSpeedTimer == null)
            {
                _storeSpeedTimer = new System.Timers.Timer();
                _storeSpeedTimer.Interval = WsClasses.StoreSpeedIntervalManual();
                _storeSpeedTimer.Elapsed += StoreSpeedTimerEvent;
            }
            if (_ReSubmitFailedTransactionsTimer == null)
            {
                _ReSubmitFailedTransactionsTimer = new System.Timers.Timer();
                _ReSubmitFailedTransactionsTimer.Interval = 5000;
                _ReSubmitFailedTransactionsTimer.Elapsed += ReSubmitFailedTransactionsTimerEvent;
            }
            if (_flashSpeedLimitTimer == null)
            {
                _flashSpeedLimitTimer = new System.Timers.Timer();
                _flashSpeedLimitTimer.Interval = 800;
                _flashSpeedLimitTimer.Elapsed += FlashSpeedLimitTimerEvent;
            }
            // Starts the first position lookup and, after it, user registration. The call returns
            // at its first await without waiting for either.
            ExecuteLocationLoad();


            // The loader dialog is created here but shown only by AdvertLoadedTransition.
            if (pd_advert == null)
            {
                pd_advert = new Android.App.ProgressDialog(this);
                pd_advert.SetMessage(WsClasses.message_loader_pleasewait);
                pd_advert.SetCanceledOnTouchOutside(false);
            }

            if (_showAdvertisementTimer == null)
            {
                _showAdvertisementTimer = new System.Timers.Timer();
                _showAdvertisementTimer.Interval = WsClasses.ShowAdvertOnLoadDelayMilliseconds(); 
                _showAdvertisementTimer.Elapsed += ShowAdvertisementTimerEvent;
            }
        }
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            try
            {
                // The distance is saved before any menu item is handled, including Home and
                // unmatched items.
                LocalDB.SetMaxSpeeds(p_distance, LocalDB.SpeedMaxType.Distance);
                if(item.ItemId != Android.Resource.Id.Home)
                {
                    // Items are matched by their displayed title text against constants. Home and
                    // any item that matches none go to the base handler.
                    if(item.TitleFormatted.ToString() == WsClasses.hamburger_learnmore)
                    {
                        Intent intent = new Intent(this, typeof(AboutApp));
                        StartActivity(intent);
                        return true;
                    }
                    if(item.TitleFormatted.ToString() == WsClasses.hamburger_mphunit)
                    {
                        // Changing the unit saves it, updates the static choice used by the store
                        // timer, and redraws the stored values in the new unit. The live speed
                        // switches on the next moving fix, because OnLocationChanged reads
                        // txtunit, which DisplayMaxSpeeds rewrites.
                        LocalDB.ChooseUnit(WsClasses.MphFormat);
                        txtLastSelectedUnit = WsClasses.MphFormat;
                        DisplayMaxSpeeds();
                        TrackScreen(WsClasses.google_settings_speedmph);
                        return true;
                    }
                    if (item.TitleFormatted.ToString() == WsClasses.hamburger_kmhunit)
                    {
                        LocalDB.ChooseUnit(WsClasses.KmhFormat);
                        txtLastSelectedUnit = WsClasses.KmhFormat;
                        DisplayMaxSpeeds();
                        TrackScreen(WsClasses.google_settings_speedkmh);
                        return true;
                    }
                    if (item.TitleFormatted.ToString() == WsClasses.hamburger_resetmaxspeed)
                    {
                        TrackScreen(WsClasses.google_settings_resetkmh);
                        Intent intent = new Intent(this, typeof(ResetSpeeds));
                        StartActivity(intent);
                        return true;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Tools.LogException(ex);
            }
            return base.OnOptionsItemSelected(item);
        }
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            this.MenuInflater.Inflate(Resource.Menu.toolbar_hamburger,menu);
            return true;
        }

        /// <summary>
        /// Determines whether this instance [can get location].
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance [can get location]; otherwise, <c>false</c>.
        /// </returns>
        private bool CanGetLocation()
        {
            bool gpsEnabled;
            try
            {
                // True only if the location service is a LocationManager and its GPS provider is
                // enabled. The pattern match yields false for a null service, and any exception
                // also gives false.
                gpsEnabled = Android.App.Application.Context.GetSystemService(Context.LocationService) is LocationManager locationManager && locationManager.IsProviderEnabled(LocationManager.GpsProvider);
            }
            catch (Exception ex)
            {
                Tools.LogException(ex);
                gpsEnabled = false;
            }

            return gpsEnabled;
        }
        /// <summary>
        /// Resets the current speed display.
        /// </summary>
        private void ResetSpeedDisplay()
        {
            // Puts the placeholder back. ll_btnstoredspeed_Click and ExecuteLocationLoad compare
            // against the same value to tell that no speed is shown.
            txtspeed.Text = WsClasses.CurrentSpeedInitial;
        }
        /// <summary>
        /// Shows the speed limit value.
        /// </summary>
        private void ShowSpeedLimitValue()
        {
            // These four helpers are passed as actions to RunOnUiThread by the flash timer,
            // because views may be changed only on the UI thread.
            txtspeedlimit.Visibility = ViewStates.Visible;
        }
        /// <summary>
        /// Shows the speed limit label.
        /// </summary>
        private void ShowSpeedLimitLabel()
        {
            lblspeedlimit.Visibility = ViewStates.Visible;
        }
        /// <summary>
        /// Hides the speed limit value.
        /// </summary>
        private void HideSpeedLimitValue()
        {
            txtspeedlimit.Visibility = ViewStates.Invisible;
        }
        /// <summary>
        /// Hides the speed limit label.
        /// </summary>
        private void HideSpeedLimitLabel()
        {
            lblspeedlimit.Visibility = ViewStates.Invisible;
        }
        /// <summary>
        /// Called when [request permissions result].
        /// </summary>
        /// <param name="requestCode">The request code.</param>
        /// <param name="permissions">The permissions.</param>
        /// <param name="grantResults">The grant results.</param>
        public override async void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            try
            {
                // Only the first result is read, since each request carries one permission. A
                // denial shows the closing dialog once and sets _IsClosedByPermissions. An empty
                // result array throws and is only logged. Granting a checked permission leaves
                // _permissionsGranted false, so the next OnResume checks again and asks for the
                // next one.
                if (grantResults[0] == Android.Content.PM.Permission.Denied)
                {
                    if (FragmentManager.FindFragmentByTag(WsClasses.fragment_closeappdialog) == null)
                    {

                        _IsClosedByPermissions = true;
                        Android.App.FragmentTransaction transaction = FragmentManager.BeginTransaction();
                        CloseAppDialog dialogFragment = new CloseAppDialog(WsClasses.insufficientpermissions_title, WsClasses.insufficientpermissions_title, WsClasses.insufficientpermissions_message, GravityFlags.Left, this);
                        dialogFragment.Show(transaction, WsClasses.fragment_closeappdialog);
                    }
                }
                else if (permissions[0] != Manifest.Permission.AccessFineLocation && permissions[0] != Manifest.Permission.AccessNetworkState && permissions[0] != Manifest.Permission.Flashlight && permissions[0] != Manifest.Permission.ReceiveBootCompleted && permissions[0] != Manifest.Permission.WakeLock)
                {
                    _permissionsGranted = true;
                }
            }
            catch (System.Exception ex)
            {
                Tools.LogException(ex);
            }
        }

        
        #endregion
        #region "GPS Functions"
        /// <summary>
        /// Reads the position when no speed is shown yet and registers the user.
        /// </summary>
        private async void ExecuteLocationLoad()
        {
            // A lookup is attempted only while no speed is shown. A failure is logged, and the
            // coordinates keep their previous values.
            if (txtspeed.Text == WsClasses.CurrentSpeedInitial)
            {
                try
                {
                    var locator = CrossGeolocator.Current;
                    locator.DesiredAccuracy = 50;
                    Position location = await locator.GetPositionAsync(10000);
                    latitude = location.Latitude.ToString();
                    longitude = location.Longitude.ToString();
                }
                catch (Exception ex)
                {
                    Tools.LogException(ex);
                }
            }

            // Registration starts only after the lookup ends, so the account carries fresh
            // coordinates when one was found. It runs on a pool thread because InitializeUser
            // blocks on network calls.
            Task.Factory.StartNew(InitializeUser);
        }
        #endregion
        #region "Advertisement methods"
        /// <summary>
        /// Shows the advertisement based on LocalDB settings
        /// </summary>
        protected void ShowAdvertisement()
        {
            // Called from the advertisement timer's pool thread. It acts only when LocalDB allows
            // an advert, none is already attached and the activity is resumed. The fragment is
            // shown through RunOnUiThread, followed by the loader. pd_advert is passed by
            // reference to the Advertisement fragment.
            if (LocalDB.ShowAdvert() && FragmentManager.FindFragmentByTag(WsClasses.fragment_advert) == null && _isResumeCalled)
            {
                Android.App.FragmentTransaction transaction = FragmentManager.BeginTransaction();
                Advertisement dialogFragment = new Advertisement(ref pd_advert);
                RunOnUiThread(() => dialogFragment.Show(transaction, WsClasses.fragment_advert));
                RunOnUiThread(AdvertLoadedTransition);
            }
        }
        /// <summary>
        /// Shows the loader while the advertisement loads.
        /// </summary>
        private void AdvertLoadedTransition()
        {
            pd_advert.Show();
        }
        #endregion
        #region "Sound & Alarm Methods"
        protected void TriggerPlayAlarm()
        {
            try
            {
                // While one beep plays, further calls do nothing, so a run of fixes over the limit
                // yields one beep at a time.
                if (!_isAlarmPlaying)
                {
                    _isAlarmPlaying = true;

                    // The asset is played once through its file descriptor, offset and length,
                    // with a 500 ms vibration alongside.
                    AssetFileDescriptor descriptor = Assets.OpenFd("warning_beep.mp3");
                    MediaPlayer m_MediaPlayer = new MediaPlayer();
                    m_MediaPlayer.SetDataSource(descriptor.FileDescriptor, descriptor.StartOffset, descriptor.Length);
                    m_MediaPlayer.Looping = false;
                    m_MediaPlayer.Prepare();
                    m_MediaPlayer.Start();

                    var vibrator = (Vibrator)GetSystemService(Context.VibratorService);
                    vibrator.Vibrate(500);
                    // On completion the player, descriptor and vibrator handle are released. The
                    // flag clears so the next fix over the limit can beep again, and the flash
                    // stops with the limit left visible.
                    m_MediaPlayer.Completion += (sender, eventArgs) =>
                        {
                            descriptor.Dispose();
                            m_MediaPlayer.Release();
                            vibrator.Dispose();

                            _isAlarmPlaying = false;
                            _flashSpeedLimitTimer.Enabled = false;
                            txtspeedlimit.Visibility = ViewStates.Visible;
                            lblspeedlimit.Visibility = ViewStates.Visible;

                        };
                }
            }
            catch (Exception ex)
            {
                Tools.LogException(ex);
            }
        }
        #endregion
        #region "Speedometer"
        /// <summary>Displays the max speeds.</summary>
        private void DisplayMaxSpeeds()
        {

            try
            {
                // The numeric fields keep the stored km-based values; only the copy in Maxes is
                // converted for display. Switching units therefore never changes what is saved.
                LocalDB.SpeedMaxes Maxes = LocalDB.GetSpeedMaxes();
                g_maxspeed = Convert.ToInt32(Maxes.max_speed);
                i_speedlimit = Convert.ToInt32(Maxes.speed_limit);
                p_distance = Convert.ToDouble(Maxes.distance, CultureInfo.InvariantCulture);

                if (LocalDB.GetUnitType() == WsClasses.MphFormat)
                {
                    // In mph the speeds are converted and rounded to whole numbers and the
                    // distance to two decimals. In km/h only the distance is reformatted; for
                    // example, 12.3456 becomes 12.35.
                    Maxes.max_speed = Convert.ToInt32(Tools.KilometerToMiles(Maxes.max_speed)).ToString();
                    Maxes.speed_limit = Convert.ToInt32(Tools.KilometerToMiles(Maxes.speed_limit)).ToString();
                    Maxes.distance = Tools.KilometerToMiles(Maxes.distance).ToString("0.00", CultureInfo.InvariantCulture);
                    txtunit.Text = WsClasses.lblmphunit_text;
                    lblmaxspeed.Text = WsClasses.lblmphunit_text;
                    lblspeedlimit.Text = WsClasses.lblmphunit_text;
                    lbldistance.Text = WsClasses.text_mile;
                }
                else
                {
                    Maxes.distance = (Convert.ToDouble(Maxes.distance, CultureInfo.InvariantCulture)).ToString("0.00", CultureInfo.InvariantCulture);
                    txtunit.Text = WsClasses.lblkmhunit_text;
                    lblmaxspeed.Text = WsClasses.lblkmhunit_text;
                    lblspeedlimit.Text = WsClasses.lblkmhunit_text;
                    lbldistance.Text = WsClasses.text_km;
                }

                // The three views are looked up again just before they are written.
                txtmaxspeed = FindViewById<TextView>(Resource.Id.txtmaxspeed);
                txtspeedlimit = FindViewById<TextView>(Resource.Id.txtspeedlimit);
                txtdistance = FindViewById<TextView>(Resource.Id.txtdistance);

                txtmaxspeed.Text = Maxes.max_speed;
                txtspeedlimit.Text = Maxes.speed_limit;
                txtdistance.Text = Maxes.distance;
            }
            catch (Exception ex)
            {
                Tools.LogException(ex);
            }

        }
        #endregion
        #endregion
        #region "Helper methods"

        /// <summary>Estimates distance in km between two points</summary>
        /// <param name="location1">The location1.</param>
        /// <param name="location2">The location2.</param>
        /// <returns></returns>
        public static double CalculateDistance(Location location1, Location location2)
        {
            // Uses the spherical law of cosines on a sphere of 40000 km circumference, so the
            // result is in km. Example: two points on the equator one degree of longitude apart
            // give an angle of π/180 and 40000 / 360, about 111.1 km.
            double circumference = 40000; //avg earth circumference
            double deg2rad(double deg) => deg * Math.PI / 180;

            double lat1 = deg2rad(location1.Latitude);
            double lon1 = deg2rad(location1.Longitude);
            double lat2 = deg2rad(location2.Latitude);
            double lon2 = deg2rad(location2.Longitude);
            // The longitude gap is folded to at most π: 179° and -179° give 358°, which folds to
            // 2°.
            double dLon = Math.Abs(lon1 - lon2);
            if (dLon > Math.PI)
                dLon = 2 * Math.PI - dLon;

            double angle = Math.Acos(Math.Sin(lat2) * Math.Sin(lat1) + Math.Cos(lat2) * Math.Cos(lat1) * Math.Cos(dLon));
            return circumference * angle / (2 * Math.PI);
        }

        /// <summary>Estimates distance in km between points</summary>
        /// <param name="locations">The locations.</param>
        /// <returns></returns>
        public static double CalculateDistance(params Location[] locations)
        {
            // Sums the legs between consecutive points. Fewer than two points give 0.
            double distance = 0;
            for (int i = 0; i < locations.Length - 1; i++)
            {
                Location location1 = locations[i];
                Location location2 = locations[i + 1];
                distance += CalculateDistance(location1, location2);
            }
            return distance;
        }
        #endregion
        #region "Location Manager Methods"
        /// <summary>
        /// Called when [location changed].
        /// </summary>
        /// <param name="location">The location.</param>
        public void OnLocationChanged(Location location)
        {
            try
            {
                // Every fix updates the coordinates. Speed, distance, maximum and alarm are
                // handled only for fixes whose reported speed is nonzero.
                _currentLocation = location;


                if (_currentLocation != null)
                {
                    latitude = _currentLocation.Latitude.ToString();
                    longitude = _currentLocation.Longitude.ToString();

                    if (_currentLocation.Speed != 0)
                    {
                        // No more legs are added once the distance is above 100000. The first
                        // moving fix only sets _lastlocation.
                        if (_lastlocation != null && p_distance <= 100000)
                        {
                            p_distance += MainActivity.CalculateDistance(_lastlocation, _currentLocation);
                        }
                        _lastlocation = _currentLocation;
                        _lastMovingFixTime = DateTime.Now;
                        if (_updateSpeedtimer != null && !_updateSpeedtimer.Enabled)
                        {
                            _updateSpeedtimer.Enabled = true;
                            _updateSpeedtimer.Start();
                        }

                        // Speed arrives in m/s and is multiplied by 3.6 and truncated to km/h. It
                        // is then raised by 8 above 120, by 7 above 50, and by 4 from 10 to 50;
                        // under 10 it is unchanged. Example: 20 m/s is 72 km/h, shown as 79; 2 m/s
                        // is 7, shown as 7.
                        CurrentKmh = (int)(_currentLocation.Speed * 3600f / 1000f); //KM/H calculation
                        if (CurrentKmh > 120) CurrentKmh += 8;
                        else if (CurrentKmh > 50) CurrentKmh += 7;
                        else if (CurrentKmh >= 10 && CurrentKmh <= 50) CurrentKmh += 4;

                        CurrentMph = Convert.ToInt32(Tools.KilometerToMiles(CurrentKmh));

                        // The shown unit is decided from the text in txtunit, not from LocalDB.
                        // Distance is shown in km, or converted to miles, with two decimals.
                        if (txtunit.Text.ToLower().Contains(WsClasses.lblkmhspeed_text))
                        {
                            txtspeed.Text = CurrentKmh.ToString();
                            txtdistance.Text = p_distance.ToString("0.00", CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            txtspeed.Text = CurrentMph.ToString();
                            txtdistance.Text = Tools.KilometerToMiles(p_distance).ToString("0.00", CultureInfo.InvariantCulture);
                        }

                        // The maximum is compared and saved to LocalDB in km/h, but the maximum
                        // view gets the text just shown, so it appears in the displayed unit.
                        if (CurrentKmh > g_maxspeed)
                        {
                            g_maxspeed = CurrentKmh;
                            txtmaxspeed.Text = txtspeed.Text;
                            LocalDB.SetMaxSpeeds(CurrentKmh, LocalDB.SpeedMaxType.MaxSpeed);
                        }
                        // A limit of 0 disables the check. Above the limit, the flash timer is
                        // started if idle and the alarm is triggered on every such fix;
                        // TriggerPlayAlarm ignores calls while a beep is still playing.
                        if (CurrentKmh > i_speedlimit && i_speedlimit != 0)
                        {
                            if (!_flashSpeedLimitTimer.Enabled)
                                _flashSpeedLimitTimer.Enabled = true;
                            TriggerPlayAlarm();
                        }


                    }
                }
            }
            catch (Exception ex)
            {
                Tools.LogException(ex);
            }

        }
        /// <summary>
        /// Called when [provider disabled].
        /// </summary>
        /// <param name="provider">The provider.</param>
        public void OnProviderDisabled(string provider)
        {
        }
        /// <summary>
        /// Called when [provider enabled].
        /// </summary>
        /// <param name="provider">The provider.</param>
        public void OnProviderEnabled(string provider)
        {

        }
        /// <summary>
        /// Called when [status changed].
        /// </summary>
        /// <param name="provider">The provider.</param>
        /// <param name="status">The status.</param>
        /// <param name="extras">The extras.</param>
        public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras)
        {

        }
        #endregion
    }
}
