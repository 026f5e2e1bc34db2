// Stand-in for the app's web service (it can't be had): serves, on a loopback port, what the app calls and
// answers in the forms its callers check. A call without a token it issued is refused; what it accepts is
// kept and printed, one line a record.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WebService
{
    public class Service
    {
        /// <summary>The password the app sends for a token (and the one it sends to refresh it).</summary>
        static readonly string[] Passwords = { "TOKEN_PASSWORD_PLACEHOLDER", "REFRESH_TOKEN_PASSWORD_PLACEHOLDER" };
        const string Services = "/wsspeedkop/api/services/";

        readonly HttpListener listener = new HttpListener();
        readonly HashSet<string> tokens = new HashSet<string>();

        /// <summary>When set, no token is issued, so the app takes its "service down" branches.</summary>
        public bool RefuseTokens;
        /// <summary>When set, a token is issued but each service post's reply is cut off after one byte, as on a network failure.</summary>
        public bool DropPosts;
        public readonly List<(string endpoint, JToken record)> Records = new List<(string, JToken)>();
        public Action<string> Print = Console.WriteLine;

        public Service(int port)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public void Start()
        {
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    _ = Task.Run(() => Handle(context));
                }
            });
        }

        public void Stop() => listener.Close();

        public List<JToken> Received(string endpoint)
        {
            lock (Records) return Records.Where(r => r.endpoint == endpoint).Select(r => r.record).ToList();
        }

        void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            string path = request.Url.AbsolutePath;
            string body = new StreamReader(request.InputStream).ReadToEnd();
            int status = 200;
            string reply;
            if (path == "/generate_204") { status = 204; reply = ""; }
            else if (path == "/Authenticate") reply = Authenticate(body);
            else if (!path.StartsWith(Services)) { status = 404; reply = ""; }
            else if (!Authorized(request.Headers["Authorization"])) { status = 401; reply = "\"Authorization has been denied for this request.\""; }
            else if (DropPosts) { context.Response.ContentLength64 = 100; context.Response.OutputStream.Write(new byte[1]); context.Response.Abort(); return; }
            else reply = Accept(path.Substring(Services.Length), body);
            context.Response.StatusCode = status;
            using (var writer = new StreamWriter(context.Response.OutputStream)) writer.Write(reply);
        }

        /// <summary>A token for the app's own password; an empty object otherwise.</summary>
        string Authenticate(string body)
        {
            var form = body.Split('&').Select(p => p.Split('=')).Where(p => p.Length == 2)
                .ToDictionary(p => WebUtility.UrlDecode(p[0]), p => WebUtility.UrlDecode(p[1]));
            if (RefuseTokens || !form.TryGetValue("password", out var password) || !Passwords.Contains(password)
                || form.GetValueOrDefault("grant_type") != "password" || string.IsNullOrEmpty(form.GetValueOrDefault("username")))
            {
                Print("Authenticate: refused");
                return "{}";
            }
            string token = Guid.NewGuid().ToString("N");
            lock (tokens) tokens.Add(token);
            return JsonConvert.SerializeObject(new { access_token = token, token_type = "bearer", expires_in = "86399" });
        }

        bool Authorized(string header)
        {
            string[] parts = (header ?? "").Split(' ');
            lock (tokens) return parts.Length == 2 && tokens.Contains(parts[1]);
        }

        /// <summary>Keeps a record that holds what its endpoint needs, and answers as that endpoint's caller checks.</summary>
        string Accept(string endpoint, string body)
        {
            JToken record;
            try { record = JToken.Parse(body); }
            catch (JsonException) { return "\"Invalid request\""; }
            string[] required = endpoint switch
            {
                "NewUser" => new[] { "device_id" },
                "SpeedHistory" => new[] { "device_id", "date_created" },
                "ContactUs" or "v2/contactus" => new[] { "device_id", "email", "message" },
                "ReportIncident" => new[] { "device_id", "comments" },
                "SaveGCMDetails" => new[] { "device_id", "gcm_token" },
                "SaveErrors" or "SaveErrorsApp" => new[] { "trace_stack" },
                _ => null
            };
            if (required == null) return "\"Unknown service\"";
            var items = record is JArray array ? array.ToList() : new List<JToken> { record };
            bool valid = items.Count > 0 && items.All(i => i is JObject && required.All(f => !string.IsNullOrEmpty((string)i[f])));
            if (valid)
            {
                lock (Records) foreach (var item in items) Records.Add((endpoint, item));
                foreach (var item in items) Print(endpoint + ": " + item.ToString(Formatting.None));
            }
            else Print(endpoint + ": not accepted " + body);
            return JsonConvert.SerializeObject(endpoint switch
            {
                "NewUser" => valid ? "Saved" : "Not saved",
                "SpeedHistory" => valid ? "True" : "False",
                "ContactUs" or "v2/contactus" => valid ? "Success!" : "Failed",
                "ReportIncident" => valid ? "true" : "false",
                _ => valid ? "Ok" : "Failed"
            });
        }
    }
}
