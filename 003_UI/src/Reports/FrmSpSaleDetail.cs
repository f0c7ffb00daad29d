/*
 * Sales detail: Query returns ReportBLL.SpSaleDetail for Begin to End, one row per bill line with
 * quantity and amount.
 */
using BLL;

namespace UI
{
    /// <summary>
    /// 商品零售明细：每张单的每行商品
    /// </summary>
    public class FrmSpSaleDetail : ReportForm
    {
        public FrmSpSaleDetail() : base("商品零售明细", true, "dh:单号", "rq:日期", "bm:编码", "mc:品名", "sl:数量:sum", "dj:单价", "je_ys:金额:sum")
        {
        }

        protected override object Query()
        {
            return new ReportBLL().SpSaleDetail(Begin, End);
        }
    }
}
