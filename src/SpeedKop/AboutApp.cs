using System;
using System.Linq;
using System.Timers;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Android.Gms.Analytics;
using Android.Gms.Ads;
using Android.Support.V7.App;

namespace SpeedKop
{
    [Activity (ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Label = "About App", MainLauncher = false, Theme = "@style/Theme.DesignDemo")]			
    public class AboutApp : AppCompatActivity
    {
        #region Variable Declarations ...

        TextView txtCopyright;
        TextView txtVersion;
        /// <summary>
        /// One-shot delay before the advert. It is started in OnResume and stopped by its own
        /// Elapsed handler, so it fires once per resume.
        /// </summary>
        Timer tAdvertisement;

        AnalyticsApplication app;
        Tracker _Tracker;

        protected ProgressDialog pd;
        /// <summary>
        /// Set in OnResume and cleared in OnPause. ShowAdvertisement checks it, so a timer that
        /// elapses after the screen has left the foreground shows nothing.
        /// </summary>
        protected bool IsActive = false;

        #endregion

        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);

                // Set our view from the layout resource
                SetContentView (Resource.Layout.AboutApp);

                var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar> (Resource.Id.toolbar);
                SetSupportActionBar (toolbar);
                // Shows the up arrow. Pressing it reaches OnOptionsItemSelected as
                // Android.Resource.Id.Home, which finishes the activity.
                SupportActionBar.SetDisplayHomeAsUpEnabled (true);

                txtCopyright = FindViewById<TextView>(Resource.Id.textViewAboutAppCopyright);
                txtCopyright.Text = DateTime.Now.Year + @" Speed Cop";

                txtVersion = FindViewById<TextView>(Resource.Id.textViewAboutAppVersion);
                // Reads versionName from the installed package's info, so the text follows the
                // build without a code change.
                txtVersion.Text = "Version " + Android.App.Application.Context.ApplicationContext.PackageManager.GetPackageInfo(Android.App.Application.Context.ApplicationContext.PackageName, 0).VersionName;

                tAdvertisement = new System.Timers.Timer();
                // The timer is only configured here; it is not enabled until OnResume.
                tAdvertisement.Interval = WsClasses.ShowAdvertOnLoadDelayMilliseconds();
                tAdvertisement.Elapsed += OnTAdvertisementEvent;

                //Progress Dialog ...
                pd = new ProgressDialog (this);
                pd.SetMessage ("Loading ...");
                // The loader is created once per activity and only shown later from
                // ShowAdvertisement. A tap outside it does not close it.
                pd.SetCanceledOnTouchOutside (false);
            }
                catch (Exception ex) {Tools.LogException (ex);}
        }

        #region Private Event Handlers ...

		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			if (item.ItemId == Android.Resource.Id.Home) 
			{
				this.Finish ();
				return true;
			}

			// The remaining items are matched by their displayed title text, so these strings must
			// equal the menu titles exactly, case included.
			if (item.TitleFormatted.ToString () == "kilometres") 
			{
				LocalDB.ChooseUnit (WsClasses.KmhFormat);
				return true;
			} 
			else if (item.TitleFormatted.ToString () == "miles") 
			{
				LocalDB.ChooseUnit (WsClasses.MphFormat);
				return true;
			} 
			else if (item.TitleFormatted.ToString () == "reset contact details...") 
			{
				// This branch does not return true itself; after starting ResetSpeeds it returns
				// whatever the base handler gives.
				Intent intentResetSpeeds = new Intent(this, typeof(ResetSpeeds));
				StartActivity(intentResetSpeeds); 
			}

			return base.OnOptionsItemSelected (item);
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			this.MenuInflater.Inflate(Resource.Menu.actions_menu, menu);
			return true;
		}

        #endregion

        #region Private Methods ...

        /// <summary>
        /// Measures the time a user stays on the page
        /// </summary>
        /// <param name="ScreenName"></param>
        private void MeasureUsage(string ScreenName)
        {
            try
            {
                // The application object and its tracker are fetched on the first call and reused
                // on later calls.
                if (app == null)
                {
                    app = (AnalyticsApplication)Application;
                    _Tracker = app.DefaultTracker;                    
                }

                _Tracker.SetScreenName(ScreenName);
                _Tracker.Send(new HitBuilders.ScreenViewBuilder().Build());
            }
                catch (Exception ex) {Tools.LogException (ex);}
        }

        /// <summary>
        /// Called when the play has been closed and another window opens.
        /// </summary>
        protected override void OnPause()
        {
            try
            {
                base.OnPause();

                IsActive = false;

                MeasureUsage("About App - Closed");
            }
                catch (Exception ex) {Tools.LogException (ex);}
        }

        private void OnTAdvertisementEvent(object source, ElapsedEventArgs e)
        {
            try
            {
                // Disabled first so the handler acts once. Elapsed is raised on a thread-pool
                // thread, not the UI thread.
                tAdvertisement.Enabled = false;

                if (Tools.IsInternetAvailable ())
                {
                    ShowAdvertisement ();
                }
            }
                catch (Exception ex) {Tools.LogException (ex);}
        }

        /// <summary>
        /// Called when the page is opened.
        /// </summary>
        protected override void OnResume()
        {
            try
            {
                base.OnResume();

                IsActive = true;
                tAdvertisement.Enabled = true;

                MeasureUsage("About App - Opened");
            }
                catch (Exception ex) {Tools.LogException (ex);}
        }

        protected void ShowAdvertisement()
        {
            // An advert is shown only when LocalDB.ShowAdvert() returns true, no fragment tagged
            // Advertisement is already attached, and the screen is still active.
            if (LocalDB.ShowAdvert () && this.FragmentManager.FindFragmentByTag("Advertisement") == null && IsActive == true)
            {
                Android.App.FragmentTransaction ft = this.FragmentManager.BeginTransaction();
                var alert = new Advertisement (ref pd);
                // Both calls are posted to the UI thread because this runs from the timer's pool
                // thread. The dialog show is queued before the loader show.
                RunOnUiThread(() => alert.Show(ft, "Advertisement"));

                RunOnUiThread(() => DisplayProgressDialog ());
            }
        }

        /// <summary>
        /// Show the Progress Dialog
        /// </summary>
        private void DisplayProgressDialog()
        {
            pd.Show ();
        }

        private class AboutAdListener : AdListener
        {
            ProgressDialog _pd;

            // Constructor  
            public AboutAdListener(ref ProgressDialog pd)
            {
                _pd = pd;
            }

            public override void OnAdLoaded()
            {
                base.OnAdLoaded();

                if (_pd != null)
                {
                    _pd.Dismiss ();
                }
            }

            public override void OnAdClosed()
            {                
                if (_pd != null)
                {
                    _pd.Dismiss ();
                }
            } 
        }

        #endregion
    }
}
