/*
 * Displays a dialog that loads a Google Mobile Ads banner into its layout. It closes when the
 * close text is tapped or after a one-minute timeout. A ProgressDialog passed in by the opening
 * screen is dismissed by AdvertAdListener when the ad loads or closes, or by the timeout. The
 * listener stops the timer only when a loader was passed. Opening the dialog sends a screen-view
 * hit through the application's shared tracker.
 */
using System;

using Android.App;
using Android.Content;
using Android.Gms.Ads;
using Android.Gms.Analytics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.IO;
using System.Timers;

namespace SpeedKop
{
    public class Advertisement : DialogFragment
    {
        #region Variable Declaration...

        private TextView txtClose;
        protected AdView mAdView;
        protected InterstitialAd mInterstitialAd;

        AnalyticsApplication app;
        Tracker _Tracker;

        /// <summary>
        /// Loader owned by the opening screen. It is null when the parameterless constructor was
        /// used, and then nothing here dismisses it.
        /// </summary>
        private ProgressDialog progress;
        Timer closeTimer;

        #endregion

        /// <summary>
        /// ref passes the caller's variable, but only its current object is stored. Reassigning the
        /// caller's variable later does not change this field.
        /// </summary>
        public Advertisement(ref ProgressDialog pd)
        {
            progress = pd;
        }

        // Used by the framework when it re-creates the dialog; it then has no loader to dismiss.
        public Advertisement()
        {
        }

        /// <summary>
        /// Load all controls immediately after the design elements.
        /// </summary>
        /// <param name="inflater"></param>
        /// <param name="container"></param>
        /// <param name="savedInstanceState"></param>
        /// <returns></returns>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            View view = inflater.Inflate(Resource.Layout.Advertisement, container, false);

            try
            {
                // The title bar is removed before the dialog's window receives content, which is
                // when requestFeature has to be called.
                Dialog.Window.RequestFeature(Android.Views.WindowFeatures.NoTitle);

                txtClose = view.FindViewById<TextView>(Resource.Id.textViewAdClose);
                txtClose.Click += delegate
                    {
                        Dismiss ();
                    };

                MeasureUsage ("Interstitial Advertisement - Opened");

                //Advertising AdMob ...
                mAdView = view.FindViewById<AdView>(Resource.Id.ad_view);                
                var adRequestBuilder = new AdRequest.Builder();                
                mAdView.LoadAd(adRequestBuilder.Build());

                #region Timer ...

                // Prevents a second timer from being created if the view is built again for the
                // same instance.
                if (closeTimer == null)
                {
                    closeTimer = new Timer();
                    // 60000 ms is one minute, after which OnTimerTimeOut closes the loader and
                    // this dialog.
                    closeTimer.Interval = 60000;    //1 Minute ...
                    closeTimer.Elapsed += OnTimerTimeOut;
                    closeTimer.Enabled = true;   //Starting the timer here.
                }
                #endregion

                // The listener receives the timer so a load or a close can cancel the one-minute
                // timeout.
                mAdView.AdListener = new AdvertAdListener (ref progress, ref closeTimer);
            }

                catch (Exception ex) {Tools.LogException (ex);}

            return view;
        }

        #region Private Supplementary Methods ...

        /// <summary>
        /// Measures the time a user stays on the page
        /// </summary>
        /// <param name="ScreenName"></param>
        private void MeasureUsage(string ScreenName)
        {
            try
            {
                if (app == null)
                {
                    // Casts the application context to the app's Application subclass to reach its
                    // shared tracker.
                    app = (AnalyticsApplication)Android.App.Application.Context;
                    _Tracker = app.DefaultTracker;
                }

                _Tracker.SetScreenName (ScreenName);
                _Tracker.Send (new HitBuilders.ScreenViewBuilder ().Build ());
            }
                catch (Exception ex) {Tools.LogException (ex);}
        }

        private void OnTimerTimeOut(object source, ElapsedEventArgs e)
        {
            try
            {
                // Stopped first so the timeout acts only once; this handler runs on a thread-pool
                // thread.
                closeTimer.Enabled = false;

                if (progress != null)
                {
                    progress.Dismiss ();
                }

                this.Dismiss ();
            }
                catch (Exception ex) {Tools.LogException (ex);}
        }

        private class AdvertAdListener : AdListener
        {
            ProgressDialog _pd;
            Timer closeTimer;

            // Constructor  
            public AdvertAdListener(ref ProgressDialog pd, ref Timer timer)
            {
                _pd = pd;
                closeTimer = timer;
            }

            public override void OnAdLoaded()
            {
                base.OnAdLoaded();

                if (_pd != null)
                {
                    _pd.Dismiss ();
                    // The timer is stopped only when a loader was passed in. With none, the
                    // one-minute timeout still closes the dialog.
                    closeTimer.Enabled = false;
                }
            }

            public override void OnAdClosed()
            {                
                if (_pd != null)
                {
                    _pd.Dismiss ();
                    closeTimer.Enabled = false;
                }
            }
        }
        #endregion
    }
}
