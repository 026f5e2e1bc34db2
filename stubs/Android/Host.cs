// Stand-in for the device itself: the host's part that the device program and the tests drive. It makes the
// [Application] class, starts activities and services, keeps the back stack, permissions, GPS and network
// state, notifications, and prints the screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Gcm;
using Android.Gms.Gcm.Iid;
using Android.Locations;
using Android.OS;
using Android.Views;

namespace Android.Host
{
    public static class Device
    {
        public static bool GpsOn = true, NetworkOn = true;
        public static readonly string DeviceId = "356938035643809";
        public static Location LastFix;
        /// <summary>Counts resets: work that waits on the device ends when the app it belonged to is gone.</summary>
        internal static int Installs;
        public static readonly List<string> Events = new List<string>();

        internal static Assembly App;
        internal static readonly List<Activity> Activities = new List<Activity>();
        internal static readonly List<Dialog> Dialogs = new List<Dialog>();
        internal static readonly List<ILocationListener> LocationListeners = new List<ILocationListener>();
        internal static readonly List<(int id, Notification notification)> Notifications = new List<(int, Notification)>();
        internal static readonly Dictionary<string, Preferences> Prefs = new Dictionary<string, Preferences>();
        /// <summary>Permissions allowed at run time, kept with the app's data as a phone keeps them with the install.</summary>
        static string GrantedFile => System.IO.Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? ".", "granted-permissions");
        internal static readonly HashSet<string> Granted = System.IO.File.Exists(GrantedFile) ? System.IO.File.ReadAllLines(GrantedFile).ToHashSet() : new HashSet<string>();
        internal static (Activity activity, string[] permissions, int code)? PendingPermission;
        static int printed;

        public static void Log(string text) { lock (Events) Events.Add(text); }

        public static Activity Top { get { lock (Looper.Sync) return Activities.LastOrDefault(); } }

        /// <summary>Makes the app's [Application] class and launches its MainLauncher activity.</summary>
        public static void Start(Assembly app)
        {
            // The app blocks pool threads (sleeps, .Result); timers must still fire on time.
            System.Threading.ThreadPool.SetMinThreads(64, 64);
            App = app;
            var type = app.GetTypes().First(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
            var application = (Application)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                new object[] { IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer }, null);
            Application.Context = application;
            Looper.MainLooper.Run(application.OnCreate);
            Launch();
        }

