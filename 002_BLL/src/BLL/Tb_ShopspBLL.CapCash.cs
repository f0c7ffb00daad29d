using Model;
using System.Collections;

namespace BLL
{
    public partial class Tb_ShopspBLL
    {
        /// <summary>
        /// 上传工价商品的成本行（总部接口；本机未连接总部，一律拒绝）
        /// </summary>
        public BaseResult AddSPCapCash(Hashtable hs) => new BaseResult { Message = { "未连接总部" } };
    }
}
