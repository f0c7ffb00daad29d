using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace JalriMex.CcTool.DAL
{
    /// <summary>
    /// 连接上的执行、查询、批量插入与更新（值一律以参数传入）
    /// </summary>
    public static class DbExtensions
    {
        public static int Execute(this IDbConnection conn, string sql, IDbTransaction tran = null)
        {
            return conn.Execute(sql, null, tran);
        }

        public static int Execute(this IDbConnection conn, string sql, IDictionary<string, object> args, IDbTransaction tran)
        {
            using (var cmd = Command(conn, sql, args, tran))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        public static List<T> Query<T>(this IDbConnection conn, string sql, IDictionary<string, object> args, IDbTransaction tran = null) where T : new()
        {
            var list = new List<T>();
            using (var cmd = Command(conn, sql, args, tran))
            using (var reader = cmd.ExecuteReader())
            {
                // Properties are looked up once per result column, not once per row. Columns with
                // no matching writable property are skipped.
                var props = new PropertyInfo[reader.FieldCount];
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    props[i] = typeof(T).GetProperty(reader.GetName(i), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                }
                while (reader.Read())
                {
                    var item = new T();
                    for (int i = 0; i < props.Length; i++)
                    {
                        // A NULL column leaves the property at whatever new T() set.
                        if (props[i] != null && props[i].CanWrite && !reader.IsDBNull(i))
                        {
                            var value = ToType(reader.GetValue(i), props[i].PropertyType);
                            // A null from ToType means the conversion failed, and the property
                            // keeps its default.
                            if (value != null)
                            {
                                props[i].SetValue(item, value);
                            }
                        }
                    }
                    list.Add(item);
                }
            }
            return list;
        }

        /// <summary>
        /// 逐行插入实体中与表列同名的属性（size 为调用方的分批条数，逐行预编译插入无需分批）
        /// </summary>
        public static int BatchInsert<T>(this IDbConnection conn, List<T> list, int size, IDbTransaction tran)
        {
            if (list == null || !list.Any())
            {
                return 0;
            }
            string table = TableName(typeof(T));
            // Only properties that are also columns are inserted. For a type with Id, Name and
            // Temp over a table (id, name), this gives "insert into t (Id, Name) values (@Id,
            // @Name)".
            var props = Mapped(typeof(T), conn.Columns(table, tran));
            string sql = $"insert into {table} ({string.Join(", ", props.Select(p => p.Name))}) values ({string.Join(", ", props.Select(p => "@" + p.Name))})";
            int count = 0;
            foreach (var item in list)
            {
                // Builds a fresh command per item, with parameter values read from that item.
                using (var cmd = Command(conn, sql, props.ToDictionary(p => p.Name, p => p.GetValue(item)), tran))
                {
                    // The sum of affected rows. A failing row throws and stops the loop; earlier
                    // rows stay unless the caller's transaction is rolled back.
                    count += cmd.ExecuteNonQuery();
                }
            }
            return count;
        }

        /// <summary>
        /// 按主键（表无主键时为 id）更新其余同名列
        /// </summary>
        public static int Update<T>(this IDbConnection conn, T item, IDbTransaction tran)
        {
            string table = TableName(typeof(T));
            string pk = conn.KeyColumn(table, tran);
            var props = Mapped(typeof(T), conn.Columns(table, tran));
            var args = props.ToDictionary(p => p.Name, p => p.GetValue(item));
            // For a table (id key, name, price), this gives "update t set name = @name, price =
            // @price where id = @key__". The key__ name keeps the key parameter apart from column
            // parameters.
            string sets = string.Join(", ", props.Where(p => !p.Name.Equals(pk, StringComparison.OrdinalIgnoreCase)).Select(p => $"{p.Name} = @{p.Name}"));
            // If T has no property named like the key column, the value is null, no row matches,
            // and 0 is returned.
            args["key__"] = typeof(T).GetProperty(pk, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)?.GetValue(item);
            using (var cmd = Command(conn, $"update {table} set {sets} where {pk} = @key__", args, tran))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        public static string TableName(Type type)
        {
            // An inherited TableAttribute counts too. Otherwise the class name is lower-cased, so
            // Tb_Shopsp becomes tb_shopsp.
            return type.GetCustomAttribute<TableAttribute>(true)?.Name ?? type.Name.ToLower();
        }

        public static List<string> Columns(this IDbConnection conn, string table, IDbTransaction tran)
        {
            return TableInfo(conn, table, tran).Select(t => t.Key).ToList();
        }

        public static string KeyColumn(this IDbConnection conn, string table, IDbTransaction tran)
        {
            // Takes the first column with pk above 0, so a composite key uses only its first
            // column. With no key, the default pair's null Key falls back to "id".
            return TableInfo(conn, table, tran).FirstOrDefault(t => t.Value).Key ?? "id";
        }

        private static List<KeyValuePair<string, bool>> TableInfo(IDbConnection conn, string table, IDbTransaction tran)
        {
            var list = new List<KeyValuePair<string, bool>>();
            // A missing table yields no rows, so its column list is empty.
            using (var cmd = Command(conn, $"pragma table_info({table})", null, tran))
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    list.Add(new KeyValuePair<string, bool>(Convert.ToString(reader["name"]), Convert.ToInt32(reader["pk"]) > 0));
                }
            }
            return list;
        }

        private static List<PropertyInfo> Mapped(Type type, List<string> columns)
        {
            // Indexers are excluded because reading them needs an index argument.
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && columns.Any(c => c.Equals(p.Name, StringComparison.OrdinalIgnoreCase)))
                .ToList();
        }

        private static IDbCommand Command(IDbConnection conn, string sql, IDictionary<string, object> args, IDbTransaction tran)
        {
            var cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            cmd.Transaction = tran;
            if (args != null)
            {
                foreach (var arg in args)
                {
                    var p = cmd.CreateParameter();
                    // The "@" prefix matches the "@name" placeholders written into the SQL.
                    p.ParameterName = "@" + arg.Key;
                    p.Value = ToDb(arg.Value);
                    cmd.Parameters.Add(p);
                }
            }
            return cmd;
        }

        private static object ToDb(object value)
        {
            switch (value)
            {
                case null:
                    return DBNull.Value;
                case DateTime time:
                    // Stored as text with seconds precision; milliseconds are dropped. ToType
                    // formats DateTime the same way when reading into a string.
                    return time.ToString("yyyy-MM-dd HH:mm:ss");
                case bool flag:
                    // Stored as 1 or 0. ChangeType turns integer 1 back into true, and text is
                    // handled in ToType.
                    return flag ? 1 : 0;
                default:
                    return value;
            }
        }

        /// <summary>
        /// 列值转为属性类型；转换不了的值（如空串转数字）保持属性缺省值
        /// </summary>
        private static object ToType(object value, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            try
            {
                if (target == typeof(string))
                {
                    // Other values are converted with the invariant culture, so decimals read back
                    // with a '.' separator.
                    return value is DateTime time ? time.ToString("yyyy-MM-dd HH:mm:ss") : Convert.ToString(value, CultureInfo.InvariantCulture);
                }
                if (target == typeof(bool) && value is string text)
                {
                    // Only "1" or "true" in any case gives true; "0", "yes" and empty text give
                    // false.
                    return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
                }
                // For example, a long 5 becomes an int 5. Empty text to a number throws, and so
                // does any value to an enum; both return null here.
                return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
