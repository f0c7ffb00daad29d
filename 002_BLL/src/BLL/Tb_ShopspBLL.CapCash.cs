using Model;
using System.Collections;

namespace BLL
{
    public partial class Tb_ShopspBLL
    {
        /// <summary>
        /// 工价商品的成本行（json_param）交总部
        /// </summary>
        public BaseResult AddSPCapCash(Hashtable hs) => Post(BLL.ApiUrl.AddSPCapCash, hs);
    }
}
