/*
 * Application subclass that holds a single Google Analytics tracker for the app. The tracker is
 * created on the first read of DefaultTracker and reused by the screens that cast the application
 * to this type.
 */
using Android.App;
using Android.Gms.Analytics;

namespace SpeedKop
{
    [Application (Theme = "@style/Theme.DesignDemo", Label="Speed Cop")]
    public class AnalyticsApplication : Application
    {
        Tracker _tracker;

        public AnalyticsApplication(System.IntPtr handle, Android.Runtime.JniHandleOwnership ownerShip)
            : base(handle, ownerShip)
        {
        }

        public Tracker DefaultTracker
        {
            get
            {
                if (_tracker == null)
                {
                    GoogleAnalytics analytics = GoogleAnalytics.GetInstance(this);
					_tracker = analytics.NewTracker ("UA-XXXXXXXX-X");
                }

                return _tracker;
            }
        }
    }
}
