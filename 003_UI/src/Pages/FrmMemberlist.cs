/*
 * Member list page: ListPage supplies search and grid, and this class names three columns and
 * returns all members from MemberBLL.
 */
using BLL;
using Model;
using System.Collections.Generic;

namespace UI
{
    /// <summary>
    /// 会员：本机会员资料列表
    /// </summary>
    public class FrmMemberlist : ListPage<Tb_Hy>
    {
        public FrmMemberlist() : base("会员", "membercard:会员卡号", "name:姓名", "phone:手机号")
        {
        }

        protected override IEnumerable<Tb_Hy> Rows()
        {
            return new MemberBLL().GetList();
        }
    }
}
