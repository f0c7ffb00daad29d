using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace DAL
{
    /// <summary>
    /// 连接上的 SQL 帮助方法。参数 param 的各属性（或字典的各键）对应 SQL 中的 @属性名；
    /// 实体对应同名的表（类名小写），只写入表中有的列。
    /// </summary>
    public static class DbExtension
    {
        /// <summary>
        /// Returns the provider's count of affected rows.
        /// </summary>
        public static int Execute(this IDbConnection conn, string sql, IDbTransaction tran = null, object param = null)
        {
            using (var cmd = Command(conn, sql, tran, param))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the first column of the first row, or null when the query returns no rows.
        /// commandType is set on the command after its parameters are built.
        /// </summary>
        public static object ExecuteScalar(this IDbConnection conn, string sql, IDbTransaction tran = null, CommandType commandType = CommandType.Text, object param = null)
        {
            using (var cmd = Command(conn, sql, tran, param))
            {
                cmd.CommandType = commandType;
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// T 为查询所读的表对应的实体；返回读到的值
        /// </summary>
        public static object ExecuteScalar<T>(this IDbConnection conn, string sql, IDbTransaction tran = null)
        {
            return conn.ExecuteScalar(sql, tran);
        }

        public static int Count(this IDbConnection conn, string sql, object param = null, IDbTransaction tran = null)
        {
            // Convert.ToInt32 turns a null result into 0.
            return Convert.ToInt32(conn.ExecuteScalar(sql, tran, param: param));
        }

        public static List<T> Query<T>(this IDbConnection conn, string sql, object param = null, IDbTransaction tran = null) where T : new()
        {
            var list = new List<T>();
            using (var cmd = Command(conn, sql, tran, param))
            using (var reader = cmd.ExecuteReader())
            {
                // Each result column is matched to a property once per query, ignoring case, so a
                // column "ID" fills the property "id". A column with no matching public instance
                // property gets a null slot and is skipped.
                var props = Enumerable.Range(0, reader.FieldCount)
                    .Select(i => typeof(T).GetProperty(reader.GetName(i), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase))
                    .ToArray();
                while (reader.Read())
                {
                    var item = new T();
                    for (int i = 0; i < props.Length; i++)
                    {
                        // Null database values leave the property at the value new T() gave it.
                        // Read-only properties are skipped.
                        if (props[i] == null || !props[i].CanWrite || reader.IsDBNull(i))
                        {
                            continue;
                        }
                        // Converting to the underlying type of a Nullable lets a long column fill
                        // an int? property. The invariant culture means the text "1.5" parses with
                        // a dot on any machine. A value that cannot convert throws.
                        var type = Nullable.GetUnderlyingType(props[i].PropertyType) ?? props[i].PropertyType;
                        props[i].SetValue(item, Convert.ChangeType(reader.GetValue(i), type, CultureInfo.InvariantCulture));
                    }
                    list.Add(item);
                }
            }
            return list;
        }

        /// <summary>
        /// 查询结果为表，列名即查询的列名；整数与浮点数读为 decimal
        /// </summary>
        public static DataTable QueryTable(this IDbConnection conn, string sql, object param = null)
        {
            // Every column is typed object, so one column may hold different value types from row
            // to row.
            var table = new DataTable();
            using (var cmd = Command(conn, sql, null, param))
            using (var reader = cmd.ExecuteReader())
            {
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    table.Columns.Add(reader.GetName(i), typeof(object));
                }
                while (reader.Read())
                {
                    var row = table.NewRow();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        var value = reader.GetValue(i);
                        // long and double values become decimal, so callers see one numeric type.
                        // For example, a double 3.5 is stored as 3.5m. DBNull values stay DBNull.
                        row[i] = value is double || value is long ? Convert.ToDecimal(value) : value;
                    }
                    table.Rows.Add(row);
                }
            }
            return table;
        }

        public static int Insert<T>(this IDbConnection conn, T entity, IDbTransaction tran = null)
        {
            // A single insert goes through the batch path and returns its affected-row count.
            return conn.BatchInsert(new[] { entity }, tran);
        }

        public static int BatchInsert<T>(this IDbConnection conn, IEnumerable<T> list, IDbTransaction tran = null)
        {
            // The columns are read once per batch, and each item then runs the same insert with
            // its own values. Returns the total of affected rows. An empty list still reads the
            // schema but returns 0.
            var props = Columns<T>(conn, tran);
            // For example, for Td_Noload_Ls with table columns id, dh, rq and bz, this gives
            // "insert into td_noload_ls (id,dh,rq,bz) values (@id,@dh,@rq,@bz)", in property
            // order.
            string sql = string.Format("insert into {0} ({1}) values ({2})", Table<T>(),
                string.Join(",", props.Select(p => p.Name)), string.Join(",", props.Select(p => "@" + p.Name)));
            return list.Sum(item => Execute(conn, sql, tran, item, props));
        }

        /// <summary>
        /// 按 id 更新实体的其余列
        /// </summary>
        public static int Update<T>(this IDbConnection conn, T entity, IDbTransaction tran = null)
        {
            // The id property is left out of the set list but still bound, because props includes
            // it when the table has an id column. That value feeds "where id=@id".
            var props = Columns<T>(conn, tran);
            string sql = string.Format("update {0} set {1} where id=@id", Table<T>(),
                string.Join(",", props.Where(p => p.Name != "id").Select(p => p.Name + "=@" + p.Name)));
            return Execute(conn, sql, tran, entity, props);
        }

        public static string Table<T>()
        {
            // For example, Tb_Shopsp becomes tb_shopsp. Only the case changes; underscores and
            // plural forms are left as they are.
            return typeof(T).Name.ToLower();
        }

        private static List<PropertyInfo> Columns<T>(IDbConnection conn, IDbTransaction tran)
        {
            // Names compare without regard to case, so the property Id matches the column id. Only
            // readable properties are kept. A property with no column is silently dropped.
            var columns = new HashSet<string>(conn.Columns(Table<T>(), tran), StringComparer.OrdinalIgnoreCase);
            return typeof(T).GetProperties().Where(p => p.CanRead && columns.Contains(p.Name)).ToList();
        }

        /// <summary>
        /// 表的列名
        /// </summary>
        public static List<string> Columns(this IDbConnection conn, string table, IDbTransaction tran = null)
        {
            var columns = new List<string>();
            using (var cmd = Command(conn, "pragma table_info(" + table + ")", tran, null))
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    columns.Add(reader["name"].ToString());
                }
            }
            return columns;
        }

        /// <summary>
        /// Binds each listed property under its own name. Unlike Command, it binds no other
        /// properties of the entity, so the parameters match the column list exactly.
        /// </summary>
        private static int Execute(IDbConnection conn, string sql, IDbTransaction tran, object entity, IEnumerable<PropertyInfo> props)
        {
            using (var cmd = Command(conn, sql, tran, null))
            {
                foreach (var p in props)
                {
                    AddParameter(cmd, p.Name, p.GetValue(entity));
                }
                return cmd.ExecuteNonQuery();
            }
        }

        private static IDbCommand Command(IDbConnection conn, string sql, IDbTransaction tran, object param)
        {
            var cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            cmd.Transaction = tran;
            // A string-to-object dictionary is checked first. Its keys become the parameters, not
            // the dictionary type's own properties such as Count or Keys.
            if (param is IDictionary<string, object> values)
            {
                foreach (var p in values)
                {
                    AddParameter(cmd, p.Key, p.Value);
                }
            }
            else if (param != null)
            {
                // Each property of the object becomes one parameter, whether or not the SQL uses
                // it.
                foreach (var p in param.GetType().GetProperties())
                {
                    AddParameter(cmd, p.Name, p.GetValue(param));
                }
            }
            return cmd;
        }

        private static void AddParameter(IDbCommand cmd, string name, object value)
        {
            var parameter = cmd.CreateParameter();
            parameter.ParameterName = "@" + name;
            // null is sent as DBNull.Value, so it becomes SQL NULL. A test such as "col=@p" with
            // NULL matches no row, while "@p is null" is true.
            parameter.Value = value ?? DBNull.Value;
            cmd.Parameters.Add(parameter);
        }
    }
}
