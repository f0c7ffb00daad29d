/*
 * Product lookups used when printing labels.
 */
using DAL;
using Model;

namespace BLL
{
    public partial class Tb_ShopspBLL
    {
        public Tb_Shopsp GetItem(object where)
        {
            return new Tb_ShopspDAL(dbType).GetItem(where);
        }

        /// <summary>
        /// 标签上的条码：商品条码，没有时为商品编码
        /// </summary>
        public string GetBarcode(Tb_Shopsp_Query item)
        {
            // A null or empty barcode falls back to the product code bm, so a label always has a
            // code to print.
            return string.IsNullOrEmpty(item.barcode) ? item.bm : item.barcode;
        }
    }
}
