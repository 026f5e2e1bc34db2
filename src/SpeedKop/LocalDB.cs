/*
 * Keeps the app's local state in one SQLite file in the personal folder: the device registration,
 * when to show the rate prompt and adverts, the chosen unit, the speed maxima, saved incidents,
 * and queues of speed readings, incident reports and contact messages that are later posted to a
 * web service. Each public method opens the file with OpenOrCreateDatabase, checks its table
 * through TableExists, creates the table on first use, does its work and hands the handle to
 * Tools.Dispose in a finally block, so tables appear in whatever order calls arrive. StoreSpeed,
 * StoreFailedReportIncidents and StoreFailedContactUs fill the queues. ReSubmitFailedTransactions
 * drains them by lending one handle to SubmitContactUs and SubmitReportIncidents and then calling
 * SubmitSpeedHistory, which opens its own. Exceptions are logged through Tools.LogException and
 * turned into a false or default return, so a b_Error of true marks the paths a method treats as
 * done.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Android.Database.Sqlite;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using System.Net.Http;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Database;
using Android.Hardware.Usb;
using System.Globalization;
using Android.Provider;

namespace SpeedKop
{
    /// <summary>
    /// Store transactions to be submitted online in a SQLite Database
    /// </summary>
    public class LocalDB
    {
        ///SQLite Database
        static string _databaseName = "speedkop_database.db";
        //private db folder.
        static string myDocumentsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
        static string databaseLocation = string.Empty;

        /// <summary>
        /// Check if Table exists 
        /// </summary>
        /// <param name="_db">SQLite Database</param>
        /// <param name="TableName">Table name</param>
        /// <returns></returns>
        private static bool TableExists(SQLiteDatabase _db, string TableName)
        {
            try
            {
                // sqlite_master has one row per schema object, and an index carries the name of
                // its table in tbl_name, so DISTINCT folds a table and its indexes into one row
                // and Count is 0 or 1. The name is bound as a parameter, not pasted into the SQL
                // text.
                var xCursor = _db.RawQuery("select DISTINCT tbl_name from sqlite_master where tbl_name = ?", new string[] { TableName });
                if (xCursor != null)
                {
                    // Any row means the name exists. The cursor goes to Tools.Dispose on both
                    // branches before the return.
                    if (xCursor.Count > 0)
                    {
                        Tools.Dispose(xCursor);
                        return true;
                    }
                    else
                    {
                        Tools.Dispose(xCursor);
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                // The exception is rethrown unchanged. Each caller in this class calls TableExists
                // inside a try whose catch logs the error, so a failure here ends up as that
                // caller's false or default result.
                throw;
            }
            // Reached only when RawQuery gave back null, which is treated the same as a missing
            // table.
            return false;
        }

        #region User Transaction
        /// <summary>
        /// Check if user exists in database
        /// </summary>
        /// <param name="ImeiNo"></param>
        /// <returns></returns>
        public static bool UserExists(string ImeiNo)
        {
            // True means only that the User table exists. ImeiNo is never compared with a stored
            // row, so any earlier registration makes this true for every number passed in.
            bool b_Error = false;
            SQLiteDatabase _db = null;
            try
            {
                //the sql statement to execute.
                string sSQL = string.Empty;

                //open database or create if it does not exist
                _db = SQLiteDatabase.OpenOrCreateDatabase(Path.Combine(myDocumentsPath, _databaseName), null);

                //make sure table exists.
                if (TableExists(_db, "User") == true)
                {
                    b_Error = true;
                }
            }
            catch (Exception ex)
            {
                // On failure the result stays false, which a caller cannot tell apart from "table
                // missing".
                Tools.LogException(ex);
            }
            finally { Tools.Dispose(_db); }

            //return if no error
            return b_Error;
        }

        /// <summary>
        /// Registers the device by creating the User table and inserting one row, and returns true
        /// only on that first creation. When User already exists nothing is written and false comes
        /// back. After UndoUserRegistration drops the table, the next call registers again.
        /// </summary>
        public static bool AddUser(string ImeiNo)
        {
            //variable will be true to indicate no errors.
            bool b_Error = false;
            SQLiteDatabase _db = null;
            try
            {
                //the sql statement to execute.
                string sSQL = string.Empty;

                //open database or create if it does not exist
                _db = SQLiteDatabase.OpenOrCreateDatabase(Path.Combine(myDocumentsPath, _databaseName), null);

                //make sure table exists.
                if (TableExists(_db, "User") == false)
                {
                    //this is the sql statement to set up the table.
                    sSQL = "CREATE TABLE User( " +
                           "imei_nbr NVARCHAR  NULL, " +
                           "date_registered datetime null);";

                    //execute the SQL no return expected use ExecSQL()
                    _db.ExecSQL(sSQL);

                    //the contact details kept by StoreUserDetails
                    _db.ExecSQL("ALTER TABLE User ADD COLUMN name NVARCHAR NULL");
                    // The name, surname and email columns are added right after the CREATE, so
                    // every User table made here has the three columns that StoreUserDetails and
                    // GetUserDetails use.
                    _db.ExecSQL("ALTER TABLE User ADD COLUMN surname NVARCHAR NULL");
                    _db.ExecSQL("ALTER TABLE User ADD COLUMN email NVARCHAR NULL");

                    //insert the new user
                    sSQL = "INSERT INTO User (imei_nbr,date_registered)" +
                           "VALUES (?,?)";
                    // The timestamp uses the invariant "yyyy-MM-dd HH:mm:ss" form, the text format
                    // used for every stamp in this class. Each field is zero-padded to a fixed
                    // width, so comparing the text in SQL orders stamps by time: "09:05:00" sorts
                    // before "10:00:00".
                    _db.ExecSQL(sSQL, new Java.Lang.Object[] { ImeiNo.ToString(), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) });

                    b_Error = true;
                }
            }
            catch (Exception ex)
            {
                Tools.LogException(ex);
            }
            finally { Tools.Dispose(_db); }

            //return if no error
            return b_Error;
        }

        /// <summary>
        /// This drops the User table, so UserExists returns false after this call and AddUser
        /// registers the device again.
        /// </summary>
        public static bool UndoUserRegistration()
        {
            //variable will be true to indicate no errors.
            bool b_Error = false;
            // Both branches set true, so the call reports success whether or not there was a table
            // to drop. Only an exception gives false.
            SQLiteDatabase _db = null;
            try
            {
                //the sql statement to execute.
                string sSQL = string.Empty;

                //open database or create if it does not exist
                _db = SQLiteDatabase.OpenOrCreateDatabase(Path.Combine(myDocumentsPath, _databaseName), null);

                //make sure table exists.
                if (TableExists(_db, "User") == true)
                {
                    //delete user transaction
                    sSQL = "DROP TABLE User";
                    // Dropping the whole table, not just its rows, also removes the stored name,
                    // surname and email, and AddUser recreates all of the columns.
                    _db.ExecSQL(sSQL);

                    b_Error = true;
                }
                else
                {
                    b_Error = true;
                }
            }
            catch (Exception ex)
            {
                Tools.LogException(ex);
            }
            finally { Tools.Dispose(_db); }

            //return if no error
            return b_Error;
        }
        #endregion

        #region Rate
        /// <summary>
        /// This creates the Rated table and its single row on first use. A first call never writes
        /// the given flag; it asks for the prompt at now plus WsClasses.RateUsPostponeHours()
        /// hours.
        /// </summary>
        public static bool RatedApp(bool rated)
        {
            //variable will be true to indicate no errors.
            bool b_Error = false;
            SQLiteDatabase _db = null;
            try
            {
                //the sql statement to execute.
                string sSQL = string.Empty;

                //open database or create if it does not exist
                _db = SQLiteDatabase.OpenOrCreateDatabase(Path.Combine(myDocumentsPath, _databaseName), null);

                //make sure table exists.
                if (TableExists(_db, "Rated") == true)
                {
                    //this is the sql statement to set up the table.
                    if (rated == true)
                    {
                        // Only IsShow changes and DateToShow is left alone. MustShowRateDialog
                        // needs IsShow = 1, so the prompt stays off until a later RatedApp(false)
                        // turns it back on.
                        sSQL = "UPDATE Rated set IsShow = 0";
                    }
                    else
                    {
                        // Declining postpones the prompt by WsClasses.RateUsPostponeDays() days
                        // from now rather than from the stored date, and keeps it asked for.
                        sSQL = "UPDATE Rated set IsShow = 1, DateToShow = '" + DateTime.Now.AddDays(WsClasses.RateUsPostponeDays()).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
                    }

                    //execute the SQL no return expected use ExecSQL()
                    _db.ExecSQL(sSQL);

                    b_Error = true;
                }
                else
                {
                    //this is the sql statement to set up the table.
                    sSQL = "CREATE TABLE Rated( " +
                           "IsShow NVARCHAR  NULL, " +
                           "DateToShow datetime ); ";

                    //execute the SQL no return expected use ExecSQL()
                    _db.ExecSQL(sSQL);

                    //insert id to table
                    sSQL = "INSERT INTO Rated (IsShow,DateToShow)" +
                           "VALUES (1,'" + DateTime.Now.AddHours(WsClasses.RateUsPostponeHours()).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "')";
                    // The first row gets IsShow 1 and a date RateUsPostponeHours() hours ahead. If
                    // that returns 24, a table created at 10:00:00 makes the prompt due at
                    // 10:00:00 the next day.
                    _db.ExecSQL(sSQL);

                    b_Error = true;
                }
            }
            catch (Exception ex)
            {
                Tools.LogException(ex);
            }
            finally { Tools.Dispose(_db); }

            //return if no error
            return b_Error;
        }

        /// <summary>
        /// Tells whether the rate prompt is due: true when a Rated row has IsShow = 1 and a
        /// DateToShow at or before now. The very first call finds no table, lets RatedApp(false)
        /// create it with a future date, and returns false.
        /// </summary>
        public static bool MustShowRateDialog()
        {
            //variable will be true to indicate no errors.
            bool b_Error = false;
            SQLiteDatabase _db = null;
            ICursor cursor = null;
            try
            {
                //open database or create if it does not exist
                _db = SQLiteDatabase.OpenOrCreateDatabase(Path.Combine(myDocumentsPath, _databaseName), null);

                //make sure table exists.
                if (TableExists(_db, "Rated") == true)
                {
                    // The <= makes a row due at exactly its stored second. The current time is
                    // pasted into the SQL text in the same fixed-width format as the stored value,
                    // so the text comparison works as a time comparison.
                    string sSQL = "SELECT * FROM Rated WHERE IsShow = 1 AND DateToShow <='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
                    cursor = _db.RawQuery(sSQL, null);
                    // Only Count decides the answer, so the MoveToFirst result is not needed.
                    cursor.MoveToFirst();
                    if (cursor.Count > 0)
                    {
                        b_Error = true;
                    }
                }
                else
                {
                    // RatedApp opens its own handle while _db is still open here. It creates the
                    // table and its first row, and this call still returns false.
                    RatedApp(false);
                }
            }
            catch (Exception ex)
            {
                Tools.LogException(ex);
            }
            finally
            {
                Tools.Dispose(_db);
                Tools.Dispose(cursor);
            }

            //return if no error
            return b_Error;
        }
        #endregion

        #region Advert        
        /// <summary>
        /// Allows an advert when WsClasses.ShowAdvert() is true and none was allowed in the last
        /// WsClasses.ShowAdvertAfterMinutes() minutes. The first call creates the table and allows one.
        /// </summary>
        public static bool ShowAdvert()
        {
            // Starts false, so a disabled advert setting and an exception both mean no advert.
            bool b_Error = false;
            SQLiteDatabase db = null;
            ICursor cursor = null;
            try
            {
                // When WsClasses.ShowAdvert() is false the database is not opened at all and the
                // stored timer is left as it is.
                if (WsClasses.ShowAdvert())
                {
                    // Both stamps are built before the query. sNext is written only when an advert
                    // is allowed, so a refused call does not push the next slot further out.
                    string sNow = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                    string sNext = DateTime.Now.AddMinutes(WsClasses.ShowAdvertAfterMinutes()).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

                    db = SQLiteDatabase.OpenOrCreateDatabase(Path.Combine(myDocumentsPath, _databaseName), null);

                    if (TableExists(db, "ShowAdvertTime") == true)
                    {
                        // The comparison is strict. With ShowAdvertAfterMinutes() at 30, an advert
                        // allowed at 10:00:00 stores 10:30:00. A call at 10:20:00 is refused, one
                        // at exactly 10:30:00 is also refused, and one at 10:30:01 is allowed.
                        cursor = db.RawQuery("SELECT * FROM ShowAdvertTime WHERE NextTimeToShowAdvert < ?", new string[] { sNow });
                        cursor.MoveToFirst();
                        if (cursor.Count > 0)
                        {
                            b_Error = true;
                            // The UPDATE has no WHERE. This table only ever gets the one row
                            // inserted when it is created, so the UPDATE moves that single timer
                            // forward.
                            db.ExecSQL("UPDATE ShowAdvertTime SET NextTimeToShowAdvert = ?", new Java.Lang.Object[] { sNext });
                        }
                    }
                    else
                    {
                        db.ExecSQL("CREATE TABLE ShowAdvertTime( NextTimeToShowAdvert datetime ); ");
                        db.ExecSQL("INSERT INTO ShowAdvertTime (NextTimeToShowAdvert) VALUES (?)", new Java.Lang.Object[] { sNext });
                        // First use creates the timer, schedules the next slot and allows an
                        // advert straight away.
                        b_Error = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Tools.LogException(ex);
            }
            finally
            {
                Tools.Dispose(db);
                Tools.Dispose(cursor);
            }

            return b_Error;
        }
        #endregion

        #region Speedometer 
        /// <summary>
        /// Store Speed history
        /// </summary>
        /// <param name="deviceNo"></param>
        /// <param name="gpsLongitude"></param>
        /// <param name="gpsLatitude"></param>
        /// <param name="speedKmh"></param>
        /// <param name="speedMph"></param>
        /// <param name="isManual"></param>
        public static bool StoreSpeed(string deviceNo, string gpsLongitude, string gpsLatitude, string speedKmh, string speedMph, bool isManual)
        {
            SQLiteDatabase db = null;
            ICursor cursor = null;
            string sSQL = string.Empty;
            bool b_Error = false;
            try
            {
                //open database or create if it does not exist
                db = SQLiteDatabase.OpenOrCreateDatabase(Path.Combine(myDocumentsPath, _databaseName), null);

                //make sure table exists.
                if (TableExists(db, "SpeedHistory") == true)
                {
                    //this is the sql statement to set up the table.
                    sSQL = "INSERT INTO SpeedHistory (device_id,gps_longitude,gps_latitude,speed_kmh,speed_mph,date_created)" +
                           "VALUES (?,?,?,?,?,?)";

                    //execute the SQL no return expected use ExecSQL()
                    db.ExecSQL(sSQL, new Java.Lang.Object[] { deviceNo, gpsLongitude, gpsLatitude, speedKmh, speedMph, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) });
                    b_Error = true;
                }
                else
                {
                    //this is the sql statement to set up the table.
                    sSQL = "CREATE TABLE SpeedHistory( " +
                           "device_id NVARCHAR  NULL, " +
                           "gps_longitude NVARCHAR  NULL, " +
                           "gps_latitude NVARCHAR  NULL, " +
                           "speed_kmh NVARCHAR  NULL, " +
                           "speed_mph NVARCHAR  NULL, " +
                           "date_created datetime ); ";

                    //execute the SQL no return expected use ExecSQL()
                    db.ExecSQL(sSQL);

                    //insert id to table
                    sSQL = "INSERT INTO SpeedHistory (device_id,gps_longitude,gps_latitude,speed_kmh,speed_mph,date_created)" +
                           "VALUES (?,?,?,?,?,?)";
                    // On first use the table is created and then gets the same insert as the other
                    // branch, so the reading passed in is kept either way. Speeds and coordinates
                    // are stored as the strings passed in.
                    db.ExecSQL(sSQL, new Java.Lang.Object[] { deviceNo, gpsLongitude, gpsLatitude, speedKmh, speedMph, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) });
                    // Both branches set true once the row is written. The SubmitSpeedHistory call
                    // that follows either branch opens a second handle while db is still open, and
                    // its result is not used, so the value returned here covers only the insert.
                    b_Error = true;
                }

                //submit online will be stored here and either be submitted now or when next online
                SubmitSpeedHistory(isManual, deviceNo);
            }
            catch (Exception ex)
            {
                Tools.LogException(ex);
            }
            finally
            {
                Tools.Dispose(db);
                Tools.Dispose(cursor);
            }

            //return if no error
            return b_Error;
        }

        /// <summary>
        /// Submit online
        /// </summary>
        /// <param name="isManual"></param>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        public static bool SubmitSpeedHistory(bool isManual, string deviceId)
        {
            bool b_Error = false;
            SQLiteDatabase db = null;
            ICursor cursor = null;
            string sSQL = string.Empty;
            try
            {
                //open database or create if it does not exist
                db = SQLiteDatabase.OpenOrCreateDatabase(Path.Combine(myDocumentsPath, _databaseName), null);

                //make sure table exists.
                if (TableExists(db, "SpeedHistory") == true)
                {
                    //check if we have any failed transactions and resend
                    string sCutoff = DateTime.Now.AddHours(WsClasses.SubmitSpeedHistoryOlderThanXHours()).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                    // The cutoff is now plus SubmitSpeedHistoryOlderThanXHours() hours. If that
                    // returns -1, a run at 10:00:00 selects rows stamped before 09:00:00 and
                    // leaves the last hour of readings queued for a later run.
                    sSQL = "SELECT * FROM SpeedHistory where date_created <'" + sCutoff + "'";
                    cursor = db.RawQuery(sSQL, null);
                    List<WsClasses.SpeedHistoryInput> oArrSpeedHistoryInput = new List<WsClasses.SpeedHistoryInput>();
                    cursor.MoveToFirst();
                    // With no rows past the cutoff, nothing is sent and no trimming runs, however
                    // many newer rows are queued.
                    if (cursor.Count > 0)
                    {
                        string sToken = string.Empty;
                        // IsServiceUp fills sToken, which becomes the credential for the POST.
                        // When either check fails, the rows stay in the table and the offline
                        // branch below runs instead.
                        if (Tools.IsInternetAvailable() && Tools.IsServiceUp(ref sToken, deviceId))
                        {
                            //looping through all failed transactions
                            do
                            {
                                //send failed speed transaction
                                oArrSpeedHistoryInput.Add(new WsClasses.SpeedHistoryInput
                                {
                                    device_id = cursor.GetString(cursor.GetColumnIndex("device_id")),
                                    gps_longitude = cursor.GetString(cursor.GetColumnIndex("gps_longitude")),
                                    gps_latitude = cursor.GetString(cursor.GetColumnIndex("gps_latitude")),
                                    speed_kmh = cursor.GetString(cursor.GetColumnIndex("speed_kmh")),
                                    speed_mph = cursor.GetString(cursor.GetColumnIndex("speed_mph")),
                                    transaction_type = Convert.ToInt32(isManual).ToString(),
                                    date_created = cursor.GetString(cursor.GetColumnIndex("date_created"))
                                });

                            } while (cursor.MoveToNext());

                            //Sql executed successfully now send call to webservice
                            using (var client = new HttpClient())
                            {
                                // All selected rows go out in one POST as a JSON array.
                                // transaction_type comes from the isManual argument, not from the
                                // row, so every row in a batch carries the same value: "1" for
                                // true and "0" for false.
                                client.DefaultRequestHeaders.Accept.Clear();
                                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                                // The Authorization header uses the scheme SpeedKop with the token
                                // from IsServiceUp.
                                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("SpeedKop", sToken);//sToken

                                var oStringContent = new StringContent(JsonConvert.SerializeObject(oArrSpeedHistoryInput), UTF8Encoding.UTF8, "application/json");

                                //setup client
                                HttpResponseMessage oResponseMessage = client.PostAsync(WsClasses.GetWsLink() + "SpeedHistory", oStringContent).Result;
                                // The reply is awaited through .Result, which blocks the calling
                                // thread until the service answers. Removing the double quotes
                                // turns a JSON string reply "True" into True for the exact,
                                // case-sensitive match below.
                                string results = oResponseMessage.Content.ReadAsStringAsync().Result.Replace("\"", string.Empty);
                                if (results == "True")
                                {
                                    // The cutoff of the SELECT is reused, so only the rows sent are
                                    // deleted, and only after the service has accepted the batch.
                                    sSQL = "DELETE FROM SpeedHistory where date_created <'" + sCutoff + "'";
                                    db.ExecSQL(sSQL);
                                }
                                else
                                {
                                    // Any other reply is logged with WsClasses.device_id rather
                                    // than the deviceId argument. The queue is then trimmed by age
                                    // instead of by what was sent.
                                    Tools.LogException(new Exception("device_id failed to submit : " + WsClasses.device_id));
                                    //remove old transactions that could not be submitted. Should not fill storage.
                                    sSQL = "DELETE FROM SpeedHistory where date(date_created) <'" + DateTime.Now.AddDays(WsClasses.DeleteSpeedHistoryOlderThanXDaysIfFailedToSend()).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "'";
                                    // date() keeps only the yyyy-MM-dd part of the stored stamp,
                                    // so the cut is by whole day. If
                                    // DeleteSpeedHistoryOlderThanXDaysIfFailedToSend() returns -3,
                                    // a run on day D deletes rows dated before D-3 and keeps those
                                    // from D-3 through D.
                                    db.ExecSQL(sSQL);
                                }

                                //clean up
                                if (client != null)
                                {
                                    client.Dispose();
                                }
                                if (oResponseMessage != null)
                                {
                                    oResponseMessage.Dispose();
                                }
                            }
                        }
                        else
                        {
                            // The first cursor is released before it is replaced; the second one
                            // is released in the finally block.
                            sSQL = "SELECT * FROM SpeedHistory";
                            Tools.Dispose(cursor);
                            cursor = db.RawQuery(sSQL, null);
                            cursor.MoveToFirst();
                            // Offline trimming waits until more than 100 rows are queued in total,
                            // not only those past the send cutoff, so a short offline spell loses
                            // no readings. At 101 rows the same day-based delete as above runs.
                            if (cursor.Count > 100)
                            {
                                //remove old transactions that could not be submitted. Should not fill storage.
                                sSQL = "DELETE FROM SpeedHistory where date(date_created) <'" + DateTime.Now.AddDays(WsClasses.DeleteSpeedHistoryOlderThanXDaysIfFailedToSend()).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "'";
                                db.ExecSQL(sSQL);
                            }
                        }
                    }
                }
                else
                {
                    // This is the only path that returns true. A run that sends, trims or does
                    // nothing on an existing table returns false.
                    b_Error = true;
                }
            }
            catch (Exception ex)
            {
                // A failed POST surfaces here as an exception from .Result. The DELETE after it
                // has not run, so the rows stay queued for the next attempt.
                Tools.LogException(ex);
            }
            finally
            {
                Tools.Dispose(db);
                Tools.Dispose(cursor);
            }

            //return if no error
            return b_Error;
        }

        public static bool StoreFailedReportIncidents(string deviceID, string gpsLongitude, string gpsLatitude, string speedKmh, string speedMph, string noPlate, string comments, string dateReported)
        {
            SQLiteDatabase db = null;
            ICursor cursor = null;
            string sSQL = string.Empty;
            bool b_Error = false;
            try
            {
                //open database or create if it does not exist
                db = SQLiteDatabase.OpenOrCreateDatabase(Path.Combine(myDocumentsPath, _databaseName), null);

                //make sure table exists.
                if (TableExists(db, "ReportedIncidents") == true)
                {
                    // Single quotes are removed from noPlate and comments before binding, so
                    // stored text can differ from the input. A null noPlate or comments makes
                    // Replace throw, and the catch logs that and returns false. date_created is
                    // the time of this call.
                    sSQL = "INSERT INTO ReportedIncidents (device_id,gps_longitude,gps_latitude,speed_kmh,speed_mph,no_plate,comments,date_created)" +
                           "VALUES (?,?,?,?,?,?,?,?)";

                    //execute the SQL no return expected use ExecSQL()
                    db.ExecSQL(sSQL, new Java.Lang.Object[] { deviceID, gpsLongitude, gpsLatitude, speedKmh, speedMph, noPlate.Replace("'", string.Empty), comments.Replace("'", string.Empty), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) });
                    b_Error = true;
                }
                else
                {
                    //this is the sql statement to set up the table.
                    sSQL = "CREATE TABLE ReportedIncidents( " +
                           "device_id NVARCHAR  NULL, " +
                           "gps_longitude NVARCHAR  NULL, " +
                           "gps_latitude NVARCHAR  NULL, " +
                           "speed_kmh NVARCHAR  NULL, " +
                           "speed_mph NVARCHAR  NULL, " +
                           "no_plate NVARCHAR  NULL, " +
                           "comments NVARCHAR  NULL, " +
                           "date_created datetime ); ";

                    //execute the SQL no return expected use ExecSQL()
                    db.ExecSQL(sSQL);

                    //insert id to table
                    sSQL = "INSERT INTO ReportedIncidents (device_id,gps_longitude,gps_latitude,speed_kmh,speed_mph,no_plate,comments,date_created)" +
                           "VALUES (?,?,?,?,?,?,?,?)";
                    db.ExecSQL(sSQL, new Java.Lang.Object[] { deviceID, gpsLongitude, gpsLatitude, speedKmh, speedMph, noPlate.Replace("'", string.Empty), comments.Replace("'", string.Empty), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) });
                    b_Error = true;
                }

            }
            catch (Exception ex)
            {
                // Any failure, including a null field, leaves nothing queued and returns false.
                Tools.LogException(ex);
            }
            finally
            {
                Tools.Dispose(db);
                Tools.Dispose(cursor);
            }

            //return if no error
            return b_Error;
        }

        /// <summary>
        /// Queues one contact message in ContactUs, creating the table on first use, for
        /// SubmitContactUs to post later. Quotes are removed from message, name and surname, but
        /// email is stored as given. A null in any of the three stripped values throws inside
        /// Replace and returns false.
        /// </summary>
        public static bool StoreFailedContactUs(string deviceID, string email, string message, string name, string surname)
        {
            SQLiteDatabase db = null;
            ICursor cursor = null;
            string sSQL = string.Empty;
            bool b_Error = false;
            try
            {
                //open database or create if it does not exist
                db = SQLiteDatabase.OpenOrCreateDatabase(Path.Combine(myDocumentsPath, _databaseName), null);

                //make sure table exists.
                if (TableExists(db, "ContactUs") == true)
                {
                    sSQL = "INSERT INTO ContactUs (device_id,email,message,name,surname,date_created)" +
                           "VALUES (?,?,?,?,?,?)";

                    //execute the SQL no return expected use ExecSQL()
                    db.ExecSQL(sSQL, new Java.Lang.Object[] { deviceID, email, message.Replace("'", string.Empty), name.Replace("'", string.Empty), surname.Replace("'", string.Empty), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) });
                    b_Error = true;
                }
                else
                {
                    //this is the sql statement to set up the table.
                    sSQL = "CREATE TABLE ContactUs( " +
                           "device_id NVARCHAR  NULL, " +
                           "email NVARCHAR  NULL, " +
                           "message NVARCHAR  NULL, " +
                           "name NVARCHAR  NULL, " +
                           "surname NVARCHAR  NULL, " +
                           "date_created datetime ); ";

                    //execute the SQL no return expected use ExecSQL()
                    db.ExecSQL(sSQL);

                    //insert id to table
                    sSQL = "INSERT INTO ContactUs (device_id,email,message,name,surname,date_created)" +
                           "VALUES (?,?,?,?,?,?)";
                    db.ExecSQL(sSQL, new Java.Lang.Object[] { deviceID, email, message.Replace("'", string.Empty), name.Replace("'", string.Empty), surname.Replace("'", string.Empty), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) });
                    b_Error = true;
                }

            }
            catch (Exception ex)
            {
                Tools.LogException(ex);
            }
            finally
            {
                Tools.Dispose(db);
                Tools.Dispose(cursor);
            }

            //return if no error
            return b_Error;
        }

        /// <summary>
        /// Posts each queued ContactUs row on its own, using the handle the caller passes in and
        /// never closing it. Every path without an exception returns true, including an empty or
        /// missing table, so the result does not tell whether anything was sent.
        /// </summary>
        public static bool SubmitContactUs(SQLiteDatabase db, string deviceId)
        {
            string sSQL = string.Empty;
            bool b_Error = false;
            ICursor cursor = null;
            try
            {
                //make sure table exists.
                if (TableExists(db, "ContactUs") == true)
                {
                    //check if we have any failed transactions and resend
                    sSQL = "SELECT * FROM ContactUs";
                    // Every queued row is selected, with no age limit, so all pending messages are
                    // tried on each run.
                    cursor = db.RawQuery(sSQL, null);
                    cursor.MoveToFirst();
                    if (cursor.Count > 0)
                    {
                        string sToken = string.Empty;
                        // When offline or the service check fails, nothing is posted and the queue
                        // is only trimmed below.
                        if (Tools.IsInternetAvailable() && Tools.IsServiceUp(ref sToken, deviceId))
                        {
                            //SQL executed successfully now send call to webservice
                            using (var client = new HttpClient())
                            {
                                client.DefaultRequestHeaders.Accept.Clear();
                                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("SpeedKop", sToken);//sToken

                                //looping through all failed transactions
                                do
                                {
                                    //send failed speed transaction
                                    var oStringContent = new StringContent(JsonConvert.SerializeObject(new WsClasses.ContactUsInput
                                    {
                                        device_id = cursor.GetString(cursor.GetColumnIndex("device_id")),
                                        email = cursor.GetString(cursor.GetColumnIndex("email")),
                                        message = cursor.GetString(cursor.GetColumnIndex("message")),
                                        name = cursor.GetString(cursor.GetColumnIndex("name")),
                                        surname = cursor.GetString(cursor.GetColumnIndex("surname")),
                                        date_reported = cursor.GetString(cursor.GetColumnIndex("date_created"))
                                    }), UTF8Encoding.UTF8, "application/json");

                                    //setup client
                                    HttpResponseMessage oResponseMessage = client.PostAsync(WsClasses.GetWsLink() + "ContactUs", oStringContent).Result;
                                    // Only a row the service accepted leaves the queue.
                                    string results = oResponseMessage.Content.ReadAsStringAsync().Result.Replace("\"", string.Empty);
                                    // The reply must equal "Success!" exactly once quotes are
                                    // removed. The delete targets one rowid found by matching
                                    // device_id, message and date_created with IS, which also
                                    // matches NULLs. Because of LIMIT 1, two identical queued rows
                                    // are cleared one per accepted POST.
                                    if (results == "Success!")
                                        db.ExecSQL("DELETE FROM ContactUs WHERE rowid = (SELECT rowid FROM ContactUs WHERE device_id IS ? AND message IS ? AND date_created IS ? LIMIT 1)", new Java.Lang.Object[] { cursor.GetString(cursor.GetColumnIndex("device_id")), cursor.GetString(cursor.GetColumnIndex("message")), cursor.GetString(cursor.GetColumnIndex("date_created")) });

                                    //clean up
                                    if (oResponseMessage != null)
                                    {
                                        // After each reply is released the thread sleeps 5
                                        // seconds, the last row included. Three queued messages
                                        // keep the caller blocked for at least 15 seconds plus
                                        // three round trips.
                                        oResponseMessage.Dispose();
                                    }
                                    //pause 5 sec before processing again
                                    System.Threading.Thread.Sleep(5000);

                                } while (cursor.MoveToNext());//looping through all failed transactions

                                //clean up
                                if (client != null)
                                {
                                    client.Dispose();
                                }
                            }

                            b_Error = true;
                        }
                        else
                        {
                            sSQL = "SELECT * FROM ContactUs";
                            Tools.Dispose(cursor);
                            cursor = db.RawQuery(sSQL, null);
                            cursor.MoveToFirst();
                            // Rows are trimmed only once more than 100 are queued. Then date()
                            // compares whole days against now minus five days: on day D, rows
                            // dated D-6 and earlier go, and D-5 onward stays.
                            if (cursor.Count > 100)
                            {
                                //remove transaction if 5 days old and could not submit. Should not fill storage.
                                sSQL = "DELETE FROM ContactUs where date(date_created) <'" + DateTime.Now.AddDays(-5).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "'";
                                db.ExecSQL(sSQL);
                            }

                            b_Error = true;
                        }
                    }
                    else
                    {
                        b_Error = true;
                    }
                }
                else
                {
                    b_Error = true;
                }
            }
            catch (Exception ex)
            {
                // A failed POST or delete ends the loop here. Rows already deleted stay deleted
                // and the rest remain queued, but the method returns false.
                Tools.LogException(ex);
            }
            finally
            {
                // Only the cursor is released; db belongs to the caller.
                Tools.Dispose(cursor);
            }

            //return if no error
            return b_Error;
        }

        /// <summary>
        /// This works the same way as SubmitContactUs but on ReportedIncidents: one POST per row, a
        /// 5 second pause, and each accepted row removed. The caller owns db.
        /// </summary>
        public static bool SubmitReportIncidents(SQLiteDatabase db, string deviceId)
        {
            string sSQL = string.Empty;
            bool b_Error = false;
            ICursor cursor = null;
            try
            {
                //make sure table exists.
                if (TableExists(db, "ReportedIncidents") == true)
                {
                    //check if we have any failed transactions and resend
                    sSQL = "SELECT * FROM ReportedIncidents";
                    // All queued incident rows are read, whatever their age.
                    cursor = db.RawQuery(sSQL, null);
                    cursor.MoveToFirst();
                    if (cursor.Count > 0)
                    {
                        string sToken = string.Empty;
                        // The same connectivity and service checks as in SubmitContactUs decide
                        // between posting and trimming.
                        if (Tools.IsInternetAvailable() && Tools.IsServiceUp(ref sToken, deviceId))
                        {
                            //SQL executed successfully now send call to webservice
                            using (var client = new HttpClient())
                            {
                                client.DefaultRequestHeaders.Accept.Clear();
                                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("SpeedKop", sToken);//sToken

                                //looping through all failed transactions
                                do
                                {
                                    //send failed speed transaction
                                    var oStringContent = new StringContent(JsonConvert.SerializeObject(new WsClasses.ReportIncidentInput
                                    {
                                        device_id = cursor.GetString(cursor.GetColumnIndex("device_id")),
                                        gps_longitude = cursor.GetString(cursor.GetColumnIndex("gps_longitude")),
                                        gps_latitude = cursor.GetString(cursor.GetColumnIndex("gps_latitude")),
                                        speed_kmh = cursor.GetString(cursor.GetColumnIndex("speed_kmh")),
                                        speed_mph = cursor.GetString(cursor.GetColumnIndex("speed_mph")),
                                        no_plate = cursor.GetString(cursor.GetColumnIndex("no_plate")),
                                        comments = cursor.GetString(cursor.GetColumnIndex("comments")),
                                        date_created = cursor.GetString(cursor.GetColumnIndex("date_created"))
                                    }), UTF8Encoding.UTF8, "application/json");

                                    //setup client
                                    HttpResponseMessage oResponseMessage = client.PostAsync(WsClasses.GetWsLink() + "ReportIncident", oStringContent).Result;
                                    // As in SubmitContactUs, only a row the service accepted leaves the queue.
                                    string results = oResponseMessage.Content.ReadAsStringAsync().Result.Replace("\"", string.Empty);
                                    // The accepted reply here is lower-case "true". The row
                                    // removed is the first one whose device_id, no_plate, comments
                                    // and date_created match with IS, so NULL values still match.
                                    if (results == "true")
                                        db.ExecSQL("DELETE FROM ReportedIncidents WHERE rowid = (SELECT rowid FROM ReportedIncidents WHERE device_id IS ? AND no_plate IS ? AND comments IS ? AND date_created IS ? LIMIT 1)", new Java.Lang.Object[] { cursor.GetString(cursor.GetColumnIndex("device_id")), cursor.GetString(cursor.GetColumnIndex("no_plate")), cursor.GetString(cursor.GetColumnIndex("comments")), cursor.GetString(cursor.GetColumnIndex("date_created")) });

                                    //clean up
                                    if (oResponseMessage != null)
                                    {
                                        oResponseMessage.Dispose();
                                    }
                                    //pause 5 sec before processing again
                                    System.Threading.Thread.Sleep(5000);

                                } while (cursor.MoveToNext());//looping through all failed transactions

                                //clean up
                                if (client != null)
                                {
                                    client.Dispose();
                                }
                            }

                            b_Error = true;
                        }
                        else
                        {
                            sSQL = "SELECT * FROM ReportedIncidents";
                            Tools.Dispose(cursor);
                            cursor = db.RawQuery(sSQL, null);
                            cursor.MoveToFirst();
                            // Offline trimming follows SubmitContactUs: nothing is removed until
                            // more than 100 rows are queued, and then only rows dated before now
                            // minus five days.
                            if (cursor.Count > 100)
                            {
                                //remove transaction if 5 days old and could not submit. Should not fill storage.
                                sSQL = "DELETE FROM ReportedIncidents where date(date_created) <'" + DateTime.Now.AddDays(-5).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "'";
                                db.ExecSQL(sSQL);
                            }

                            b_Error = true;
                        }
                    }
                    else
                    {
                        b_Error = true;
                    }
                }
                else
                {
                    b_Error = true;
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop with the unsent rows still queued and the result
                // false.
                Tools.LogException(ex);
            }
            finally
            {
                // db is not released here because ReSubmitFailedTransactions owns it.
                Tools.Dispose(cursor);
            }

            //return if no error
            return b_Error;
        }

        /// <summary>
        /// This is fired every now and then to ensure no transactions was left behind.
        /// </summary>
        /// <param name="deviceId"></param>
        public static void ReSubmitFailedTransactions(string deviceId)
        {
            SQLiteDatabase db = null;

            string sSQl = string.Empty;

            try
            {
                // One handle is opened here and lent to the contact and incident submitters.
                // SubmitSpeedHistory opens a second handle of its own, so two handles to the file
                // are open while it runs.
                db = SQLiteDatabase.OpenOrCreateDatabase(Path.Combine(myDocumentsPath, _databaseName), null);

                //submit contact us
                //Report Incidents
                //speed transaction
                SubmitContactUs(db, deviceId);
                // Each submitter catches and logs its own exceptions and its result is ignored, so
                // a failure in one does not stop the next. Each queued contact or incident row
                // adds a 5 second pause, so this call can block for a long time.
                SubmitReportIncidents(db, deviceId);
                // Passing true as isManual tags every resent speed row with transaction_type "1".
                SubmitSpeedHistory(true, deviceId);
            }
            catch (Exception ex)
            {
                Tools.LogException(ex);
            }
            finally
            {
                // The shared handle is closed only after all three submitters have finished with
                // it.
                Tools.Dispose(db);
            }
        }
        #endregion

        #region User Details
        /// <summary>
        /// The UPDATE has no WHERE, so every User row gets these values. AddUser adds the name,
        /// surname and email columns when it creates the table.
        /// </summary>
        public static bool StoreUserDetails(string name, string surname, string email)
        {
            //variable will be true to indicate no errors.
            bool b_Error = false;
            SQLiteDatabase db = null;
            try
            {
                //the sql statement to execute.
                string sSQL = string.Empty;

                //open database or create if it does not exist
                db = SQLiteDatabase.OpenOrCreateDatabase(Path.Combine(myDocumentsPath, _databaseName), null);

                //make sure table exists.
                if (TableExists(db, "User") == true)
                {
                    //insert the new user
                    sSQL = "UPDATE User set name = ?" +
                           ", surname = ?" +
                           ", email = ?";
                    // If User does not exist nothing is written and false is returned. After
                    // UndoUserRegistration the details are gone until AddUser recreates the table
                    // and this method runs again.
                    db.ExecSQL(sSQL, new Java.Lang.Object[] { name, surname, email });

                    b_Error = true;
                }
            }
            catch (Exception ex)
            {
                Tools.LogException(ex);
            }
            finally { Tools.Dispose(db); }

            //return if no error
            return b_Error;
        }

        /// <summary>
        /// Holds the three contact fields that GetUserDetails reads from the User row. Any of them
        /// can be null, since the columns allow NULL and AddUser leaves them empty.
        /// </summary>
        public class UserDetails
        {
            private string _name;
            public string name
            {
                get { return _name; }
                set { _name = value; }
            }

            private string _surname;
            public string surname
            {
                get { return _surname; }
                set { _surname = value; }
            }

            private string _email;
            public string email
            {
                get { return _email; }
                set { _email = value; }
            }
        }
        /// <summary>
        /// Returns null when the User table is missing or opening the database fails. Otherwise it
        /// returns the first row's name, surname and email, which stay null until StoreUserDetails
        /// fills them.
        /// </summary>
        public static UserDetails GetUserDetails()
        {
            UserDetails oUserDetails = null;
            SQLiteDatabase db = null;
            ICursor cursor = null;
            try
            {
                db = SQLiteDatabase.OpenOrCreateDatabase(Path.Combine(myDocumentsPath, _databaseName), null);
                if (TableExists(db, "User") == true)
                {
                    string sSQL = "SELECT * FROM User";
                    cursor = db.RawQuery(sSQL, null);
                    cursor.MoveToFirst();

                    // The object exists before the reads. If User has no rows, the first GetString
                    // throws, the catch logs it, and an object with null fields is returned
                    // instead of null.
                    oUserDetails = new UserDetails();
                    oUserDetails.name = cursor.GetString(cursor.GetColumnIndex("name"));
                    oUserDetails.surname = cursor.GetString(cursor.GetColumnIndex("surname"));
                    oUserDetails.email = cursor.GetString(cursor.GetColumnIndex("email"));
                }
            }
            catch (Exception ex)
            {
                Tools.LogException(ex);
            }
            finally
            {
                Tools.Dispose(db);
                Tools.Dispose(cursor);
            }

            return oUserDetails;
        }
        #endregion

        #region Common Settings
        /// <summary>
        /// Stores the chosen unit letter in the single Config row. The first call creates Config
        /// and inserts the row; later calls overwrite unitType on every row, which is that one row.
        /// </summary>
        public static bool ChooseUnit(string UnitLetter)
        {
            SQLiteDatabase db = null;
            ICursor cursor = null;
            bool b_Error = false;
            try
            {
                //the sql statement to execute.
                string sSQL = string.Empty;

                //open database or create if it does not exist
                db = SQLiteDatabase.OpenOrCreateDatabase(Path.Combine(myDocumentsPath, _databaseName), null);

                //make sure table exists.
                if (TableExists(db, "Config") == true)
                {
                    // The UPDATE has no WHERE and relies on the creating branch below having
                    // inserted exactly one row.
                    sSQL = "UPDATE Config set unitType = ?";

                    //execute the SQL no return expected use ExecSQL()
                    db.ExecSQL(sSQL, new Java.Lang.Object[] { UnitLetter });

                    b_Error = true;
                }
                else
                {
                    //this is the sql statement to set up the table.
                    sSQL = "CREATE TABLE Config( " +
                           "unitType NVARCHAR  NULL); ";

                    //execute the SQL no return expected use ExecSQL()
                    db.ExecSQL(sSQL);

                    //insert id to table
                    sSQL = "INSERT INTO Config (unitType)" +
                           "VALUES (?)";
                    db.ExecSQL(sSQL, new Java.Lang.Object[] { UnitLetter });
                    b_Error = true;
                }
            }
            catch (Exception ex)
            {
                Tools.LogException(ex);
            }
            finally
            {
                Tools.Dispose(db);
                Tools.Dispose(cursor);
            }

            //return if no error
            return b_Error;
        }

        public static string GetUnitType()
        {
            // "M" is returned whenever Config does not exist yet or reading it fails, so another
            // letter comes back only after ChooseUnit has run once.
            string sRes = "M";
            SQLiteDatabase db = null;
            ICursor cursor = null;
            try
            {
                string sSQL = string.Empty;
                db = SQLiteDatabase.OpenOrCreateDatabase(Path.Combine(myDocumentsPath, _databaseName), null);
                if (TableExists(db, "Config") == true)
                {
                    sSQL = "SELECT * FROM Config";
                    cursor = db.RawQuery(sSQL, null);
                    cursor.MoveToFirst();
                    // Only the first row is read. ChooseUnit keeps a single row, so it holds the
                    // latest letter chosen.
                    sRes = cursor.GetString(cursor.GetColumnIndex("unitType"));
                }
            }
            catch (Exception ex)
            {
                Tools.LogException(ex);
            }
            finally
            {
                Tools.Dispose(db);
                Tools.Dispose(cursor);
            }

            return sRes;
        }

        /// <summary>
        /// Adds or edits a row in Incidents, the list that GetReportIncidentDetails reads back.
        /// RefNo defaults to 0, and AUTOINCREMENT keys start at 1, so the default always inserts. A
        /// RefNo that matches a row edits only its no_plate and comments, and the device, speed and
        /// position arguments are ignored.
        /// </summary>
        public static bool SaveIncidents(string deviceId, string speedKmh, string speedMph, string gpsLongitude, string gpsLatitude, string noPlate, string comments, int RefNo = 0)
        {
            SQLiteDatabase db = null;
            ICursor cursor = null;
            bool b_Error = false;
            try
            {
                //open database or create if it does not exist
                db = SQLiteDatabase.OpenOrCreateDatabase(Path.Combine(myDocumentsPath, _databaseName), null);

                //make sure table exists.
                if (TableExists(db, "Incidents") == true)
                {
                    // RefNo is an int, so pasting it in yields only digits, for example "RefId =
                    // 7".
                    string sSQL = "SELECT * FROM Incidents WHERE RefId = " + RefNo;
                    cursor = db.RawQuery(sSQL, null);
                    cursor.MoveToFirst();
                    if (cursor.Count > 0)
                    {
                        // The edit keeps the row's original date_created and coordinates, so a
                        // saved incident keeps the time and place it was first recorded.
                        sSQL = "UPDATE Incidents set no_plate = ?, comments = ? where RefId = " + RefNo;
                        db.ExecSQL(sSQL, new Java.Lang.Object[] { noPlate, comments });
                        b_Error = true;
                    }
                    else
                    {
                        sSQL = "INSERT INTO Incidents (device_id,gps_longitude,gps_latitude,speed_kmh,speed_mph,no_plate,comments,date_created)" +
                              "VALUES (?,?,?,?,?,?,?,?)";
                        // A new row is stamped with the time of this call, in the same text format
                        // as the other tables.
                        db.ExecSQL(sSQL, new Java.Lang.Object[] { deviceId, gpsLongitude, gpsLatitude, speedKmh, speedMph, noPlate, comments, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) });
                        b_Error = true;
                    }
                }
                else
                {

                    //this is the sql statement to set up the table.
                    var sSQL = "CREATE TABLE Incidents( " +
                               "RefId INTEGER  PRIMARY KEY AUTOINCREMENT," +
                               "device_id NVARCHAR  NULL, " +
                               "gps_longitude NVARCHAR  NULL, " +
                               "gps_latitude NVARCHAR  NULL, " +
                               "speed_kmh NVARCHAR  NULL, " +
                               "speed_mph NVARCHAR  NULL, " +
                               "no_plate NVARCHAR  NULL, " +
                               "comments NVARCHAR  NULL, " +
                               "date_created datetime ); ";

                    //execute the SQL no return expected use ExecSQL()
                    db.ExecSQL(sSQL);

                    //insert id to table
                    sSQL = "INSERT INTO Incidents (device_id,gps_longitude,gps_latitude,speed_kmh,speed_mph,no_plate,comments,date_created)" +
                          "VALUES (?,?,?,?,?,?,?,?)";
                    // The table is created with RefId as INTEGER PRIMARY KEY AUTOINCREMENT, so
                    // each insert gets a new key and the keys of deleted rows are not given out
                    // again.
                    db.ExecSQL(sSQL, new Java.Lang.Object[] { deviceId, gpsLongitude, gpsLatitude, speedKmh, speedMph, noPlate, comments, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) });
                    b_Error = true;
                }

            }
            catch (Exception ex)
            {
                Tools.LogException(ex);
            }
            finally
            {
                Tools.Dispose(db);
                Tools.Dispose(cursor);
            }

            //return if no error
            return b_Error;
        }

        /// <summary>
        /// Lists every Incidents row in the order SQLite returns them. The list is never null: it
        /// is empty when the table is missing or has no rows, and if a read fails partway the rows
        /// read so far are kept.
        /// </summary>
        public static List<ReportIncidentDetails> GetReportIncidentDetails()
        {
            SQLiteDatabase db = null;
            ICursor cursor = null;
            List<ReportIncidentDetails> items = new List<ReportIncidentDetails>();
            try
            {
                db = SQLiteDatabase.OpenOrCreateDatabase(Path.Combine(myDocumentsPath, _databaseName), null);
                if (TableExists(db, "Incidents") == true)
                {
                    string sSQL = "SELECT * FROM Incidents";
                    cursor = db.RawQuery(sSQL, null);
                    cursor.MoveToFirst();
                    if (cursor.Count > 0)
                    {
                        do
                        {
                            // RefId is INTEGER in the table but is read with GetString, so ref_id
                            // holds its decimal text, such as "12", which can be passed back to
                            // GetReportIncidentDetails(string) or DeleteReportIncident.
                            items.Add(new ReportIncidentDetails
                            {
                                ref_id = cursor.GetString(cursor.GetColumnIndex("RefId")),
                                device_id = cursor.GetString(cursor.GetColumnIndex("device_id")),
                                speed_kmh = cursor.GetString(cursor.GetColumnIndex("speed_kmh")),
                                speed_mph = cursor.GetString(cursor.GetColumnIndex("speed_mph")),
                                gps_longitude = cursor.GetString(cursor.GetColumnIndex("gps_longitude")),
                                gps_latitude = cursor.GetString(cursor.GetColumnIndex("gps_latitude")),
                                no_plate = cursor.GetString(cursor.GetColumnIndex("no_plate")),
                                comments = cursor.GetString(cursor.GetColumnIndex("comments")),
                                date_created = cursor.GetString(cursor.GetColumnIndex("date_created"))
                            });
                        } while (cursor.MoveToNext());
                    }
                }
            }
            catch (Exception ex)
            {
                Tools.LogException(ex);
            }
            finally
            {
                Tools.Dispose(db);
                Tools.Dispose(cursor);
            }

            return items;
        }

        /// <summary>
        /// Carries one Incidents row as strings, the numeric RefId included, between the readers
        /// above and their callers.
        /// </summary>
        public class ReportIncidentDetails
        {
            private string _ref_id;
            public string ref_id
            {
                get { return _ref_id; }
                set { _ref_id = value; }
            }
            private string _device_id;
            public string device_id
            {
                get { return _device_id; }
                set { _device_id = value; }
            }
            private string _speed_kmh;
            public string speed_kmh
            {
                get { return _speed_kmh; }
                set { _speed_kmh = value; }
            }
            private string _speed_mph;
            public string speed_mph
            {
                get { return _speed_mph; }
                set { _speed_mph = value; }
            }
            private string _gps_longitude;
            public string gps_longitude
            {
                get { return _gps_longitude; }
                set { _gps_longitude = value; }
            }
            private string _gps_latitude;
            public string gps_latitude
            {
                get { return _gps_latitude; }
                set { _gps_latitude = value; }
            }
            private string _no_plate;
            public string no_plate
            {
                get { return _no_plate; }
                set { _no_plate = value; }
            }
            private string _comments;
            public string comments
            {
                get { return _comments; }
                set { _comments = value; }
            }
            private string _date_created;
            public string date_created
            {
                get { return _date_created; }
                set { _date_created = value; }
            }
        }

        /// <summary>
        /// Looks up one incident by key and returns null when the table or the row is missing.
        /// gps_longitude and gps_latitude are not copied, so they are null on the returned item
        /// even when they are stored.
        /// </summary>
        public static ReportIncidentDetails GetReportIncidentDetails(string RefId)
        {
            SQLiteDatabase db = null;
            ICursor cursor = null;
            ReportIncidentDetails item = null;
            try
            {
                db = SQLiteDatabase.OpenOrCreateDatabase(Path.Combine(myDocumentsPath, _databaseName), null);
                if (TableExists(db, "Incidents") == true)
                {
                    string sSQL = "SELECT * FROM Incidents WHERE RefId = ?";
                    // The key is bound as text. Because RefId has INTEGER affinity, SQLite
                    // converts a numeric string such as "12" before comparing, so the match works.
                    cursor = db.RawQuery(sSQL, new string[] { RefId });
                    cursor.MoveToFirst();
                    if (cursor.Count > 0)
                    {
                        item = new ReportIncidentDetails
                        {
                            ref_id = cursor.GetString(cursor.GetColumnIndex("RefId")),
                            device_id = cursor.GetString(cursor.GetColumnIndex("device_id")),
                            speed_kmh = cursor.GetString(cursor.GetColumnIndex("speed_kmh")),
                            speed_mph = cursor.GetString(cursor.GetColumnIndex("speed_mph")),
                            no_plate = cursor.GetString(cursor.GetColumnIndex("no_plate")),
                            comments = cursor.GetString(cursor.GetColumnIndex("comments")),
                            date_created = cursor.GetString(cursor.GetColumnIndex("date_created"))
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                Tools.LogException(ex);
            }
            finally
            {
                Tools.Dispose(db);
                Tools.Dispose(cursor);
            }

            return item;
        }

        /// <summary>
        /// Removes one incident by key. The result is true whenever Incidents exists, whether or
        /// not a row had that RefId, and false only for a missing table or an exception.
        /// </summary>
        public static bool DeleteReportIncident(string RefId)
        {
            SQLiteDatabase db = null;
            ICursor cursor = null;
            bool b_Error = false;
            string sSql = string.Empty;
            try
            {
                db = SQLiteDatabase.OpenOrCreateDatabase(Path.Combine(myDocumentsPath, _databaseName), null);
                if (TableExists(db, "Incidents") == true)
                {
                    // The first handle opened above is closed before it is replaced; the second
                    // one is closed in the finally block.
                    Tools.Dispose(db);
                    db = SQLiteDatabase.OpenOrCreateDatabase(Path.Combine(myDocumentsPath, _databaseName), null);
                    sSql = "DELETE FROM Incidents WHERE RefId = ?";
                    // As in the lookup, the text key is compared against the INTEGER column after
                    // SQLite's numeric conversion, and a key with no row deletes nothing.
                    db.ExecSQL(sSql, new Java.Lang.Object[] { RefId });
                    b_Error = true;
                }
            }
            catch (Exception ex)
            {
                Tools.LogException(ex);
            }
            finally
            {
                Tools.Dispose(db);
                Tools.Dispose(cursor);
            }

            //return if no error
            return b_Error;
        }

        /// <summary>
        /// Works as an interval timer for automatic speed capture. True means a capture is due now
        /// and the next one has been scheduled StoreSpeedIntervalAutomatic() milliseconds ahead.
        /// The first call only creates the timer and returns false.
        /// </summary>
        public static bool CaptureSpeedAutomatically()
        {
            bool b_Error = false;
            SQLiteDatabase db = null;
            ICursor cursor = null;
            try
            {
                string sSQL = string.Empty;

                db = SQLiteDatabase.OpenOrCreateDatabase(Path.Combine(myDocumentsPath, _databaseName), null);

                if (TableExists(db, "CaptureSpeedTime") == true)
                {
                    //check whether the next capture time has passed
                    sSQL = "SELECT * FROM CaptureSpeedTime WHERE NextTimeToTakeSpeed < '" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "'";
                    // These stamps carry milliseconds (.fff), unlike the rest of the class, so
                    // intervals under a second still compare correctly. With an interval of 5000,
                    // a capture at 10:00:00.250 stores 10:00:05.250, and calls up to and including
                    // that instant return false.
                    cursor = db.RawQuery(sSQL, null);
                    cursor.MoveToFirst();
                    if (cursor.Count > 0)
                    {
                        b_Error = true;

                        //update to next speed in future
                        sSQL = "UPDATE CaptureSpeedTime SET NextTimeToTakeSpeed = '" + DateTime.Now.AddMilliseconds(WsClasses.StoreSpeedIntervalAutomatic()).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "'";
                        // The next slot is counted from now, not from the stored slot, so a late
                        // call does not cause a burst of catch-up captures.
                        db.ExecSQL(sSQL);
                    }
                }
                else
                {
                    //probably first run so set up the table
                    //then set the next speed in future
                    //this is the sql statement to set up the table.
                    sSQL = "CREATE TABLE CaptureSpeedTime( " +
                            "NextTimeToTakeSpeed datetime ); ";

                    db.ExecSQL(sSQL);

                    sSQL = "INSERT INTO CaptureSpeedTime (NextTimeToTakeSpeed)" +
                        "VALUES ('" + DateTime.Now.AddMilliseconds(WsClasses.StoreSpeedIntervalAutomatic()).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "')";
                    // No true is set here, so the creating call reports no capture and the first
                    // one is due one interval later.
                    db.ExecSQL(sSQL);
                }
            }
            catch (Exception ex)
            {
                Tools.LogException(ex);
            }
            finally
            {
                Tools.Dispose(db);
                Tools.Dispose(cursor);
            }

            return b_Error;
        }
        #endregion

        #region Master Speedometer
        /// <summary>
        /// Holds the three values that GetSpeedMaxes reads from the single SpeedMaxes row, all as
        /// strings. max_speed is backed by a field named _max_speed_kmh.
        /// </summary>
        public class SpeedMaxes
        {
            private string _max_speed_kmh;
            public string max_speed
            {
                get { return _max_speed_kmh; }
                set { _max_speed_kmh = value; }
            }

            private string _speed_limit;
            public string speed_limit
            {
                get { return _speed_limit; }
                set { _speed_limit = value; }
            }
            private string _distance;
            public string distance
            {
                get { return _distance; }
                set { _distance = value; }
            }
        }

        /// <summary>
        /// Chooses which SpeedMaxes column SetMaxSpeeds writes. The numeric values are only
        /// compared and are never written to the table.
        /// </summary>
        public enum SpeedMaxType
        {
            MaxSpeed = 0,
            SpeedLimit = 1,
            Distance = 2
        }

        /// <summary>
        /// Reads the first SpeedMaxes row. With no table yet, all three values come back as "0". If
        /// reading fails, the result is a SpeedMaxes with null fields, not null itself.
        /// </summary>
        public static SpeedMaxes GetSpeedMaxes()
        {
            SpeedMaxes item = new SpeedMaxes();

            SQLiteDatabase db = null;
            ICursor cursor = null;
            try
            {
                db = SQLiteDatabase.OpenOrCreateDatabase(Path.Combine(myDocumentsPath, _databaseName), null);
                if (TableExists(db, "SpeedMaxes") == true)
                {
                    string sSQL = "SELECT * FROM SpeedMaxes";
                    cursor = db.RawQuery(sSQL, null);
                    cursor.MoveToFirst();
                    item.max_speed = cursor.GetString(cursor.GetColumnIndex("max_speed"));
                    item.speed_limit = cursor.GetString(cursor.GetColumnIndex("speed_limit"));
                    item.distance = cursor.GetString(cursor.GetColumnIndex("distance"));
                }
                else
                {
                    item = new SpeedMaxes() { max_speed = "0", speed_limit = "0", distance = "0" };
                }
            }
            catch (Exception ex)
            {
                Tools.LogException(ex);
            }
            finally
            {
                Tools.Dispose(db);
                Tools.Dispose(cursor);
            }

            return item;
        }
        /// <summary>
        /// Writes a new max speed and distance together and leaves speed_limit as stored; on first
        /// use speed_limit starts at 0. The UPDATE has no WHERE and relies on the one row that
        /// every creating path in this region inserts.
        /// </summary>
        public static bool UpdateMaxSpeeds(int maxSpeed, double distance)
        {
            bool b_Error = false;
            SQLiteDatabase db = null;
            ICursor cursor = null;
            try
            {
                string sSQL = string.Empty;

                db = SQLiteDatabase.OpenOrCreateDatabase(Path.Combine(myDocumentsPath, _databaseName), null);

                if (TableExists(db, "SpeedMaxes") == true)
                {
                    // Invariant "f2" fixes a dot as the decimal mark and two places, so 3.14159
                    // becomes 3.14. A culture that writes a comma would split the SQL value list.
                    sSQL = "UPDATE SpeedMaxes SET max_speed = " + maxSpeed + ", distance = " + distance.ToString("f2", CultureInfo.InvariantCulture);
                    db.ExecSQL(sSQL);
                    b_Error = true;
                }
                else
                {
                    //this is the sql statement to set up the table.
                    sSQL = "CREATE TABLE SpeedMaxes( " +
                           "max_speed NVARCHAR  NULL, " +
                           "speed_limit NVARCHAR  NULL, " +
                           "distance NVARCHAR  NULL); ";

                    //execute the SQL no return expected use ExecSQL()
                    db.ExecSQL(sSQL);

                    //insert id to table
                    sSQL = "INSERT INTO SpeedMaxes (max_speed,speed_limit,distance)" +
                           "VALUES (" + maxSpeed + ", 0," + distance.ToString("f2", CultureInfo.InvariantCulture) + ")";
                    // The new row takes maxSpeed and distance from the arguments and 0 for
                    // speed_limit.
                    db.ExecSQL(sSQL);

                    b_Error = true;
                }

            }
            catch (Exception ex)
            {
                Tools.LogException(ex);
            }
            finally
            {
                Tools.Dispose(db);
                Tools.Dispose(cursor);
            }

            return b_Error;
        }
        /// <summary>
        /// Store a whole-number speed value of the given type
        /// </summary>
        /// <param name="speedValue"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static bool SetMaxSpeeds(int speedValue, SpeedMaxType type)
        {
            bool b_Error = false;
            SQLiteDatabase db = null;
            ICursor cursor = null;
            try
            {
                string sSQL = string.Empty;

                db = SQLiteDatabase.OpenOrCreateDatabase(Path.Combine(myDocumentsPath, _databaseName), null);

                if (TableExists(db, "SpeedMaxes") == true)
                {
                    // Only the chosen column changes, and the other two keep their stored values.
                    if (type == SpeedMaxType.MaxSpeed)
                    {
                        sSQL = "UPDATE SpeedMaxes SET max_speed = " + speedValue;
                    }
                    else if (type == SpeedMaxType.SpeedLimit)
                    {
                        sSQL = "UPDATE SpeedMaxes SET speed_limit = " + speedValue;
                    }
                    else if (type == SpeedMaxType.Distance)
                    {
                        sSQL = "UPDATE SpeedMaxes SET distance = " + speedValue;
                    }
                    db.ExecSQL(sSQL);
                    b_Error = true;
                }
                else
                {
                    //this is the sql statement to set up the table.
                    sSQL = "CREATE TABLE SpeedMaxes( " +
                           "max_speed NVARCHAR  NULL, " +
                           "speed_limit NVARCHAR  NULL, " +
                           "distance NVARCHAR  NULL); ";

                    //execute the SQL no return expected use ExecSQL()
                    db.ExecSQL(sSQL);

                    // On first use the two columns not chosen start at 0, so SetMaxSpeeds(60,
                    // SpeedMaxType.SpeedLimit) inserts 0, 60, 0.
                    int sgMaxSpeed = 0;
                    int sgSpeedLimit = 0;
                    int sgDistance = 0;
                    if (type == SpeedMaxType.MaxSpeed)
                    {
                        sgMaxSpeed = speedValue;
                    }
                    else if (type == SpeedMaxType.SpeedLimit)
                    {
                        sgSpeedLimit = speedValue;
                    }
                    else if (type == SpeedMaxType.Distance)
                    {
                        sgDistance = speedValue;
                    }

                    //insert id to table
                    sSQL = "INSERT INTO SpeedMaxes (max_speed,speed_limit,distance)" +
                           "VALUES (" + sgMaxSpeed + ", " + sgSpeedLimit + "," + sgDistance + ")";
                    db.ExecSQL(sSQL);

                    b_Error = true;
                }

            }
            catch (Exception ex)
            {
                Tools.LogException(ex);
            }
            finally
            {
                Tools.Dispose(db);
                Tools.Dispose(cursor);
            }

            return b_Error;
        }
        /// <summary>
        /// Does the same job as the int overload but formats the value. max_speed and speed_limit
        /// are rounded to whole numbers with "f0", so 87.6 goes into the SQL as 88, while distance
        /// keeps two decimals, so 12.5 goes in as 12.50.
        /// </summary>
        public static bool SetMaxSpeeds(double speedValue, SpeedMaxType type)
        {
            bool b_Error = false;
            SQLiteDatabase db = null;
            ICursor cursor = null;
            try
            {
                string sSQL = string.Empty;

                db = SQLiteDatabase.OpenOrCreateDatabase(Path.Combine(myDocumentsPath, _databaseName), null);

                if (TableExists(db, "SpeedMaxes") == true)
                {
                    if (type == SpeedMaxType.MaxSpeed)
                    {
                        sSQL = "UPDATE SpeedMaxes SET max_speed = " + speedValue.ToString("f0", CultureInfo.InvariantCulture);
                    }
                    else if (type == SpeedMaxType.SpeedLimit)
                    {
                        sSQL = "UPDATE SpeedMaxes SET speed_limit = " + speedValue.ToString("f0", CultureInfo.InvariantCulture);
                    }
                    else if (type == SpeedMaxType.Distance)
                    {
                        sSQL = "UPDATE SpeedMaxes SET distance = " + speedValue.ToString("f2", CultureInfo.InvariantCulture);
                    }
                    // The formatted value is pasted into the SQL text. Invariant culture keeps the
                    // dot, so the statement parses the same whatever the device's locale.
                    db.ExecSQL(sSQL);
                    b_Error = true;
                }
                else
                {
                    //this is the sql statement to set up the table.
                    sSQL = "CREATE TABLE SpeedMaxes( " +
                           "max_speed NVARCHAR  NULL, " +
                           "speed_limit NVARCHAR  NULL, " +
                           "distance NVARCHAR  NULL); ";

                    //execute the SQL no return expected use ExecSQL()
                    db.ExecSQL(sSQL);

                    // The columns not chosen stay at zero and are written as 0, 0 and 0.00 by the
                    // same formats as the UPDATE above.
                    double sgMaxSpeed = 0;
                    double sgSpeedLimit = 0;
                    double sgDistance = 0;
                    if (type == SpeedMaxType.MaxSpeed)
                    {
                        sgMaxSpeed = speedValue;
                    }
                    else if (type == SpeedMaxType.SpeedLimit)
                    {
                        sgSpeedLimit = speedValue;
                    }
                    else if (type == SpeedMaxType.Distance)
                    {
                        sgDistance = speedValue;
                    }

                    //insert id to table
                    sSQL = "INSERT INTO SpeedMaxes (max_speed,speed_limit,distance)" +
                           "VALUES (" + sgMaxSpeed.ToString("f0", CultureInfo.InvariantCulture) + ", " + sgSpeedLimit.ToString("f0", CultureInfo.InvariantCulture) + "," + sgDistance.ToString("f2", CultureInfo.InvariantCulture) + ")";
                    db.ExecSQL(sSQL);

                    b_Error = true;
                }

            }
            catch (Exception ex)
            {
                Tools.LogException(ex);
            }
            finally
            {
                Tools.Dispose(db);
                Tools.Dispose(cursor);
            }

            return b_Error;
        }
        #endregion
    }
}
