// Stand-in for Google Play services: availability, analytics hits (recorded on the device), adverts (a blank
// advert that loads a moment later), GCM tokens and the listener services the device calls.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Host;
using Android.OS;
using Android.Views;

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();
        /// <summary>
        /// Always Success in this stub, whatever the device, so the paths for missing Play services
        /// never run.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;
        public bool IsUserResolvableError(int errorCode) => true;
    }
}

namespace Android.Gms.Analytics
{
    public class GoogleAnalytics : Java.Lang.Object
    {
        public static GoogleAnalytics GetInstance(Context context) => new GoogleAnalytics();
        public Tracker NewTracker(string trackingId) => new Tracker();
    }

    public class Tracker : Java.Lang.Object
    {
        string screenName;
        public void SetScreenName(string screenName) => this.screenName = screenName;
        public void Send(IDictionary<string, string> hit) => Device.Log("analytics: " + hit["&t"] + " " + screenName);
    }

    public static class HitBuilders
    {
        public class ScreenViewBuilder
        {
            public IDictionary<string, string> Build() => new Dictionary<string, string> { ["&t"] = "screenview" };
        }
    }
}

namespace Android.Gms.Ads
{
    public class AdRequest : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    public class AdListener : Java.Lang.Object
    {
        public virtual void OnAdLoaded() { }
        public virtual void OnAdClosed() { }
    }

    public class AdView : ViewGroup
    {
        bool loaded;
        public AdListener AdListener { get; set; }

        /// <summary>The blank advert arrives a second later, as a network load would.</summary>
        public void LoadAd(AdRequest request)
        {
            Looper.MainLooper.Post(() =>
            {
                loaded = true;
                Device.Log("advert loaded");
                AdListener?.OnAdLoaded();
            }, 1000);
        }

        internal override string Describe() => loaded ? "(blank advert)" : "(loading)";
    }

    public class InterstitialAd : Java.Lang.Object { }
}

namespace Android.Gms.Gcm
{
    public static class GoogleCloudMessaging
    {
        public const string InstanceIdScope = "GCM";
    }

    public class GcmListenerService : Android.App.Service
    {
        public virtual void OnMessageReceived(string from, Bundle data) { }
    }
}

namespace Android.Gms.Gcm.Iid
{
    public class InstanceID : Java.Lang.Object
    {
        static readonly InstanceID instance = new InstanceID();
        string token;

        public static InstanceID GetInstance(Context context) => instance;

        public void DeleteInstanceID() { lock (this) token = null; }

        public string GetToken(string authorizedEntity, string scope, Bundle extras)
        {
            lock (this) return token ??= "gcm-" + Guid.NewGuid().ToString("N");
        }
    }

    public class InstanceIDListenerService : Android.App.Service
    {
        public virtual void OnTokenRefresh() { }
    }
}
