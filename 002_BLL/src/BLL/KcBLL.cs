/*
 * When negative-stock sales are not allowed, checks that each product's quantity, summed over the
 * bill's lines, stays within its stock, and adds one message per shortfall.
 */
using DAL;
using Model;
using System.Collections.Generic;
using System.Linq;
using Utility;

namespace BLL
{
    /// <summary>
    /// 库存
    /// </summary>
    public class KcBLL : BaseBLL
    {
        /// <summary>
        /// 不允许负库存销售（总部参数 no_fkc_xs 为 1）时，每个商品本单的数量合计不能超过库存
        /// </summary>
        public BaseResult shopsp_no_fkc_xs_check(List<Line> lines)
        {
            BaseResult br = new BaseResult { Success = true };
            if (new Ts_ParmBLL().Get("no_fkc_xs") != "1")
            {
                return br;
            }
            Tb_ShopspDAL dal = new Tb_ShopspDAL(dbType);
            // Grouping adds up split lines; for example, two lines of 3 against a stock of 5 total
            // 6 and fail.
            foreach (var group in lines.GroupBy(t => t.id_shopsp))
            {
                Tb_Shopsp shopsp = dal.GetItem(new { id = group.Key });
                // Products not found locally are not checked.
                if (shopsp != null && group.Sum(t => t.sl) > shopsp.sl_kc)
                {
                    br.Success = false;
                    br.Message.Add(string.Format("商品[{0}]库存不足，当前库存{1}", shopsp.mc, shopsp.sl_kc.Digit(sl_digit)));
                }
            }
            return br;
        }
    }
}
