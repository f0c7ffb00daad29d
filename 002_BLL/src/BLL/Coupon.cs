using Model;
using System.Collections;

namespace BLL
{
    /// <summary>
    /// 会员储值卡支付（PayType.Coupon）：总部从单据会员（id_hy）的卡上扣 je_pay，密码为 pay_pwd；Data 为 hyPayResult
    /// </summary>
    public class Coupon : BasePayBLL
    {
        public override BaseResult Pay(Hashtable hs) => Post(BLL.ApiUrl.Consume, hs);
    }
}
