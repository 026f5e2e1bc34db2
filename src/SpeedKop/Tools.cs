using System;

using System.Collections.Generic;

using System.Text;

using System.Threading.Tasks;

using System.IO;

using System.Net;

using System.Threading;

using Newtonsoft.Json;

using System.Security.Cryptography;

using System.Net.Http;

using Android.Net;

using System.Net.Http.Headers;

using Android.App;

using Android.Database;

using Android.Database.Sqlite;

using System.Globalization;


namespace SpeedKop
{
    public class Tools
    {
        private static string EncryptionKey = "ENCRYPTION_KEY_PLACEHOLDER";
        public static VisiblePage CurrentPage = VisiblePage.Nothing;
        public enum VisiblePage
        {
            AboutApp , Alarm , ContactUs , MainActivity , PhoneLocation , RemoteLighting , SetSchedule, Nothing
        }
        public enum ServiceStatus
        {
            Running , Stopped
        }

        public static SelectedLocationPage CurrentLocationPage;
        public enum SelectedLocationPage
        {
            PhoneLocation, RemoteLighting
        }
        public enum ServiceType
        {
            TurnOn , TurnOff , Location,Nothing
        }
        public static ServiceStatus Service = ServiceStatus.Stopped;



        

        /// <summary>
        /// Fire-and-forget: the upload runs on a task and this returns at once. With no connection
        /// or no token the report is dropped without notice.
        /// </summary>
        public static void LogException(Exception ex)
        {
            HttpClient Client = null;
            HttpResponseMessage Response = null;
            string TraceText = string.Empty;
            try
            {
                Task.Factory.StartNew(() =>
                {
                    string ACCESS_TOKEN = string.Empty;
                    if (IsInternetAvailable() && IsServiceUp(ref ACCESS_TOKEN,WsClasses.device_id))
                    {

                        // The trace is capped at 999 characters, so a 1500-character ToString()
                        // sends only its first 999.
                        if (ex.ToString().Length >= 999)
                        {
                            TraceText = ex.ToString().Substring(0, 999);
                        }
                        else
                        {
                            TraceText = ex.ToString();
                        }

                        WsClasses.ErrorInput ErrIP = new WsClasses.ErrorInput();
                        ErrIP.device_id = WsClasses.device_id;
                        ErrIP.trace_stack = TraceText;

                        Client = new HttpClient();
                        Client.DefaultRequestHeaders.Accept.Clear();
                        Client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", ACCESS_TOKEN);
                        StringContent Content = new StringContent(JsonConvert.SerializeObject(ErrIP), Encoding.UTF8, "application/json");
                        Response = Client.PostAsync(WsClasses.GetWsLink() + "SaveErrors", Content).Result;
                        var Answer = Response.Content.ReadAsStringAsync().Result.Replace("\"", string.Empty);
                        Response.Dispose();
                        Client.Dispose();
                    }

                });
            }
            catch (Exception )
            {
                //unable to catch errors, just pass it
            }
            finally
            {
                if (Client != null)
                {
                    Client.Dispose();
                }
                if (Response != null)
                {
                    Response.Dispose();
                }
            }
        }
        /// <summary>
        /// Same flow as the Exception overload, but posts to SaveErrorsApp and never reads the
        /// answer.
        /// </summary>
        public static void LogException(string ex)
        {
            HttpClient Client = null;
            HttpResponseMessage Response = null;
            string TraceText = string.Empty;
            try
            {
                Task.Factory.StartNew(() =>
                {
                    string ACCESS_TOKEN = string.Empty;
                    if (IsInternetAvailable() && IsServiceUp(ref ACCESS_TOKEN, WsClasses.device_id))
                    {

                        if (ex.ToString().Length >= 999)
                        {
                            TraceText = ex.ToString().Substring(0, 999);
                        }
                        else
                        {
                            TraceText = ex.ToString();
                        }

                        WsClasses.ErrorInput ErrIP = new WsClasses.ErrorInput();
                        ErrIP.device_id = WsClasses.device_id;
                        ErrIP.trace_stack = TraceText;

                        Client = new HttpClient();
                        Client.DefaultRequestHeaders.Accept.Clear();
                        Client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", ACCESS_TOKEN);
                        StringContent Content = new StringContent(JsonConvert.SerializeObject(ErrIP), Encoding.UTF8, "application/json");
                        Response = Client.PostAsync(WsClasses.GetWsLink() + "SaveErrorsApp", Content).Result;
                        Response.Dispose();
                        Client.Dispose();
                    }

                });
            }
            catch (Exception)
            {
                //unable to catch errors, just pass it
            }
            finally
            {
                if (Client != null)
                {
                    Client.Dispose();
                }
                if (Response != null)
                {
                    Response.Dispose();
                }
            }
        }

