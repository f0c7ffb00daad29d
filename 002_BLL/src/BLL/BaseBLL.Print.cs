using DAL;
using Model;
using Utility;

namespace BLL
{
    /// <summary>
    /// 打印用的小数位（ts_local 的 print_*_digit）与本门店
    /// </summary>
    public partial class BaseBLL
    {
        private Tb_Shop _shop;

        protected int je_print_digit => Digit("print_je_digit", 2);
        protected int sl_print_digit => Digit("print_sl_digit", 2);
        protected int dj_print_digit => Digit("print_dj_digit", 2);
        protected int zk_digit => Digit("zk_digit", 2);

        /// <summary>
        /// 本门店：登录时的门店，否则按 ts_local 的 id_shop 取
        /// </summary>
        protected Tb_Shop shop => _shop ?? (_shop = LogonModel.shop ?? new Tb_ShopDAL(dbType).GetItem(new { id = id_shop }) ?? new Tb_Shop());

        /// <summary>
        /// 本门店名称
        /// </summary>
        protected string mc_shop => shop.mc;
    }
}
