/*
 * Daily retail report: Query returns ReportBLL.SaleBillDay for Begin to End, with bill count and
 * amount columns.
 */
using BLL;

namespace UI
{
    /// <summary>
    /// 零售日报表：每天的单数与金额
    /// </summary>
    public class FrmSaleBillDay : ReportForm
    {
        public FrmSaleBillDay() : base("零售日报表", true, "rq:日期", "bs:单数:sum", "je_mxtotal:商品金额:sum", "je_yh_total:优惠:sum", "je_ys:应收:sum")
        {
        }

        protected override object Query()
        {
            return new ReportBLL().SaleBillDay(Begin, End);
        }
    }
}
