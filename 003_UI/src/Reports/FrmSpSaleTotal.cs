/*
 * Product sales summary with printing. Query loads rows for the date range. Print takes the
 * current items as CpxshzModel, appends a total row, and sends them through PrintData to
 * Print_SpSaleTotal.
 */
using BLL;
using Model;
using System.Linq;

namespace UI
{
    /// <summary>
    /// 商品零售汇总：每个商品的数量与金额，可打印
    /// </summary>
    public class FrmSpSaleTotal : ReportForm
    {
        public FrmSpSaleTotal() : base("商品零售汇总", true, "mc:品名", "sl:数量:sum", "je_ss:金额:sum")
        {
            AddPrintButton("btnPrint", "打印", Print);
        }

        protected override object Query()
        {
            return new ReportBLL().SpSaleTotal(Begin, End);
        }

        /// <summary>
        /// 打印显示的行，最后一行为合计
        /// </summary>
        public BaseResult Print()
        {
            var list = Items<CpxshzModel>();
            // The sums are taken before the row is added, so it does not count itself; an empty
            // list gives a total row of zeros.
            list.Add(new CpxshzModel { mc = "合计", sl = list.Sum(t => t.sl), je_ss = list.Sum(t => t.je_ss) });
            return new PrinterBLL().Print_SpSaleTotal(PrintData(list));
        }
    }
}
