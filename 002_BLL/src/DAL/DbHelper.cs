/*
 * Opens connections to the local SQLite file, creating the folder first and, when the file holds
 * no schema objects yet, running the embedded base.sql script in one transaction. Callers own the
 * returned connection and must dispose it.
 */
using Model.Enums;
using System;
using System.Configuration;
using System.Data;
using System.Data.SQLite;
using System.IO;

namespace DAL
{
    /// <summary>
    /// 本机 SQLite 库。各 FlagDbType 的库同在 Folder 下的 pos.db 中；
    /// Folder 取自 appSettings 的 DbPath，未设置时为程序目录下的 Data。
    /// 空库打开时先建基础表（Schema/base.sql）。
    /// </summary>
    public static class DbHelper
    {
        /// <summary>
        /// Read once when the class initializes; assigning it later redirects every following Open
        /// call.
        /// </summary>
        public static string Folder = ConfigurationManager.AppSettings["DbPath"] ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");

        private static readonly object locker = new object();

        public static string GetFile(FlagDbType dbType)
        {
            return Path.Combine(Folder, "pos.db");
        }

        public static IDbConnection Open(FlagDbType dbType)
        {
            // Held across the empty check and the schema load, so two threads in this process
            // opening a fresh file cannot both run base.sql.
            lock (locker)
            {
                Directory.CreateDirectory(Folder);
                var conn = new SQLiteConnection("Data Source=" + GetFile(dbType) + ";Default Timeout=30");
                conn.Open();
                try
                {
                    // A zero count means a brand-new file; any existing table, index, view or
                    // trigger skips the load.
                    if (conn.Count("select count(0) from sqlite_master") == 0)
                    {
                        using (var tran = conn.BeginTransaction())
                        using (var reader = new StreamReader(typeof(DbHelper).Assembly.GetManifestResourceStream("DAL.Schema.base.sql")))
                        {
                            conn.Execute(reader.ReadToEnd(), tran);
                            tran.Commit();
                        }
                    }
                }
                catch
                {
                    // A failing script leaves the transaction uncommitted, and the connection is
                    // closed here before the exception is rethrown.
                    conn.Dispose();
                    throw;
                }
                return conn;
            }
        }
    }
}