        /// <summary>Starts the MainLauncher activity unless the app is already on screen.</summary>
        public static void Launch()
        {
            if (Top != null) return;
            StartActivity(new Intent(Application.Context, App.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)));
            Idle();
        }

        public static void Idle() => Looper.MainLooper.WaitIdle();

        internal static void StartActivity(Intent intent)
        {
            if (intent.Target == null)
            {
                Log("intent outside the app: " + intent);
                return;
            }
            Looper.MainLooper.Post(() =>
            {
                var activity = (Activity)Activator.CreateInstance(intent.Target, true);
                activity.Intent = intent;
                var previous = Top;
                if (previous != null && previous.Resumed) previous.PerformPause();
                lock (Looper.Sync) Activities.Add(activity);
                activity.PerformCreate();
                if (!activity.Finished) activity.PerformResume();
            });
        }

        internal static void Finish(Activity activity)
        {
            activity.Finished = true;
            Looper.MainLooper.Post(() =>
            {
                bool wasTop = Top == activity;
                lock (Looper.Sync) if (!Activities.Remove(activity)) return;
                if (activity.Resumed) activity.PerformPause();
                var top = Top;
                if (wasTop && top != null && !top.Resumed && PendingPermission == null) top.PerformResume();
                if (top == null) Log("app closed");
            });
        }

        internal static void StartService(Intent intent)
        {
            var service = (IntentService)Activator.CreateInstance(intent.Target, true);
            Log("service started: " + intent.Target.Name);
            Task.Run(() =>
            {
                try { service.HandleIntent(intent); }
                catch (Exception ex) { Log("crash: " + ex); }
            });
        }

        internal static Java.Lang.Object GetSystemService(string name) => name switch
        {
            Context.TelephonyService => new Android.Telephony.TelephonyManager(),
            Context.LocationService => new LocationManager(),
            Context.ConnectivityService => new Android.Net.ConnectivityManager(),
            Context.VibratorService => new Vibrator(),
            Context.NotificationService => new NotificationManager(),
            _ => null
        };

        internal static Preferences Preferences(string name)
        {
            lock (Prefs) return Prefs.TryGetValue(name, out var p) ? p : Prefs[name] = new Preferences();
        }

        /// <summary>Declared in the manifest, and for fine location also allowed by the person at the device.</summary>
        internal static Permission CheckPermission(string permission)
        {
            bool declared = Manifest.Permissions.Contains(permission);
            bool runtime = permission == Android.Manifest.Permission.AccessFineLocation;
            return declared && (!runtime || Granted.Contains(permission)) ? Permission.Granted : Permission.Denied;
        }

        /// <summary>The system's permission dialog pauses the activity until it is answered.</summary>
        internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            lock (Looper.Sync) PendingPermission = (activity, permissions, requestCode);
            Looper.MainLooper.Post(() => { if (activity.Resumed) activity.PerformPause(); });
        }

        public static void Answer(bool allow)
        {
            Idle();
            var request = PendingPermission ?? throw new InvalidOperationException("no permission request is showing");
            Looper.MainLooper.Run(() =>
            {
                PendingPermission = null;
                if (allow)
                {
                    Granted.UnionWith(request.permissions);
                    System.IO.File.WriteAllLines(GrantedFile, Granted);
                }
                request.activity.OnRequestPermissionsResult(request.code, request.permissions,
                    request.permissions.Select(p => allow ? Permission.Granted : Permission.Denied).ToArray());
                if (Top == request.activity && !request.activity.Finished) request.activity.PerformResume();
            });
            Idle();
        }

        internal static void Notify(int id, Notification notification)
        {
            lock (Looper.Sync)
            {
                Notifications.RemoveAll(n => n.id == id);
                Notifications.Add((id, notification));
            }
            Log("notification: " + notification.Title + " - " + notification.Text);
        }

        public static void OpenNotification()
        {
            Notification notification;
            lock (Looper.Sync)
            {
                if (Notifications.Count == 0) throw new InvalidOperationException("no notification");
                notification = Notifications.Last().notification;
                if (notification.AutoCancel) Notifications.RemoveAt(Notifications.Count - 1);
            }
            StartActivity(notification.ContentIntent.Intent);
            Idle();
        }

        /// <summary>A push message as the device hands it to the app's GcmListenerService.</summary>
        public static void Push(string title, string shortMessage, string longMessage)
        {
            var data = new Bundle();
            data.PutString("title", title);
            data.PutString("shortMessage", shortMessage);
            data.PutString("longMessage", longMessage);
            data.PutString("message_type", "notification");
            ((GcmListenerService)Create(typeof(GcmListenerService))).OnMessageReceived("GCM", data);
            Idle();
        }

        public static void TokenRefresh()
        {
            ((InstanceIDListenerService)Create(typeof(InstanceIDListenerService))).OnTokenRefresh();
            Idle();
        }

        static object Create(Type baseType) => Activator.CreateInstance(App.GetTypes().First(t => t.IsSubclassOf(baseType)), true);

        /// <summary>A GPS fix (speed in m/s) handed to every listener on the UI thread.</summary>
        public static void Fix(double latitude, double longitude, float speed)
        {
            var location = new Location(LocationManager.GpsProvider) { Latitude = latitude, Longitude = longitude, Speed = speed };
            LastFix = location;
            Looper.MainLooper.Post(() =>
            {
                ILocationListener[] listeners;
                lock (Looper.Sync) listeners = LocationListeners.ToArray();
                foreach (var listener in listeners) listener.OnLocationChanged(location);
            });
            Idle();
        }

        /// <summary>The view with this id (the Nth where a list repeats it) on the dialog or screen on top.</summary>
        public static View Find(string id, int nth = 1)
        {
            Idle();
            var window = TopWindow() ?? throw new InvalidOperationException("nothing on screen");
            return window.Tree().Where(v => v.IdName == id).Skip(nth - 1).FirstOrDefault()
                ?? throw new InvalidOperationException("no view " + id + (nth > 1 ? " #" + nth : ""));
        }

        public static void Tap(string id, int nth = 1)
        {
            var view = Find(id, nth);
            Looper.MainLooper.Run(view.PerformClick);
            Idle();
        }

        public static void Type(string id, string text)
        {
            var view = Find(id) as Android.Widget.TextView ?? throw new InvalidOperationException(id + " takes no text");
            Looper.MainLooper.Run(() => view.Text = text);
        }

        public static void Menu(string title)
        {
            var top = Top ?? throw new InvalidOperationException("nothing on screen");
            var item = MenuOf(top).Items.FirstOrDefault(i => i.Title == title) ?? throw new InvalidOperationException("no menu item " + title);
            Looper.MainLooper.Run(() => top.OnOptionsItemSelected(item));
            Idle();
        }

        public static void Up()
        {
            var top = Top ?? throw new InvalidOperationException("nothing on screen");
            Looper.MainLooper.Run(() => top.OnOptionsItemSelected(new MenuItem(Android.Resource.Id.Home, "up")));
            Idle();
        }

        /// <summary>Back denies a permission request, else closes the dialog on top, else finishes the screen on top.</summary>
        public static void Back()
        {
            Idle();
            if (PendingPermission != null) { Answer(false); return; }
            var top = Top ?? throw new InvalidOperationException("nothing on screen");
            DialogFragment dialog;
            lock (Looper.Sync) dialog = top.FragmentManager.Fragments.LastOrDefault();
            if (dialog != null) dialog.Dismiss();
            else top.Finish();
            Idle();
        }

        static Menu MenuOf(Activity activity)
        {
            if (activity.Menu == null)
            {
                var menu = new Menu();
                Looper.MainLooper.Run(() => activity.OnCreateOptionsMenu(menu));
                activity.Menu = menu;
            }
            return activity.Menu;
        }

        static View TopWindow()
        {
            var top = Top;
            if (top == null) return null;
            lock (Looper.Sync) return top.FragmentManager.Fragments.LastOrDefault(f => f.View != null)?.View ?? top.Content;
        }

        /// <summary>The screen on top, its dialogs, and what happened since the last print.</summary>
        public static string Screen()
        {
            Idle();
            var text = new StringBuilder();
            var top = Top;
            if (top == null) text.AppendLine("(the app is not on screen)");
            else
            {
                text.AppendLine("== " + top.GetType().Name + " ==");
                Describe(top.Content, text, 0);
                text.AppendLine("  menu: " + string.Join(" | ", MenuOf(top).Items.Select(i => i.Title)));
                lock (Looper.Sync)
                    foreach (var fragment in top.FragmentManager.Fragments)
                    {
                        text.AppendLine("-- dialog " + fragment.GetType().Name + " --");
                        Describe(fragment.View, text, 0);
                    }
            }
            lock (Looper.Sync)
            {
                foreach (var dialog in Dialogs) text.AppendLine(dialog.Describe());
                if (PendingPermission is { } p) text.AppendLine("permission request: " + string.Join(", ", p.permissions));
                foreach (var n in Notifications) text.AppendLine("notification shown: " + n.notification.Title + " - " + n.notification.Text);
            }
            lock (Events)
            {
                foreach (var e in Events.Skip(printed)) text.AppendLine(e);
                printed = Events.Count;
            }
            return text.ToString();
        }

        static void Describe(View view, StringBuilder text, int depth)
        {
            if (view == null) return;
            if (view.IdName != null || view.Describe() != "")
                text.AppendLine(new string(' ', 2 * depth) + (view.IdName ?? "-") + " " + view.Kind + " " + view.Describe()
                    + (view.Visibility == ViewStates.Visible ? "" : " (" + view.Visibility.ToString().ToLower() + ")"));
            if (view is ViewGroup group)
            {
                View[] children;
                lock (Looper.Sync) children = group.Children.ToArray();
                foreach (var child in children) Describe(child, text, depth + 1);
            }
        }

        /// <summary>Closes every screen and forgets the device's state, as a new install would.</summary>
        public static void Reset()
        {
            Idle();
            Looper.MainLooper.Run(() =>
            {
                foreach (var a in Activities) { a.Finished = true; if (a.Resumed) a.PerformPause(); }
            });
            Idle();
            lock (Looper.Sync)
            {
                Activities.Clear();
                Dialogs.Clear();
                LocationListeners.Clear();
                Notifications.Clear();
                Granted.Clear();
                System.IO.File.Delete(GrantedFile);
                Prefs.Clear();
                PendingPermission = null;
            }
            lock (Events) { Events.Clear(); printed = 0; }
            GpsOn = NetworkOn = true;
            LastFix = null;
            Installs++;
        }
    }

    internal sealed class Preferences : ISharedPreferences, ISharedPreferencesEditor
    {
        internal readonly Dictionary<string, string> Values = new Dictionary<string, string>();
        /// <summary>
        /// Edit returns the preferences themselves, so PutString takes effect at once and Commit
        /// does nothing but return true; on Android an editor's changes apply only on Commit or
        /// Apply.
        /// </summary>
        public ISharedPreferencesEditor Edit() => this;
        public ISharedPreferencesEditor PutString(string key, string value) { lock (Values) Values[key] = value; return this; }
        public bool Commit() => true;
    }

    internal sealed class Menu : IMenu
    {
        internal readonly List<MenuItem> Items = new List<MenuItem>();
    }

    internal sealed class MenuItem : IMenuItem
    {
        internal readonly string Title;
        public MenuItem(int id, string title) { ItemId = id; Title = title; }
        public int ItemId { get; }
        public Java.Lang.Object TitleFormatted => Title;
    }
}
