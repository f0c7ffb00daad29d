using Model;
using System.Collections;

namespace BLL
{
    /// <summary>
    /// 会员储值卡扣款（总部）
    /// </summary>
    public class CzkPayBLL : BaseBLL
    {
        /// <summary>
        /// 储值卡扣款（data 中各卡）并积分抵现（je_dx），同一请求；Data 为 hyPay_Jf_Result
        /// </summary>
        public BaseResult PayandJfdx(Hashtable hs) => Post(BLL.ApiUrl.PayandJfdx, hs);

        /// <summary>
        /// 多张储值卡扣款（data 中各卡的卡主、密码、金额）；Data 为各卡的 hyPayResult
        /// </summary>
        public BaseResult MoreCardsConsume(Hashtable hs) => Post(BLL.ApiUrl.MoreCardsConsume, hs);
    }
}
