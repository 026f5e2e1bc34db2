/*
 * Shows the stored maximum speed, distance travelled and speed limit, and lets the user zero each
 * of them or type a new limit. LoadReset reads LocalDB.GetSpeedMaxes and, when the chosen unit is
 * miles, converts all three for display. It runs on create and again after each unit change from
 * the options menu. Changes go back through LocalDB.SetMaxSpeeds, and a typed limit is converted
 * from miles to km first. Each resume sends a screen view through the application's analytics
 * tracker.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Analytics;
using static Android.Gms.Analytics.HitBuilders;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using System.Globalization;

namespace SpeedKop
{
    /// <summary>
    /// Portrait-only activity that ReportIncident starts from its options menu.
    /// </summary>
    [Activity(Label = "Reset Speeds",
         MainLauncher = false,
         ScreenOrientation = ScreenOrientation.Portrait,
         Theme = "@style/Theme.DesignDemo")]
    public class ResetSpeeds : AppCompatActivity
    {
        /// <summary>
        /// Each button is wired in OnCreate to the handler with the matching name.
        /// </summary>
        private Button btn_ResetMax = null, btn_SaveLimit = null,btn_ResetDistance = null, btn_ResetLimit = null;
        private TextView tv_MaxSpeedUnit = null, tv_DistanceUnit = null,tv_SpeedLimitUnit = null;
        private TextView tv_max_speed = null, tv_distance = null ;
        private EditText et_speed_limit = null;

        private AnalyticsApplication application;
        private Tracker tracker;

        /// <summary>
        /// Views are looked up and handlers wired before LoadReset fills the values. A failure at
        /// any step is logged and leaves later fields unset.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);
                this.SetContentView(Resource.Layout.activity_reset_speeds);

                Android.Support.V7.Widget.Toolbar toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
                SetSupportActionBar(toolbar);


                SupportActionBar.SetDisplayHomeAsUpEnabled(true);


                tv_max_speed = FindViewById<TextView>(Resource.Id.tv_maximum_speed_details);
                tv_distance = FindViewById<TextView>(Resource.Id.tv_distance_travelled_details);
                et_speed_limit = FindViewById<EditText>(Resource.Id.et_speed_limit);
                tv_MaxSpeedUnit = FindViewById<TextView>(Resource.Id.tv_settings_speed_unit);
                tv_DistanceUnit = FindViewById<TextView>(Resource.Id.tv_settings_distance_unit);
                tv_SpeedLimitUnit = FindViewById<TextView>(Resource.Id.tv_speedlimit_label);


                btn_ResetMax = FindViewById<Button>(Resource.Id.btn_reset_max);

                btn_SaveLimit = FindViewById<Button>(Resource.Id.btn_save_speed_limit);
                btn_ResetDistance = FindViewById<Button>(Resource.Id.btn_save_speed);

                btn_ResetLimit = FindViewById<Button>(Resource.Id.btn_reset_limit);



                btn_ResetMax.Click += Btn_ResetMax_Click;
                btn_SaveLimit.Click += Btn_SaveLimit_Click;
                btn_ResetDistance.Click += Btn_ResetDistance_Click;
                btn_ResetLimit.Click += Btn_ResetLimit_Click;



                LoadReset();


            }
            catch (Exception ex)
            {
                Tools.LogException(ex);
            }

        }

        protected override void OnResume()
        {
            try
            {
                base.OnResume();

                // Sends the screen view on every resume, not only on create.
                GAScreenTracking(Constant.c_ResetSpeedGA);
            }
            catch (Exception ex)
            {
                Tools.LogException(ex);
            }
        }

        /// <summary>
        /// A unit change is stored and then redisplayed through LoadReset. The reset-speeds item
        /// has no branch here, so like any unmatched title it reaches the base handler. Exceptions
        /// are logged and also fall through to the base handler.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            try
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

                    LoadReset();

                    return true;
                }

                // change speed unit to mph
                if (item.TitleFormatted.ToString() == Constant.c_MilesPerHour)
                {
                    LocalDB.ChooseUnit(Constant.c_MiUnit);
                    LoadReset();

                    return true;
                }
            }
            catch (Exception ex)
            {
                Tools.LogException(ex);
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

        /// <summary>
        /// Stored values are km. The miles branch converts all three and rounds max speed and limit
        /// with Convert.ToInt32, which rounds to the nearest whole number with ties to even, so a
        /// converted 52.5 shows as 52. Distance is formatted with c_decimalStringFormat in
        /// invariant culture. An error is logged, and any label not yet set keeps its earlier text.
        /// </summary>
        private void LoadReset()
        {
            try
            {
                LocalDB.SpeedMaxes SpeedMaxes = LocalDB.GetSpeedMaxes();


                if (LocalDB.GetUnitType() == Constant.c_MiUnit)
                {
                    SpeedMaxes.max_speed = Convert.ToInt32(Tools.KilometerToMiles(SpeedMaxes.max_speed)).ToString();
                    SpeedMaxes.speed_limit = Convert.ToInt32(Tools.KilometerToMiles(SpeedMaxes.speed_limit)).ToString();
                    SpeedMaxes.distance = Tools.KilometerToMiles(SpeedMaxes.distance).ToString(Constant.c_decimalStringFormat, CultureInfo.InvariantCulture);


                    tv_MaxSpeedUnit.Text = Constant.c_resetMiles;
                    tv_SpeedLimitUnit.Text = Constant.c_resetSpeedLimitMiles;
                    tv_DistanceUnit.Text = Constant.c_resetDistanceMiles;


                    tv_distance.Text = SpeedMaxes.distance.Trim();
                    tv_max_speed.Text = SpeedMaxes.max_speed.Trim();
                    et_speed_limit.Text = SpeedMaxes.speed_limit.Trim();
                }
                else
                {
                    // The km branch shows max speed and limit as stored and only reformats
                    // distance. Parsing with invariant culture means the stored distance must use
                    // a dot as its decimal separator.
                    SpeedMaxes.distance = Convert.ToDouble(SpeedMaxes.distance, CultureInfo.InvariantCulture).ToString(Constant.c_decimalStringFormat, CultureInfo.InvariantCulture);

                    tv_MaxSpeedUnit.Text = Constant.c_resetKmh;
                    tv_SpeedLimitUnit.Text = Constant.c_resetSpeedLimitKm;
                    tv_DistanceUnit.Text = Constant.c_resetDistanceKm;

                    tv_distance.Text = SpeedMaxes.distance.Trim();
                    tv_max_speed.Text = SpeedMaxes.max_speed.Trim();
                    et_speed_limit.Text = SpeedMaxes.speed_limit.Trim();
                }

            }
            catch (Exception ex)
            {
                Tools.LogException(ex);
            }
        }

        /// <summary>
        /// Same lazy tracker lookup as on the report form. A failed cast or a null tracker is
        /// logged and the hit is dropped.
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

        #region "Events"

        private void Btn_ResetMax_Click(object sender, EventArgs e)
        {
            // The label is set directly rather than reloaded, then 0 is stored.
            tv_max_speed.Text = Constant.c_default_zero;
            LocalDB.SetMaxSpeeds(0, LocalDB.SpeedMaxType.MaxSpeed);
            Toast.MakeText(this, Constant.c_ResetMaximumSpeedsToast, ToastLength.Short).Show();
        }

        /// <summary>
        /// Saves the typed limit. An mph value is converted to km before storing, so the store
        /// always holds km. An empty or non-numeric field shows a notice instead.
        /// </summary>
        private void Btn_SaveLimit_Click(object sender, EventArgs e)
        {
            // int.TryParse takes whole numbers only, so "80" passes and "80.5" shows the notice. A
            // leading sign such as "-5" also parses.
            if (int.TryParse(et_speed_limit.Text.Trim(), out int v_speedLimit))
            {

                if (LocalDB.GetUnitType() == Constant.c_MiUnit)
                {
                    // Convert.ToInt32 rounds the converted value, so a conversion result of 96.56
                    // is stored as 97.
                    v_speedLimit = Convert.ToInt32(Tools.MilesToKilometer(v_speedLimit));
                }

                LocalDB.SetMaxSpeeds(v_speedLimit, LocalDB.SpeedMaxType.SpeedLimit);
                Toast.MakeText(this, Constant.c_ResetLimitToast, ToastLength.Short).Show();
            }
            else
            {
                // Shown only if no notice with this tag is already on screen.
                if (FragmentManager.FindFragmentByTag(Constant.c_ResetSpeedNoticeFragment) == null)
                {
                    Android.App.FragmentTransaction transaction = FragmentManager.BeginTransaction();
                    Notifications dialog = new Notifications(Constant.c_ResetSpeedAlertTitle, Constant.c_ResetSpeedAlertTitle, Constant.c_ResetSpeedAlertMessage);
                    dialog.Show(transaction, Constant.c_ResetSpeedNoticeFragment);
                }
            }
        }

        /// <summary>
        /// Zeroes the speed limit both in the field and in storage.
        /// </summary>
        private void Btn_ResetLimit_Click(object sender, EventArgs e)
        {
            et_speed_limit.Text = Constant.c_default_zero;
            // Stores 0 as the limit, in km like every other stored limit.
            LocalDB.SetMaxSpeeds(0, LocalDB.SpeedMaxType.SpeedLimit);
            Toast.MakeText(this, Constant.c_SpeedPositionResetMessageToast, ToastLength.Short).Show();
        }


        private void Btn_ResetDistance_Click(object sender, EventArgs e)
        {
            // Shows c_default_zero directly instead of the c_decimalStringFormat text that
            // LoadReset would produce for a zero distance.
            tv_distance.Text = Constant.c_default_zero;
            LocalDB.SetMaxSpeeds(0, LocalDB.SpeedMaxType.Distance);
            Toast.MakeText(this, Constant.c_ResetDistanceToast, ToastLength.Short).Show();
        }

        #endregion 
    }
}
