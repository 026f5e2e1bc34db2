/*
 * Asks the user to rate the app and records the answer in LocalDB. Yes saves true, closes the
 * dialog, sends an analytics screen-view and opens the app's store page through an ACTION_VIEW
 * intent. No saves false, closes the dialog and sends a different screen-view. Both handlers are
 * wired in OnCreateView.
 */
using System;

using Android.Content;
using Android.Net;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Android.App;
using Android.Gms.Analytics;

namespace SpeedKop
{    
    public class RateUs : DialogFragment
    {
        #region Variable Declarations...

        Button btnYes, btnNo;
        AnalyticsApplication app;
        Tracker _Tracker;

        #endregion

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            View view = inflater.Inflate(Resource.Layout.RateUs, container, false);

            try
            {
                Dialog.Window.RequestFeature(Android.Views.WindowFeatures.NoTitle);                                

                btnYes = view.FindViewById<Button>(Resource.Id.btnRateUsYes);
                btnYes.Click += BtnYes_Click;

                btnNo = view.FindViewById<Button>(Resource.Id.btnRateUsNo);
                btnNo.Click += BtnNo_Click;
            }
                catch (Exception ex) {Tools.LogException (ex);}

            return view;
        }

        #region Private Methods ...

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
                    // Reached only from the button handlers, so the tracker is first fetched when
                    // the user answers.
                    app = (AnalyticsApplication)Android.App.Application.Context;
                    _Tracker = app.DefaultTracker;
                }

                _Tracker.SetScreenName (ScreenName);
                _Tracker.Send (new HitBuilders.ScreenViewBuilder ().Build ());
            }
                catch (Exception ex) {Tools.LogException (ex);}
        }

        private void BtnYes_Click(object sender, EventArgs e)
        {
            // The answer is stored before the dialog closes and before the store page is opened.
            LocalDB.RatedApp (true);

            this.Dismiss ();

            MeasureUsage ("Rate Us - User OKAY");

            // ACTION_VIEW hands the store address to whichever installed app handles it.
            Android.Net.Uri uri = Android.Net.Uri.Parse ("https://play.google.com/store/apps/details?id=YOUR_APP_PACKAGE_ID");
            Intent storeIntent = new Intent (Intent.ActionView, uri);
            StartActivity (storeIntent);
        }

        private void BtnNo_Click(object sender, EventArgs e)
        {
            LocalDB.RatedApp (false);

            this.Dismiss ();

            MeasureUsage ("Rate Us - User No");
        }

        #endregion
    }
}
