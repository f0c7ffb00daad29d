/*
 * Cashier report with printing. Query numbers the rows from 1 in the order ReportBLL.Sy returns
 * them. Print appends a total row, adds the payment method list to the print data and calls
 * Print_SY.
 */
using BLL;
using Model;
using System.Linq;

namespace UI
{
    /// <summary>
    /// 收银报表：每个收银员按支付方式的收款，可打印
    /// </summary>
    public class FrmSy : ReportForm
    {
        public FrmSy() : base("收银报表", true, "xh:序号", "mc_user:收银员", "je_xj:现金:sum", "je_czk:储值卡:sum", "je_zfb:支付宝:sum", "je_wx:微信:sum", "je_total:合计:sum")
        {
            AddPrintButton("btnPrint", "打印", Print);
        }

        protected override object Query()
        {
            var list = new ReportBLL().Sy(Begin, End);
            // xh is a 1-based string, so three cashiers get "1", "2" and "3".
            for (int i = 0; i < list.Count; i++)
            {
                list[i].xh = (i + 1).ToString();
            }
            return list;
        }

        /// <summary>
        /// 打印显示的行，最后一行为合计
        /// </summary>
        public BaseResult Print()
        {
            var list = Items<SybbModel>();
            // The sums are taken before Add, so the total row is not counted in itself; it leaves
            // xh unset.
            list.Add(new SybbModel
            {
                mc_user = "合计", je_xj = list.Sum(t => t.je_xj), je_czk = list.Sum(t => t.je_czk), je_zfb = list.Sum(t => t.je_zfb),
                je_wx = list.Sum(t => t.je_wx), je_total = list.Sum(t => t.je_total)
            });
            var ht = PrintData(list);
            // Adds a "pays" entry holding Tb_PayBLL.Get() to the data from PrintData before it
            // goes to Print_SY.
            ht.Add("pays", new Tb_PayBLL().Get());
            return new PrinterBLL().Print_SY(ht);
        }
    }
}
