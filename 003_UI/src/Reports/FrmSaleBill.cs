/*
 * Retail bill report from ReportBLL.SaleBill for the date range; "补打" passes Selected("id"), read
 * at click time, to PrinterBLL.Print_Bill.
 */
using BLL;

namespace UI
{
    /// <summary>
    /// 零售单查询：补打选中的单据
    /// </summary>
    public class FrmSaleBill : ReportForm
    {
        public FrmSaleBill() : base("零售单查询", true, "dh:单号", "rq:日期", "mc_user:收银员", "mc_hy:会员", "je_mxtotal:商品金额:sum", "je_yh_total:优惠:sum", "je_ys:应收:sum")
        {
            AddPrintButton("btnPrint", "补打", () => new PrinterBLL().Print_Bill(Selected("id")));
        }

        protected override object Query()
        {
            return new ReportBLL().SaleBill(Begin, End);
        }
    }
}
