/*
 * Gross margin report: Query passes Begin and End to ReportBLL.ML, shown per product with
 * quantity, sales, cost and margin.
 */
using BLL;

namespace UI
{
    /// <summary>
    /// 毛利报表：每个商品的销售额、成本与毛利
    /// </summary>
    public class FrmML : ReportForm
    {
        public FrmML() : base("毛利报表", true, "bm:编码", "mc:品名", "sl:数量:sum", "je:销售额:sum", "je_cb:成本:sum", "je_ml:毛利:sum")
        {
        }

        protected override object Query()
        {
            return new ReportBLL().ML(Begin, End);
        }
    }
}
