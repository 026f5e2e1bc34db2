// Stand-in for Android.App: activities with their lifecycle, the application, fragments and dialogs,
// notifications, pending intents and services.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.Host;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Theme { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    public class Application : Context
    {
        /// <summary>The app's [Application] instance, made by the device at start.</summary>
        public static Context Context { get; internal set; }

        protected Application(IntPtr handle, JniHandleOwnership transfer) { }

        public virtual void OnCreate() { }
    }

    public class Activity : Context
    {
        internal View Content;
        internal Menu Menu;
        internal bool Resumed, Finished;

        public Activity() { FragmentManager = new FragmentManager(this); }

        public Intent Intent { get; set; }
        public Window Window { get; } = new Window();
        public FragmentManager FragmentManager { get; }
        public MenuInflater MenuInflater => new MenuInflater();
        public Application Application => (Application)Android.App.Application.Context;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }

        internal void PerformCreate() => OnCreate(null);
        internal void PerformResume() { Resumed = true; OnResume(); }
        internal void PerformPause() { Resumed = false; OnPause(); }

        public void SetContentView(int layoutResID) => Content = Resources.Inflate(layoutResID);
        public T FindViewById<T>(int id) where T : View => Content?.FindViewById<T>(id);
        public void Finish() => Device.Finish(this);

        /// <summary>Runs at once on the UI thread, else posts to it.</summary>
        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread) action();
            else Looper.MainLooper.Post(action);
        }
    }

    public class Fragment : Java.Lang.Object
    {
        internal Activity Host;

        public Bundle Arguments { get; set; }
        public Activity Activity => Host;

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public void StartActivity(Intent intent) => Device.StartActivity(intent);
    }

    /// <summary>Shown over its activity once the UI thread has made its view; Dismiss takes it away.</summary>
    public class DialogFragment : Fragment
    {
        internal View View;
        internal string Tag;

        public Dialog Dialog { get; private set; }

        public void Show(FragmentTransaction transaction, string tag)
        {
            var manager = transaction.Manager;
            lock (Looper.Sync)
            {
                Host = manager.Activity;
                Tag = tag;
                Dialog = new Dialog(Host);
                manager.Fragments.Add(this);
            }
            Looper.MainLooper.Post(() => View = OnCreateView(new LayoutInflater(), null, null));
        }

        public void Dismiss()
        {
            lock (Looper.Sync) Host?.FragmentManager.Fragments.Remove(this);
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal readonly Activity Activity;
        internal readonly List<DialogFragment> Fragments = new List<DialogFragment>();

        internal FragmentManager(Activity activity) { Activity = activity; }

        public Fragment FindFragmentByTag(string tag)
        {
            lock (Looper.Sync) return Fragments.FindLast(f => f.Tag == tag);
        }

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        internal readonly FragmentManager Manager;
        internal FragmentTransaction(FragmentManager manager) { Manager = manager; }
    }

    public class Dialog : Java.Lang.Object
    {
        public Dialog(Context context) { }

        public Window Window { get; } = new Window();

        public void Show() { lock (Looper.Sync) if (!Device.Dialogs.Contains(this)) Device.Dialogs.Add(this); }
        public void Dismiss() { lock (Looper.Sync) Device.Dialogs.Remove(this); }

        internal virtual string Describe() => "dialog";
    }

    public class ProgressDialog : Dialog
    {
        string message;

        public ProgressDialog(Context context) : base(context) { }

        public void SetMessage(string message) => this.message = message;
        /// <summary>
        /// Ignores the flag in this stub, where nothing can touch outside the dialog; on Android it
        /// decides whether such a touch cancels it.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel) { }

        internal override string Describe() => "progress: " + message;
    }

    public enum PendingIntentFlags { UpdateCurrent = 134217728 }

    public class PendingIntent : Java.Lang.Object
    {
        internal Intent Intent;
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent { Intent = intent };
    }

    public class Notification : Java.Lang.Object
    {
        internal string Title, Text;
        internal bool AutoCancel;
        internal PendingIntent ContentIntent;

        public class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();

            public Builder(Context context) { }

            public Builder SetSmallIcon(int icon) => this;
            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            public Builder SetAutoCancel(bool autoCancel) { notification.AutoCancel = autoCancel; return this; }
            public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }
            public Notification Build() => notification;
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        public void Notify(int id, Notification notification) => Device.Notify(id, notification);
    }

    public class Service : Context { }

    /// <summary>StartService runs OnHandleIntent on a background thread.</summary>
    public abstract class IntentService : Service
    {
        protected IntentService(string name) { }
        protected abstract void OnHandleIntent(Intent intent);
        /// <summary>
        /// Android's IntentService handles intents one at a time on a single worker thread; the
        /// device here runs each started intent on its own pool task, so two can overlap.
        /// </summary>
        internal void HandleIntent(Intent intent) => OnHandleIntent(intent);
    }
}
