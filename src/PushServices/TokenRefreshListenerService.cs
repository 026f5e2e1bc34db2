using System;
using Android.Content;
using Android.Gms.Gcm.Iid;
using Android.App;
using Android.Net;
using Android.Telephony;
using Android.Preferences;
using Android.Gms.Gcm;
using System.Security.Cryptography;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Android.OS;
using SpeedKop;

namespace PushServices
{
    [Service(Exported = false)]
    [IntentFilter(new[] { "com.google.android.gms.iid.InstanceID" })]
    partial class TokenRefreshListenerService : InstanceIDListenerService
    {
        // Blanks the value stored under GcmSenderKey, then lets DeviceRegistrationService obtain
        // and post a new token. Commit writes synchronously, so the value is already cleared when
        // the service starts.
        public override void OnTokenRefresh()
        {
            try
            {
                ISharedPreferencesEditor editor = Application.Context.GetSharedPreferences("SpeedKop", FileCreationMode.Private).Edit();
                editor.PutString(GcmSenderKey, string.Empty);
                editor.Commit();

                var intent = new Intent(this, typeof(DeviceRegistrationService));
                StartService(intent);
            }
            catch (Exception ex)
            {
                Tools.LogException(ex);
            }
        }
    }
}
