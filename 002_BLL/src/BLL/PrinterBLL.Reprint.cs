/*
 * Reprints a saved bill. It loads the header, lines and payments, refills product details on each
 * line from the product table, and hands everything to the checkout-slip printer marked as a
 * reprint.
 */
using DAL;
using Model;
using System.Collections;
using System.Linq;
using Utility;

namespace BLL
{
    public partial class PrinterBLL
    {
        /// <summary>
        /// 补打最近一张单据（标题栏的补打）：按结账单模板打印，注明补打时间
        /// </summary>
        public BaseResult Print_LastBill()
        {
            Td_Pos_1 head;
            using (var conn = DbHelper.Open(dbType))
            {
                // The latest bill is chosen by business date, with ties broken by creation time.
                head = conn.Query<Td_Pos_1>("select * from td_pos_1 order by rq desc, rq_create desc limit 1").FirstOrDefault();
            }
            return Reprint(head);
        }

        /// <summary>
        /// 补打一张单据（报表的零售单查询）
        /// </summary>
        public BaseResult Print_Bill(string id)
        {
            return Reprint(new Td_Pos_1DAL(dbType).GetItem(new { id }));
        }

        private BaseResult Reprint(Td_Pos_1 head)
        {
            if (head == null)
            {
                var result = new BaseResult();
                result.Message.Add("没有可补打的单据");
                return result;
            }
            // Sorting by xh keeps the lines in their entered order on the slip.
            var body = new Td_Pos_2DAL(dbType).Get(new { id_bill = head.id }).OrderBy(t => t.xh).ToList();
            var lines = body.Mapper<Line, Td_Pos_2>();
            var shopspBLL = new Tb_ShopspBLL();
            foreach (var line in lines)
            {
                var shopsp = shopspBLL.GetItem(new { id = line.id_shopsp });
                // Products no longer found locally print as 无码商品 and keep their stored unit.
                line.mc = shopsp?.mc ?? "无码商品";
                line.id_spfl = shopsp?.id_spfl;
                line.gg = shopsp?.gg;
                line.barcode = shopsp?.barcode;
                line.dw = shopsp?.dw ?? line.dw;
            }
            // The type value buda marks the job as a reprint for Print_Jzd.
            return Print_Jzd(new Hashtable
            {
                { "_head", head },
                { "_lines", lines },
                { "_sks", new Td_Pos_SkDAL(dbType).Get(new { id_bill = head.id }) },
                { "type", "buda" }
            });
        }
    }
}
