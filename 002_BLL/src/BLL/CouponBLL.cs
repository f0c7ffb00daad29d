using Model;
using System.Collections;

namespace BLL
{
    /// <summary>
    /// 会员优惠券（总部）
    /// </summary>
    public class CouponBLL : BaseBLL
    {
        /// <summary>
        /// 有 couponId（逗号分隔）时核销这些券；没有时按总部规则给会员（member）送券
        /// </summary>
        public BaseResult ConsumeById(Hashtable hs) => Post(BLL.ApiUrl.ConsumeById, hs);

        /// <summary>
        /// 会员 id_hy 可用的券 couponId；Data 为 CouponModel（je_use 为券面额）
        /// </summary>
        public BaseResult GetById(string couponId, string id_hy) => Post(BLL.ApiUrl.GetCoupon, new { couponId, id_hy });
    }
}
