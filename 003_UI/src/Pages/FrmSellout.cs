/*
 * FrmSellout lists all store products from Tb_ShopspBLL with price and stock columns. FrmStock
 * inherits it unchanged, giving a second page type with the same list.
 */
using BLL;
using Model;
using System.Collections.Generic;

namespace UI
{
    /// <summary>
    /// 调价：门店商品的售价与库存
    /// </summary>
    public class FrmSellout : ListPage<Tb_Shopsp>
    {
        public FrmSellout() : base("商品价格与库存", "bm:编码", "barcode:条码", "mc:品名", "dw:单位", "dj_ls:售价", "sl_kc:库存")
        {
        }

        protected override IEnumerable<Tb_Shopsp> Rows()
        {
            return new Tb_ShopspBLL().GetList(null);
        }
    }

    /// <summary>
    /// 库存：与调价同一商品列表，导航中另有其编码
    /// </summary>
    public class FrmStock : FrmSellout
    {
    }
}
