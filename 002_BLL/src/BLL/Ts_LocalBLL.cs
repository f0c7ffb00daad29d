/*
 * Reads and writes the local settings in ts_local, keyed by bm.
 */
using DAL;
using Model;
using System.Collections.Generic;
using System.Linq;

namespace BLL
{
    public class Ts_LocalBLL : BaseBLL
    {
        public List<Ts_Local> Get()
        {
            return new Ts_LocalDAL(dbType).Get();
        }

        /// <summary>
        /// 写入参数：有同编码的则改值，否则新增
        /// </summary>
        public int Add(Ts_Local local)
        {
            // Wraps the single setting in a list so it goes through the same transactional path.
            return Add(new List<Ts_Local> { local });
        }

        /// <summary>
        /// 在一个事务中写入多项参数，返回写入的项数
        /// </summary>
        public int Add(List<Ts_Local> locals)
        {
            // "insert or replace" replaces a conflicting row, so writing the same bm twice keeps
            // the last value. The result is the sum of the counts Execute returns for each item.
            return Transaction((conn, tran) => locals.Sum(t => conn.Execute("insert or replace into ts_local (bm, value) values (@bm, @value)", tran, new { t.bm, t.value })), dbType);
        }
    }
}
