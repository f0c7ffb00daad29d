using DAL;
using Model;

namespace BLL
{
    public class Tb_ShopBLL : BaseBLL
    {
        /// <summary>
        /// 本机所属门店（ts_local 的 id_shop）
        /// </summary>
        public Tb_Shop GetItem()
        {
            return new BaseDAL<Tb_Shop>(dbType).GetItem(new { id = id_shop });
        }
    }
}
