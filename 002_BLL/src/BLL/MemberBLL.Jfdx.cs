using Model;
using System.Collections;

namespace BLL
{
    public partial class MemberBLL
    {
        /// <summary>
        /// 会员积分抵现（总部按 je_dx 扣积分）；Data 为 hyPay_Jf_dx
        /// </summary>
        public BaseResult MemberJfdx(Hashtable hs) => Post(BLL.ApiUrl.MemberJfdx, hs);
    }
}
