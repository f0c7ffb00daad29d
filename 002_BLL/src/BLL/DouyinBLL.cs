using Model;
using System.Collections;

namespace BLL
{
    /// <summary>
    /// 团购券核销（总部接口；本机未连接总部，一律拒绝）
    /// </summary>
    public class DouyinBLL : BaseBLL
    {
        public BaseResult AuditCoupon(Hashtable hs) => new BaseResult { Message = { "未连接总部" } };
    }
}
