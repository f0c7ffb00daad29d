using Model;

namespace BLL
{
    public partial class MemberBLL
    {
        /// <summary>
        /// 会员（Data 为 Member）。本机只有会员资料，余额与积分不在本机
        /// </summary>
        public BaseResult GetMemberById(string id)
        {
            var baseinfo = GetItem(id);
            return new BaseResult { Success = baseinfo != null, Data = baseinfo == null ? null : new Member { baseinfo = baseinfo } };
        }
    }
}
