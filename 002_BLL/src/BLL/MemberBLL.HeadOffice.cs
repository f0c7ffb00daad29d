/*
 * Builds a member from local profile data and overlays balance, points and time cards from head
 * office, keeping empty defaults when the call fails.
 */
using Model;
using System.Collections.Generic;
using Utility;

namespace BLL
{
    public partial class MemberBLL
    {
        /// <summary>
        /// 会员（Data 为 Member）：资料取自本机，储值余额、积分与次卡取自总部（连不上总部时为空）
        /// </summary>
        public BaseResult GetMemberById(string id)
        {
            var baseinfo = GetItem(id);
            if (baseinfo == null)
            {
                // An unknown id gives an unsuccessful result with no data.
                return new BaseResult();
            }
            Member member = new Member { baseinfo = baseinfo, je = new Hy_Je(), jf = new Hy_Jf(), timescard = new List<Timescard_Query>() };
            BaseResult br = Post(BLL.ApiUrl.GetMember, new { id_hy = id });
            Member card = br.Success ? JsonConvert.DeserializeObject<Member>(br.Data.ToString()) : null;
            // Each part is replaced only when head office returned it, so a missing part stays
            // empty rather than null.
            member.je = card?.je ?? member.je;
            member.jf = card?.jf ?? member.jf;
            member.timescard = card?.timescard ?? member.timescard;
            return new BaseResult { Success = true, Data = member };
        }
    }
}
