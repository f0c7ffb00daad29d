using Model;
using System.Collections;

namespace BLL
{
    public partial class MemberBLL
    {
        /// <summary>
        /// 会员积分抵现（总部接口；本机未连接总部，一律拒绝）
        /// </summary>
        public BaseResult MemberJfdx(Hashtable hs) => new BaseResult { Message = { "未连接总部" } };
    }
}
