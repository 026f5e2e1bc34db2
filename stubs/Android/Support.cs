// Stand-in for the support libraries (Android.Support.V4/V7) and Plugin.Geolocator.
using System;

using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Host;
using Android.Views;

namespace Android.Support.V4.App
{
    public static class ActivityCompat
    {
        public interface IOnRequestPermissionsResultCallback
        {
            void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults);
        }

        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) =>
            Device.RequestPermissions(activity, permissions, requestCode);
    }

    public static class NotificationCompat { }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        /// <summary>
        /// The context argument is ignored here; the support library checks the permission against
        /// that context.
        /// </summary>
        public static Permission CheckSelfPermission(Context context, string permission) => Device.CheckPermission(permission);
    }
}

namespace Android.Support.V7.App
{
    public class ActionBar : Java.Lang.Object
    {
        /// <summary>
        /// Does nothing here; on Android this shows the action bar's up arrow.
        /// </summary>
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) { }
    }

    public class AppCompatActivity : Activity
    {
        public ActionBar SupportActionBar { get; private set; }
        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar) => SupportActionBar = new ActionBar();
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : ViewGroup
    {
        public void SetNavigationIcon(int resId) { }
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static Abstractions.IGeolocator Current { get; } = new Geolocator();

        /// <summary>The device's current fix, waited for up to the timeout.</summary>
        sealed class Geolocator : Abstractions.IGeolocator
        {
            /// <summary>
            /// Stored but never read when a fix is taken here; the plugin uses it for the accuracy
            /// it asks for.
            /// </summary>
            public double DesiredAccuracy { get; set; }

            public async Task<Abstractions.Position> GetPositionAsync(int timeoutMilliseconds)
            {
                int install = Device.Installs;
                for (var clock = System.Diagnostics.Stopwatch.StartNew(); ; await Task.Delay(100).ConfigureAwait(false))
                {
                    if (install != Device.Installs) throw new OperationCanceledException("the app was reinstalled");
                    if (Device.GpsOn && Device.LastFix is { } fix)
                        return new Abstractions.Position { Latitude = fix.Latitude, Longitude = fix.Longitude };
                    if (clock.ElapsedMilliseconds > timeoutMilliseconds) throw new TimeoutException("no position");
                }
            }
        }
    }
}

namespace Plugin.Geolocator.Abstractions
{
    public interface IGeolocator
    {
        double DesiredAccuracy { get; set; }
        Task<Position> GetPositionAsync(int timeoutMilliseconds);
    }

    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
