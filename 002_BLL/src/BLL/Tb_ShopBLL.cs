using Model;

namespace BLL
{
    /// <summary>
    /// 门店
    /// </summary>
    public class Tb_ShopBLL : BaseBLL
    {
        /// <summary>
        /// 本门店
        /// </summary>
        public Tb_Shop GetItem()
        {
            return shop;
        }
    }
}
