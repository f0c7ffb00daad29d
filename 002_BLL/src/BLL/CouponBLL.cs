using Model;
using System.Collections;

namespace BLL
{
    /// <summary>
    /// 会员优惠券核销与消费送券（总部接口；本机未连接总部，一律拒绝）
    /// </summary>
    public class CouponBLL : BaseBLL
    {
        public BaseResult ConsumeById(Hashtable hs) => new BaseResult { Message = { "未连接总部" } };
    }
}
