/*
 * Current promotion report: Query calls ReportBLL.Cx with no dates, and the base receives false as
 * its second argument.
 */
using BLL;

namespace UI
{
    /// <summary>
    /// 当前促销查询：今天在期内的促销
    /// </summary>
    public class FrmCx : ReportForm
    {
        public FrmCx() : base("当前促销查询", false, "dh:单号", "rule_name:促销规则", "zkm:折扣码", "result_1:优惠", "day_b:开始", "day_e:结束")
        {
        }

        protected override object Query()
        {
            return new ReportBLL().Cx();
        }
    }
}