        /// <summary>
        /// Validity is whatever MailAddress accepts. Null or empty input throws there and returns
        /// false, and display-name forms with angle brackets pass.
        /// </summary>
        public static bool IsValidEmail(string emailAddress)
        {
            try
            {
                var addr = new System.Net.Mail.MailAddress(emailAddress);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Requires the yyyy-MM-dd shape: exactly 10 characters with '-' at index 4 and 7, then
        /// TryParse under the current culture. Null input throws.
        /// </summary>
        public static bool IsValidDate(string date)
        {
            bool Result = false;

            if (date.Length == 10 && date.Substring(4, 1) == "-" && date.Substring(7, 1) == "-")
            {
                DateTime DateParamResult;
                if (DateTime.TryParse(date, out DateParamResult))
                {
                    Result = true;
                }
            }

            return Result;
        }

        /// <summary>
        /// Closes before disposing; null is ignored.
        /// </summary>
        public static void Dispose(ICursor dt)
        {
            if (dt != null)
            {
                dt.Close();
                dt.Dispose();
            }
        }

        public static void Dispose(SQLiteDatabase db)
        {
            if (db != null)
            {
                db.Dispose();
            }
        }

        /// <summary>
        /// False for null or for a cursor with zero rows.
        /// </summary>
        public static bool HasData(ICursor cur)
        {
            bool ret = false;

            if (cur != null && cur.Count > 0)
            {
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Blocks the caller. Each attempt sleeps 1 s even on success, and each HEAD request may
        /// take 10 s. Connected at once, this costs about 2 s plus one request; the worst case is
        /// 2×1 + 2×(10+1) = 24 s, so it must not run on the UI thread.
        /// </summary>
        public static bool IsInternetAvailable()
        {
            bool NetworkAvailable = false;
            // Only WebException is caught around both loops; anything else thrown reaches the
            // caller.
            try
            {
                int DetectionRetry = 0;
                while (!NetworkAvailable && DetectionRetry < 2)
                {
                    var connectivityManager = (ConnectivityManager)Application.Context.GetSystemService(Android.Content.Context.ConnectivityService);
                    var activeConnection = connectivityManager.ActiveNetworkInfo;
                    NetworkAvailable = (activeConnection != null) && activeConnection.IsConnected;

                    DetectionRetry++;
                    Thread.Sleep(1000);
                }

                // A connection reported by ConnectivityManager is not enough on its own; a real
                // request must also succeed.
                if (NetworkAvailable == true)
                {
                    DetectionRetry = 0;
                    NetworkAvailable = false;
                    while (!NetworkAvailable && DetectionRetry < 2)
                    {


                        // Any response GetResponse returns counts as online, and a WebException
                        // (timeout or error status) counts as offline. ServiceAddress may send
                        // this to another host while keeping the /generate_204 path.
                        var request = (HttpWebRequest)WebRequest.Create(WsClasses.ServiceAddress("http://www.google.com/generate_204"));
                        request.Timeout = 10000;
                        request.Method = "HEAD";

                        try 
                        {
                            using (var response = (HttpWebResponse) request.GetResponse())
                            {
                                NetworkAvailable = true;
                            }
                        }
                        catch (WebException)
                        {
                            NetworkAvailable = false;
                        }

                        DetectionRetry++;
                        Thread.Sleep(1000);
                    }
                }
            }
            catch (WebException exx)
            {
                LogException(exx);
            }
            return NetworkAvailable;
        }

        /// <summary>
        /// token must come in empty (new token) or REFRESH (refresh credential), and on success it
        /// is replaced by the access token. Any other value leaves dict null, so every attempt
        /// throws and the result is false.
        /// </summary>
        public static bool IsServiceUp(ref string token,string deviceId)
        {
            bool Result = false;
            try
            {
                int TryRetry = 0;
                // Up to 4 attempts 1 s apart, each post with a 20 s timeout, for a worst case of
                // about 4 × 21 = 84 s.
                while (Result == false && TryRetry < 4)
                {
                    HttpClient client = null;
                    try
                    {
                        client = new HttpClient();
                        client.Timeout = TimeSpan.FromSeconds(20);
                        Dictionary<string, string> dict = null;
                        if (token.Trim() == string.Empty)
                        {
                            dict = new Dictionary<string, string>
                            {
                                {"grant_type", "password"},
                                {"username", TlamaDiphiri(deviceId)},
                                {"password", "TOKEN_PASSWORD_PLACEHOLDER"},
                            };
                        }
                        else if (token.Trim().ToUpper() == "REFRESH")
                        {
                            dict = new Dictionary<string, string>
                            {
                                {"grant_type", "password"},
                                {"username", TlamaDiphiri(deviceId)},
                                {"password", "REFRESH_TOKEN_PASSWORD_PLACEHOLDER"},
                            };
                        }

                        WsClasses.Token NewToken = JsonConvert.DeserializeObject<WsClasses.Token>(client.PostAsync(WsClasses.GetWsTokenLink() + "Authenticate", new FormUrlEncodedContent(dict)).Result.Content.ReadAsStringAsync().Result);
                        if (NewToken.access_token != null && NewToken.access_token != string.Empty)
                        {
                            Result = true;
                            token = NewToken.access_token;
                        }
                        else
                        {
                            // A reply without access_token is final. token becomes "!ok"
                            // (WsClasses.IsUpdateAvailable), and TryRetry reaches 5, so no further
                            // attempt runs.
                            token = "!ok";
                            TryRetry = 4;
                        }

                        if (client != null)
                        {
                            client.Dispose();
                        }
                    }
                    catch (Exception)
                    {
                        if (client != null)
                        {
                            client.Dispose();
                        }
                    }

                    TryRetry++;
                    Thread.Sleep(1000);
                }

            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            return Result;
        }

        /// <summary>
        /// Deterministic: key and salt are fixed, so equal input gives equal output. Input is read
        /// as UTF-16, so a 15-character string is 30 bytes, padded to 32, and returned as 44 base64
        /// characters. Null input throws.
        /// </summary>
        public static string TlamaDiphiri(string clearText)
        {
            byte[] clearBytes = System.Text.Encoding.Unicode.GetBytes(clearText);
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(EncryptionKey,
                new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });
            // The key takes the first 32 derived bytes and the IV the next 16, so swapping the two
            // calls changes every output.
            return Convert.ToBase64String(Encrypt(clearBytes,
                pdb.GetBytes(32), pdb.GetBytes(16)));
        }
        private static byte[] Encrypt(byte[] clearData, byte[] Key, byte[] IV)
        {
            MemoryStream ms = new MemoryStream();
            Rijndael alg = Rijndael.Create();
            alg.Key = Key;
            alg.IV = IV;
            CryptoStream cs = new CryptoStream(ms, alg.CreateEncryptor(),
                CryptoStreamMode.Write);
            cs.Write(clearData, 0, clearData.Length);
            // Close flushes the final padded block; calling ToArray before it would miss that
            // block.
            cs.Close();
            byte[] encryptedData = ms.ToArray();
            return encryptedData;
        }

        /// <summary>
        /// 0.621371 miles per km, so 100 km gives 62.1371.
        /// </summary>
        public static double KilometerToMiles(int km)
        {
            return km * 0.621371;
        }
        /// <summary>
        /// Invariant culture means "12.5" parses with a dot whatever the phone locale. Null gives
        /// 0, and other non-numbers throw FormatException.
        /// </summary>
        public static double KilometerToMiles(string km)
        {
            return (Convert.ToDouble(km, CultureInfo.InvariantCulture) * 0.621371);
        }
        public static double KilometerToMiles(double km)
        {
            return km * 0.621371;
        }
        /// <summary>
        /// 1.60934 km per mile, so 100 miles gives 160.934.
        /// </summary>
        public static double MilesToKilometer(int miles)
        {
            return miles * 1.60934;
        }
        public static double MilesToKilometer(string miles)
        {
            return (Convert.ToDouble(miles, CultureInfo.InvariantCulture) * 1.60934);
        }



        }
    }
