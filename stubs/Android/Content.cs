// Stand-in for Android.Content (and .PM, .Res), Android.Manifest and Android.Resource: contexts, intents,
// preferences, the package manager reading Properties/AndroidManifest.xml, and the app's assets.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content.PM;
using Android.Content.Res;
using Android.Host;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string TelephonyService = "phone";
        public const string LocationService = "location";
        public const string ConnectivityService = "connectivity";
        public const string VibratorService = "vibrator";
        public const string NotificationService = "notification";

        public Context ApplicationContext => Android.App.Application.Context;
        public PackageManager PackageManager => new PackageManager();
        public string PackageName => Android.Host.Manifest.Package;
        public AssetManager Assets => new AssetManager();

        public Java.Lang.Object GetSystemService(string name) => Device.GetSystemService(name);
        public virtual void StartActivity(Intent intent) => Device.StartActivity(intent);
        public void StartService(Intent intent) => Device.StartService(intent);
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => Device.Preferences(name);
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";

        internal readonly Type Target;
        internal readonly string Action;
        internal readonly Android.Net.Uri Data;
        internal readonly Dictionary<string, string> Extras = new Dictionary<string, string>();

        public Intent(Context context, Type type) { Target = type; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

        public Intent PutExtra(string name, string value) { Extras[name] = value; return this; }
        public string GetStringExtra(string name) => Extras.TryGetValue(name, out var v) ? v : null;

        public override string ToString() => Target != null ? Target.Name : Action + " " + Data;
    }

    public enum FileCreationMode { Private = 0 }

    public interface ISharedPreferences
    {
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        bool Commit();
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Portrait = 1 }

    public enum Permission { Denied = -1, Granted = 0 }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>
        /// Ignores both arguments and always describes this app; Android throws
        /// NameNotFoundException for a package that is not installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags) => new PackageInfo { VersionName = Android.Host.Manifest.VersionName };
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; internal set; }
    }
}

namespace Android.Content.Res
{
    public class AssetManager : Java.Lang.Object
    {
        public AssetFileDescriptor OpenFd(string fileName)
        {
            string path = Path.Combine(AppContext.BaseDirectory, "Assets", fileName);
            return new AssetFileDescriptor(new Java.IO.FileDescriptor(path), new FileInfo(path).Length);
        }
    }

    public class AssetFileDescriptor : Java.Lang.Object
    {
        internal AssetFileDescriptor(Java.IO.FileDescriptor fd, long length) { FileDescriptor = fd; Length = length; }
        public Java.IO.FileDescriptor FileDescriptor { get; }
        /// <summary>
        /// Always 0 here, where each asset is a file of its own; on Android an asset often sits
        /// inside the package file at a nonzero offset.
        /// </summary>
        public long StartOffset => 0;
        public long Length { get; }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string Internet = "android.permission.INTERNET";
            public const string AccessNetworkState = "android.permission.ACCESS_NETWORK_STATE";
            public const string Flashlight = "android.permission.FLASHLIGHT";
            public const string ReceiveBootCompleted = "android.permission.RECEIVE_BOOT_COMPLETED";
            public const string WakeLock = "android.permission.WAKE_LOCK";
        }
    }

    public static class Resource
    {
        public static class Id
        {
            public const int Home = 16908332;
        }
    }
}
