/*
 * SQLite access for the tool. Each call opens its own connection to DbPath and disposes it, except
 * calls given a transaction, which reuse the transaction's connection and leave it open. The first
 * Open of each distinct path in the process runs the embedded Schema.sql script. Queries map rows
 * onto T through DbExtensions, with the table named by TableAttribute or the lower-cased type
 * name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using JalriMex.CcTool.IDAL;
using JalriMex.CcTool.Model;
using JalriMex.CcTool.Utility;

namespace JalriMex.CcTool.DAL
{
    /// <summary>
    /// SQLite 数据访问。库文件取 Setting.ini [DB] PATH（相对路径以程序目录为准），
    /// 未设置时为 Cache\CcTool.db；与收银程序共用时指向收银库。每个库首次打开时建好缺少的表。
    /// </summary>
    public class BaseDAL : IBaseDAL
    {
        /// <summary>
        /// Paths whose schema script has already run in this process. The comparison ignores case.
        /// </summary>
        private static readonly HashSet<string> ready = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public static string DbPath
        {
            get
            {
                // Read on every access, so an ini change takes effect at the next Open.
                string path = BaseUtil.ini.GetValue("DB", "PATH");
                if (string.IsNullOrEmpty(path))
                {
                    return DirUtil.CacheDir + "CcTool.db";
                }
                // A relative value such as "Data\\pos.db" is joined to the program directory.
                return Path.IsPathRooted(path) ? path : DirUtil.BaseDirectory + path;
            }
        }

        /// <summary>
        /// 打开连接（首次打开某库时执行建表脚本）
        /// </summary>
        public static SQLiteConnection Open()
        {
            string path = DbPath;
            // Sets the default command timeout to 30 seconds.
            var conn = new SQLiteConnection($"Data Source={path};Default Timeout=30");
            conn.Open();
            // The check, the script and the marking all run under one lock, so two threads opening
            // a new path cannot both run the script. If the script throws, the path is not marked
            // and the next Open tries again.
            lock (ready)
            {
                if (!ready.Contains(path))
                {
                    using (var stream = typeof(BaseDAL).Assembly.GetManifestResourceStream("JalriMex.CcTool.DAL.Schema.sql"))
                    using (var reader = new StreamReader(stream))
                    {
                        // Runs on every program start against a file that may already hold the
                        // tables.
                        conn.Execute(reader.ReadToEnd());
                    }
                    ready.Add(path);
                }
            }
            return conn;
        }

        public int Execute(string sql, IDbTransaction tran = null)
        {
            if (tran != null)
            {
                // The caller owns the transaction's connection; it is used and left open.
                return tran.Connection.Execute(sql, tran);
            }
            using (var conn = Open())
            {
                return conn.Execute(sql);
            }
        }

        public object Get(string sql)
        {
            using (var conn = Open())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                var value = cmd.ExecuteScalar();
                // Both a NULL value and an empty result come back as null.
                return value is DBNull ? null : value;
            }
        }

        public List<T> QueryList<T>(string sql) where T : new()
        {
            using (var conn = Open())
            {
                // No parameters are passed, so every value must already be in the SQL text.
                return conn.Query<T>(sql, null);
            }
        }

        /// <summary>
        /// 按表查询，ht 中与列同名的键作为相等条件
        /// </summary>
        public List<T> QueryList<T>(Hashtable ht = null) where T : new()
        {
            using (var conn = Open())
            {
                string table = DbExtensions.TableName(typeof(T));
                var args = new Dictionary<string, object>();
                if (ht != null)
                {
                    // Keys that match no column, compared without case, are dropped silently. For
                    // example, {"barcode": "690", "page": 2} gives "where barcode = @barcode". If
                    // every key is dropped, the whole table is returned.
                    var columns = conn.Columns(table, null);
                    foreach (DictionaryEntry entry in ht)
                    {
                        string column = columns.FirstOrDefault(c => c.Equals($"{entry.Key}", StringComparison.OrdinalIgnoreCase));
                        if (column != null)
                        {
                            // Keyed by the table's own spelling of the column.
                            args[column] = entry.Value;
                        }
                    }
                }
                string where = args.Any() ? " where " + string.Join(" and ", args.Keys.Select(k => $"{k} = @{k}")) : "";
                return conn.Query<T>($"select * from {table}{where}", args);
            }
        }

        /// <summary>
        /// 按主键取一条
        /// </summary>
        public T GetItem<T>(PrimaryKey<string> key) where T : new()
        {
            using (var conn = Open())
            {
                string table = DbExtensions.TableName(typeof(T));
                // The key column falls back to "id" when the table has no primary key. A null key
                // compares against NULL, matches nothing, and returns default(T).
                string pk = conn.KeyColumn(table, null);
                return conn.Query<T>($"select * from {table} where {pk} = @id limit 1", new Dictionary<string, object> { { "id", key?.id } }).FirstOrDefault();
            }
        }

        public int BatchInsert<T>(List<T> list, int size = 500, IDbTransaction tran = null)
        {
            if (tran != null)
            {
                return tran.Connection.BatchInsert(list, size, tran);
            }
            int count = 0;
            // Without a caller's transaction, the whole batch runs in a new one and is committed
            // together.
            ExecTransaction((conn, t) => count = conn.BatchInsert(list, size, t));
            return count;
        }

        /// <summary>
        /// 在一个事务中执行，出错回滚并抛出
        /// </summary>
        public void ExecTransaction(Action<IDbConnection, IDbTransaction> action)
        {
            using (var conn = Open())
            using (var tran = conn.BeginTransaction())
            {
                // Commit runs only after the action returns. If the action throws, the uncommitted
                // transaction is disposed, which undoes its work.
                action(conn, tran);
                tran.Commit();
            }
        }
    }
}
