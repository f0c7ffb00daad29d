/*
 * Shift handover report: Query passes the date range to ReportBLL.Jb, and the print button calls
 * PrintJb with Selected("id").
 */
using BLL;

namespace UI
{
    /// <summary>
    /// 交班查询：补打选中的交班单及该班的商品销售
    /// </summary>
    public class FrmJb : ReportForm
    {
        public FrmJb() : base("交班查询", true, "rq:当班时间", "rq_create:交班时间", "mc_user:收银员", "je_xs:销售金额:sum", "bs_xs:销售笔数:sum",
            "je_xsth:退货金额:sum", "bs_xsth:退货笔数:sum", "je_backup:备用金")
        {
            // The lambda runs at click time, so it uses the row selected then.
            AddPrintButton("btnPrint", "打印", () => new ReportBLL().PrintJb(Selected("id")));
        }

        protected override object Query()
        {
            return new ReportBLL().Jb(Begin, End);
        }
    }
}
