// Stand-in for the device services the app asks for: location, connectivity, telephony, media, and the
// namespaces the app imports without using (one type each).
using System;
using System.Collections.Generic;
using System.IO;
using Android.Host;
using Android.OS;

namespace Android.Locations
{
    public interface ILocationListener
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, Availability status, Bundle extras);
    }

    public enum Availability { OutOfService = 0, TemporarilyUnavailable = 1, Available = 2 }

    public enum Accuracy { Fine = 1 }

    public class Criteria : Java.Lang.Object
    {
        public Accuracy Accuracy { get; set; }
    }

    public class Location : Java.Lang.Object
    {
        public Location(string provider) { }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        /// <summary>Metres per second.</summary>
        public float Speed { get; set; }
    }

    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";

        public bool IsProviderEnabled(string provider) => provider == GpsProvider && Device.GpsOn;

        public IList<string> GetProviders(Criteria criteria, bool enabledOnly) =>
            !enabledOnly || Device.GpsOn ? new List<string> { GpsProvider } : new List<string>();

        /// <summary>
        /// minTime and minDistance are ignored here, whereas Android uses them to throttle updates.
        /// </summary>
        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            lock (Looper.Sync) if (!Device.LocationListeners.Contains(listener)) Device.LocationListeners.Add(listener);
        }

        public void RemoveUpdates(ILocationListener listener)
        {
            lock (Looper.Sync) Device.LocationListeners.Remove(listener);
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;
        Uri(string text) { this.text = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public override string ToString() => text;
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        public NetworkInfo ActiveNetworkInfo => Device.NetworkOn ? new NetworkInfo() : null;
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public bool IsConnected => Device.NetworkOn;
    }
}

namespace Android.Telephony
{
    public class TelephonyManager : Java.Lang.Object
    {
        public string DeviceId => Device.DeviceId;
    }
}

namespace Android.Media
{
    /// <summary>Plays an asset for as long as its MP3 frames last, then raises Completion on the UI thread.</summary>
    public class MediaPlayer : Java.Lang.Object
    {
        string path;
        public bool Looping { get; set; }
        public event EventHandler Completion;

        /// <summary>
        /// Offset and length are ignored, so the whole file plays, not the slice Android would
        /// play.
        /// </summary>
        public void SetDataSource(Java.IO.FileDescriptor fd, long offset, long length) { path = fd.Path; }
        public void Prepare() { if (!File.Exists(path)) throw new FileNotFoundException(path); }
        public void Release() { }

        /// <summary>
        /// Looping is ignored, so Completion fires once, whereas Android raises none while looping.
        /// </summary>
        public void Start()
        {
            Device.Log("sound: playing " + Path.GetFileName(path));
            Looper.MainLooper.Post(() =>
            {
                Device.Log("sound: " + Path.GetFileName(path) + " ended");
                Completion?.Invoke(this, EventArgs.Empty);
            }, DurationMillis(File.ReadAllBytes(path)));
        }

        /// <summary>Adds up the MPEG-1 Layer III frames: 1152 samples each.</summary>
        static long DurationMillis(byte[] data)
        {
            int[] kbps = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 };
            int[] rates = { 44100, 48000, 32000 };
            double seconds = 0;
            for (int i = 0; i + 4 <= data.Length;)
            {
                int bitrateIndex = data[i + 2] >> 4, rateIndex = (data[i + 2] >> 2) & 3;
                if (data[i] != 0xFF || (data[i + 1] & 0xFE) != 0xFA || bitrateIndex is 0 or 15 || rateIndex == 3) { i++; continue; }
                int rate = rates[rateIndex];
                seconds += 1152.0 / rate;
                i += 144 * kbps[bitrateIndex] * 1000 / rate + ((data[i + 2] >> 1) & 1);
            }
            return (long)(seconds * 1000);
        }
    }
}

namespace Android.Util
{
    public static class Log { }
}

namespace Android.Preferences
{
    public static class PreferenceManager { }
}

namespace Android.Graphics
{
    public static class Color { }
}

namespace Android.Hardware.Usb
{
    public class UsbManager : Java.Lang.Object { }
}

namespace Android.Provider
{
    public static class Settings { }
}
