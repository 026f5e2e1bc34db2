using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using Android.Host;
using Android.Views;
using Android.Widget;
using Microsoft.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SpeedKop.Tests
{
    /// <summary>
    /// Each test starts the app on the device stand-in from a new install: its own data folder, an empty
    /// database, the device offline unless a test goes online against the web service stand-in.
    /// </summary>
    public abstract class Phone
    {
        protected static WebService.Service Service;
        static string database;
        static bool started;

        [ModuleInitializer]
        internal static void Install()
        {
            string home = Path.Combine(Path.GetTempPath(), "speedkop-tests-" + Environment.ProcessId);
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", home);
            database = Path.Combine(home, "Documents", "speedkop_database.db");
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Service = new WebService.Service(port) { Print = _ => { } };
            Service.Start();
            Environment.SetEnvironmentVariable("SPEEDKOP_SERVICE", "http://127.0.0.1:" + port + "/");
        }

        protected Phone()
        {
            bool wasOnline = Device.NetworkOn;
            if (!started) { started = true; Device.Start(typeof(MainActivity).Assembly); }
            Device.Reset();
            Device.NetworkOn = false;
            // What the last test's app still had in flight with the service finishes before this one starts.
            Thread.Sleep(wasOnline ? 4000 : 300);
            File.Delete(database);
            Service.RefuseTokens = false;
            Service.DropPosts = false;
            lock (Service.Records) Service.Records.Clear();
            Device.NetworkOn = false;
        }

        /// <summary>Launches the app; answers the location request when one is asked.</summary>
        protected static void Launch(bool? allow = true)
        {
            Device.Launch();
            if (allow != null) Device.Answer(allow.Value);
        }

        /// <summary>
        /// Started once, location allowed, then closed: the main screen keeps its max speed and distance
        /// while it runs and writes them when it pauses, so stored values are set after this.
        /// </summary>
        protected static void Installed()
        {
            Launch();
            Assert.IsType<MainActivity>(Device.Top);
            Device.Back();
        }

        /// <summary>
        /// Goes online with the service up, and with the advert already shown this window. A position is
        /// known, so the main screen's registration runs at once rather than after the lookup's timeout.
        /// </summary>
        protected static void Online()
        {
            Device.Fix(-26.2, 28.0, 0);
            Device.NetworkOn = true;
            LocalDB.ShowAdvert();
        }

        protected static string Text(string id, int nth = 1) => ((TextView)Device.Find(id, nth)).Text;

        protected static bool Visible(string id) => Device.Find(id).Visibility == ViewStates.Visible;

        protected static bool Shown(string text) { lock (Device.Events) return Device.Events.Any(e => e.Contains(text)); }

        protected static void Until(Func<bool> condition, double seconds = 30)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!Safe(condition))
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(100);
                Device.Idle();
            }
        }

        static bool Safe(Func<bool> condition)
        {
            try { return condition(); }
            catch (InvalidOperationException) { return false; }
        }

        /// <summary>Test data written or read straight in the app's database.</summary>
        protected static List<string> Sql(string sql, params object[] args)
        {
            using var connection = new SqliteConnection("Data Source=" + database + ";Pooling=False");
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < args.Length; i++) command.Parameters.AddWithValue("$" + (i + 1), args[i]);
            using var reader = command.ExecuteReader();
            var rows = new List<string>();
            while (reader.Read()) rows.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(i => reader.IsDBNull(i) ? "null" : Convert.ToString(reader.GetValue(i), System.Globalization.CultureInfo.InvariantCulture))));
            return rows;
        }

        protected static string Ago(TimeSpan age) => DateTime.Now.Subtract(age).ToString("yyyy-MM-dd HH:mm:ss");
    }
}
