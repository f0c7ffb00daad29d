/*
 * Stock report: Query calls ReportBLL.SpKc with no dates, and the base receives false as its
 * second argument.
 */
using BLL;

namespace UI
{
    /// <summary>
    /// 商品库存查询
    /// </summary>
    public class FrmSpKc : ReportForm
    {
        public FrmSpKc() : base("商品库存查询", false, "bm:编码", "barcode:条码", "mc:品名", "dw:单位", "dj_ls:售价", "sl_kc:库存:sum")
        {
        }

        protected override object Query()
        {
            return new ReportBLL().SpKc();
        }
    }
}
