using Model;
using System.Collections;

namespace BLL
{
    /// <summary>
    /// 会员储值卡扣款（总部接口；本机未连接总部，一律拒绝）
    /// </summary>
    public class CzkPayBLL : BaseBLL
    {
        public BaseResult PayandJfdx(Hashtable hs) => new BaseResult { Message = { "未连接总部" } };

        public BaseResult MoreCardsConsume(Hashtable hs) => new BaseResult { Message = { "未连接总部" } };
    }
}
