using System;
using Android.App;
using Android.Content;
using Android.Gms.Gcm;
using Android.Gms.Gcm.Iid;
using Android.Support.V4.Content;
using Android.Util;
using System.Threading.Tasks;
using Android.Preferences;
using Android.Support.V4.App;
using System.Security.Cryptography;
using System.Net.Http;
using Newtonsoft.Json;
using System.Text;
using System.Net.Http.Headers;
using SpeedKop;

using Android.Telephony;

namespace PushServices
{
    /// <summary>
    /// IntentService runs OnHandleIntent on its own worker thread and queues further start
    /// requests. Not exported, so only this app can start it.
    /// </summary>
    [Service(Exported = false)]
    class DeviceRegistrationService : IntentService
    {
        static readonly string[] Scopes = new[] { Android.Gms.Gcm.GoogleCloudMessaging.InstanceIdScope };
        /// <summary>
        /// Static so every instance shares it, and the delete-then-get of the instance ID never
        /// interleaves with another run.
        /// </summary>
        static object locker = new object();


        public DeviceRegistrationService() : base("RegistrationIntentService") { }

        protected override void OnHandleIntent(Intent intent)
        {
            TelephonyManager tm = null;
            try
            {
                var senderId = "GCM_SENDER_ID_PLACEHOLDER";
                tm = (TelephonyManager)GetSystemService(Android.Content.Context.TelephonyService);
                lock (locker)
                {
                    var instanceID = Android.Gms.Gcm.Iid.InstanceID.GetInstance(Android.App.Application.Context);
                    // Deleting the instance ID first means GetToken below issues a token for a new
                    // instance rather than returning one already held.
                    instanceID.DeleteInstanceID();
                    var token = Android.Gms.Gcm.Iid.InstanceID.GetInstance(Application.Context).GetToken(
                                           senderId, Android.Gms.Gcm.GoogleCloudMessaging.InstanceIdScope, null);
                    // A null DeviceId throws here and ends in the catch below, so nothing is
                    // posted.
                    SendRegistrationToAppServer(tm.DeviceId.Trim(),token);

                }
            }
            catch(System.Exception ex)
            {
                Tools.LogException(ex);                  
            }
            finally
            {
                if (tm != null)
                {
                    tm.Dispose();
                }
            }
    }

        /// <summary>
        /// Fire-and-forget: this returns before the post runs, and no outcome reaches
        /// OnHandleIntent. A service that is unreachable or refuses the credentials gets nothing
        /// posted and nothing logged; only a thrown exception reaches the catch.
        /// </summary>
        void SendRegistrationToAppServer(string  deviceId,string gcmToken)
        {
           
            Task.Factory.StartNew(() =>
           {
               try
               {
                   string ACCESS_TOKEN = string.Empty;
                   
                   // Sets the shared static that LogException and every later service call send as
                   // the device.
                   WsClasses.device_id = ((TelephonyManager)GetSystemService(Android.Content.Context.TelephonyService)).DeviceId.Trim();
                   // ACCESS_TOKEN starts empty, so IsServiceUp requests a new token and writes it
                   // back through ref.
                   if (Tools.IsInternetAvailable() && Tools.IsServiceUp(ref ACCESS_TOKEN, WsClasses.device_id))
                   {

                       WsClasses.GcmDetailsInput GcmDetailsIp = new WsClasses.GcmDetailsInput()
                       {
                           device_id = WsClasses.device_id,
                           gcm_token = gcmToken
                       };

                       using var client = new HttpClient();
                       client.DefaultRequestHeaders.Accept.Clear();
                       client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                       client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", ACCESS_TOKEN);
                       StringContent Content = new StringContent(JsonConvert.SerializeObject(GcmDetailsIp), Encoding.UTF8, "application/json");
                       using HttpResponseMessage Message = client.PostAsync(WsClasses.GetWsLink() + "SaveGCMDetails", Content).Result;
                       // The service answers with a JSON string, so quotes are stripped before
                       // comparing: "\"Ok\"" becomes Ok.
                       var Answer = Message.Content.ReadAsStringAsync().Result.Replace("\"", string.Empty);
                       if (Answer != "Ok")
                       {
                           Tools.LogException(new System.Exception("Registration GCM unable to save for DeviceID : " + GcmDetailsIp.device_id));
                       }

                       if (client != null)
                       {
                           client.Dispose();
                       }

                       if (Message != null)
                       {
                           Message.Dispose();
                       }
                   }
               }
               catch (System.Exception ex)
               {
                   // Any exception here, a network timeout included, rolls back the local user
                   // registration.
                   LocalDB.UndoUserRegistration();
                   Tools.LogException(ex);
               }
           });
        }
    }
}
