// Stand-in for Android.Database.Sqlite over Microsoft.Data.Sqlite: the real engine, with the cursor the
// app reads (rows fetched when the query runs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        int Count { get; }
        bool MoveToFirst();
        bool MoveToNext();
        int GetColumnIndex(string columnName);
        string GetString(int columnIndex);
        void Close();
    }
}

namespace Android.Database.Sqlite
{
    public class SQLiteDatabase : Java.Lang.Object
    {
        readonly SqliteConnection connection;

        SQLiteDatabase(string path)
        {
            connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Pooling = false }.ToString());
            connection.Open();
        }

        /// <summary>
        /// The factory is ignored, so rows always come back as this cursor.
        /// </summary>
        public static SQLiteDatabase OpenOrCreateDatabase(string path, object factory) => new SQLiteDatabase(path);

        public void ExecSQL(string sql) => ExecSQL(sql, new Java.Lang.Object[0]);

        public void ExecSQL(string sql, Java.Lang.Object[] bindArgs)
        {
            using var command = Command(sql, bindArgs.Select(a => a?.Value).ToArray());
            command.ExecuteNonQuery();
        }

        public ICursor RawQuery(string sql, string[] selectionArgs)
        {
            using var command = Command(sql, selectionArgs ?? new string[0]);
            using var reader = command.ExecuteReader();
            var columns = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
            var rows = new List<object[]>();
            while (reader.Read())
            {
                var row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row);
            }
            return new Cursor(columns, rows);
        }

        /// <summary>Binds each ? in order, as Android's SQLite does.</summary>
        SqliteCommand Command(string sql, object[] args)
        {
            var command = connection.CreateCommand();
            var text = new System.Text.StringBuilder();
            bool quoted = false;
            int n = 0;
            foreach (char c in sql)
            {
                if (c == '\'') quoted = !quoted;
                if (c == '?' && !quoted) text.Append("$p").Append(++n);
                else text.Append(c);
            }
            command.CommandText = text.ToString();
            // Extra arguments are dropped here, whereas Android throws when given more bind
            // arguments than the statement has.
            for (int i = 0; i < n; i++)
                command.Parameters.AddWithValue("$p" + (i + 1), i < args.Length ? args[i] ?? DBNull.Value : DBNull.Value);
            return command;
        }

        public void Close() => connection.Dispose();

        protected override void Dispose(bool disposing) => connection.Dispose();

        sealed class Cursor : ICursor
        {
            readonly string[] columns;
            readonly List<object[]> rows;
            int position = -1;

            public Cursor(string[] columns, List<object[]> rows) { this.columns = columns; this.rows = rows; }

            public int Count => rows.Count;
            public bool MoveToFirst() { position = 0; return rows.Count > 0; }
            public bool MoveToNext() { position++; return position < rows.Count; }
            public int GetColumnIndex(string columnName) => Array.IndexOf(columns, columnName);

            /// <summary>Throws off the rows or on column -1; null for NULL.</summary>
            public string GetString(int columnIndex)
            {
                if (position < 0 || position >= rows.Count || columnIndex < 0 || columnIndex >= columns.Length)
                    throw new IndexOutOfRangeException("cursor index out of bounds: row " + position + ", column " + columnIndex);
                var value = rows[position][columnIndex];
                return value is DBNull ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
            }

            public void Close() { }
            public void Dispose() { }
        }
    }
}
