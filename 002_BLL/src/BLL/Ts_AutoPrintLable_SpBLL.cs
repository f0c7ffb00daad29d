/*
 * Keeps the list of products whose labels print automatically at checkout. The list is read whole
 * and replaced whole.
 */
using DAL;
using Model;
using System.Collections.Generic;

namespace BLL
{
    /// <summary>
    /// 结账时自动打印标签的商品
    /// </summary>
    public class Ts_AutoPrintLable_SpBLL : BaseBLL
    {
        public List<Ts_AutoPrintLable_Sp> GetList()
        {
            return new BaseDAL<Ts_AutoPrintLable_Sp>(dbType).Get();
        }

        /// <summary>
        /// 以 list 取代原有的商品（空表即清空）
        /// </summary>
        public void Add(List<Ts_AutoPrintLable_Sp> list)
        {
            // The delete runs before the insert inside one Transaction call, so the table ends up
            // holding exactly the rows of list. An empty list leaves the table empty.
            Transaction((conn, tran) =>
            {
                conn.Execute("delete from ts_autoprintlable_sp", tran);
                conn.BatchInsert(list, tran);
            }, dbType);
        }
    }
}
