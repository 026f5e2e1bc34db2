using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Gms.Gcm;
using Android.OS;
using Android.Support.V4.App;
using Java.Lang;
using System.Security.Cryptography;
using NotificationCompat = Android.Support.V4.App.NotificationCompat;

namespace SpeedKop.GcmClasses
{
	[Service (Exported = false), IntentFilter (new[] { "com.google.android.c2dm.intent.RECEIVE" })]
    public class MyGcmListenerService : GcmListenerService
    {
        // Keys missing from the message give null strings. They pass on as null extras and as a
        // notification without that text.
        public override void OnMessageReceived(string from, Bundle data)
        {
            try
            {
                string Title = data.GetString("title");
                string ShortMessage = data.GetString("shortMessage");
                string LongMessage = data.GetString("longMessage");
                string MessageType = data.GetString("message_type");

                var intent = new Intent(this, typeof(MainActivity));
                intent.PutExtra("title", Title);
                intent.PutExtra("shortMessage", ShortMessage);
                intent.PutExtra("longMessage", LongMessage);
                intent.PutExtra("message_type", MessageType);
                // notification_title set to GCMTitle marks the intent as built from a push message
                // (WsClasses.notification_type_key and notification_from).
                intent.PutExtra("notification_title", "GCMTitle");
                // Request code 0 with UpdateCurrent means every notification shares one
                // PendingIntent, and the latest message overwrites its extras.
                var pendingIntent = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.UpdateCurrent);

                var notificationBuilder = new Notification.Builder(this).SetSmallIcon(Resource.Drawable.logo).SetContentTitle(ShortMessage).SetContentText(LongMessage).SetAutoCancel(true).SetContentIntent(pendingIntent);
                var notificationManager = (NotificationManager)GetSystemService(NotificationService);
                // With the fixed id 0, a new message replaces the notification on screen instead
                // of adding another.
                notificationManager.Notify(0, notificationBuilder.Build());
               
            }
            catch (System.Exception ex)
            {
                Tools.LogException(ex);
            }
        }
        }
}
