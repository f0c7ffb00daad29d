/*
 * Cash exchange report: Query passes the base's Begin and End to ReportBLL.HxTotal, and ReportForm
 * shows the listed columns.
 */
using BLL;

namespace UI
{
    /// <summary>
    /// 换现查询
    /// </summary>
    public class FrmHxTotal : ReportForm
    {
        public FrmHxTotal() : base("换现查询", true, "dh:单号", "rq:日期", "mc_pay:支付方式", "dh_pay:支付单号", "je_sm:扫码金额:sum", "je_hx:换现金额:sum", "mc_user:收银员")
        {
        }

        protected override object Query()
        {
            return new ReportBLL().HxTotal(Begin, End);
        }
    }
}
