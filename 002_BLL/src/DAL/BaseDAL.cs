/*
 * Generic single-table access. Each method opens its own connection and builds SQL from T's
 * lowercase class name and an anonymous where object. It then hands the work to the DbExtension
 * helpers.
 */
using Model.Enums;
using System.Collections.Generic;
using System.Linq;

namespace DAL
{
    /// <summary>
    /// 单表读写：T 对应同名的表（类名小写）。where 为匿名对象，各属性按“列=值”相与。
    /// </summary>
    public class BaseDAL<T> where T : new()
    {
        protected readonly FlagDbType dbType;

        public BaseDAL(FlagDbType dbType)
        {
            this.dbType = dbType;
        }

        /// <summary>
        /// A null where reads the whole table. Otherwise the same object supplies both the column
        /// names and the parameter values.
        /// </summary>
        public List<T> Get(object where = null)
        {
            using (var conn = DbHelper.Open(dbType))
            {
                return conn.Query<T>("select * from " + DbExtension.Table<T>() + Where(where), where);
            }
        }

        public List<T> GetList(object where = null)
        {
            return Get(where);
        }

        public T GetItem(object where)
        {
            return Get(where).FirstOrDefault();
        }

        /// <summary>
        /// A null where produces no where clause, so every row of the table is deleted.
        /// </summary>
        public int Delete(object where)
        {
            using (var conn = DbHelper.Open(dbType))
            {
                return conn.Execute("delete from " + DbExtension.Table<T>() + Where(where), param: where);
            }
        }

        /// <summary>
        /// Matches the row by id. Returns true when a row changed.
        /// </summary>
        public bool Update(T model)
        {
            using (var conn = DbHelper.Open(dbType))
            {
                return conn.Update(model) > 0;
            }
        }

        /// <summary>
        /// Updates every item in one transaction, then commits. An exception from any update skips
        /// Commit, leaving the transaction uncommitted when it is disposed.
        /// </summary>
        public bool Update(List<T> list)
        {
            using (var conn = DbHelper.Open(dbType))
            using (var tran = conn.BeginTransaction())
            {
                list.ForEach(item => conn.Update(item, tran));
                tran.Commit();
                return true;
            }
        }

        private static string Where(object where)
        {
            // For example, new { id = "1", flag_type = 1 } gives " where id=@id and
            // flag_type=@flag_type".
            return where == null ? "" : " where " + string.Join(" and ", where.GetType().GetProperties().Select(p => p.Name + "=@" + p.Name));
        }
    }
}
