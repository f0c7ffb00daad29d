/*
 * Looks up a local member by card number first, then by phone, and returns the combined member
 * record, or null.
 */
using DAL;
using Model;

namespace BLL
{
    public partial class MemberBLL
    {
        /// <summary>
        /// 按会员卡号或手机号找会员（本机会员资料，余额等取自总部）；没有时为 null
        /// </summary>
        public Member Find(string key)
        {
            Tb_HyDAL dal = new Tb_HyDAL(dbType);
            Tb_Hy hy = dal.GetItem(new { membercard = key }) ?? dal.GetItem(new { phone = key });
            return hy == null ? null : (Member)GetMemberById(hy.id).Data;
        }
    }
}
