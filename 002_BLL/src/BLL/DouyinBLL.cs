using Model;
using System.Collections;

namespace BLL
{
    /// <summary>
    /// 团购券核销（总部）
    /// </summary>
    public class DouyinBLL : BaseBLL
    {
        /// <summary>
        /// 核销券 object_id（面额 audit_amount）；Data 为 douyinCoupon_result
        /// </summary>
        public BaseResult AuditCoupon(Hashtable hs) => Post(BLL.ApiUrl.AuditCoupon, hs);
    }
}
