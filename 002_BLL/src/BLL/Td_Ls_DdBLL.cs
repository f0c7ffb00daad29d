/*
 * Reads the online orders received on this machine and their lines. It also checks whether an
 * order number already has a retail bill. Each method opens and disposes its own connection.
 */
using DAL;
using Model;
using System.Collections.Generic;

namespace BLL
{
    /// <summary>
    /// 本机收到的线上订单（td_ls_dd_1 / td_ls_dd_2）
    /// </summary>
    public class Td_Ls_DdBLL : BaseBLL
    {
        public List<Td_Ls_Dd_1> GetList()
        {
            using (var conn = DbHelper.Open(dbType))
            {
                // Orders are listed newest first by rq.
                return conn.Query<Td_Ls_Dd_1>("select * from td_ls_dd_1 order by rq desc");
            }
        }

        public List<Td_Ls_Dd_2> GetLines(string id_bill)
        {
            using (var conn = DbHelper.Open(dbType))
            {
                // The lines of one order, in sequence order xh.
                return conn.Query<Td_Ls_Dd_2>("select * from td_ls_dd_2 where id_bill=@id_bill order by xh", new { id_bill });
            }
        }

        /// <summary>
        /// 订单号已有零售单（已接单）
        /// </summary>
        public bool IsBill(string dh)
        {
            using (var conn = DbHelper.Open(dbType))
            {
                // An order counts as accepted when its dh appears in td_pos_1, td_ls_1 or
                // td_ls_1c. The counts of the three tables are added together, so a single match
                // in any of them returns true.
                return conn.Count("select count(1) from (select 1 from td_pos_1 where dh=@dh union all select 1 from td_ls_1 where dh=@dh union all select 1 from td_ls_1c where dh=@dh)", new { dh }) > 0;
            }
        }
    }
}
