/*
 * Reads a user's function permission from tb_user_grant and maps the flag to success, a Warning
 * that needs supervisor approval, or an Error. Approval checks the supervisor's code and password,
 * then reruns the same check for that supervisor.
 */
using DAL;
using Model;
using Model.Enums;

namespace BLL
{
    /// <summary>
    /// 功能权限（tb_user_grant）：flag_grant 1 有权；2 需主管授权（失败级别 Warning）；无行或其他值为无权（Error）
    /// </summary>
    public class GrantBLL : BaseBLL
    {
        /// <summary>
        /// 用户（缺省为登录用户）是否有此功能的权限
        /// </summary>
        public BaseResult IsGrant(BmFunction bmgn, string id_user = null)
        {
            BaseResult result = new BaseResult();
            int flag;
            using (var conn = DbHelper.Open(dbType))
            {
                // When no id is passed, the instance's logged-in user id is used.
                flag = conn.Count("select flag_grant from tb_user_grant where id_user=@id_user and bm_function=@bm_function",
                    new { id_user = id_user ?? this.id_user, bm_function = bmgn.ToString() });
            }
            // Only flag 1 succeeds; flag 2 fails with Warning, and 0 or any other value fails with
            // Error.
            result.Success = flag == 1;
            if (flag == 2)
            {
                result.Level = ErrorLevel.Warning;
                result.Message.Add("此功能需要主管授权");
            }
            else if (!result.Success)
            {
                result.Level = ErrorLevel.Error;
                result.Message.Add("您没有此功能的权限");
            }
            return result;
        }

        /// <summary>
        /// 主管授权：工号与密码相符且其本人有此功能的权限
        /// </summary>
        public BaseResult Approve(BmFunction bmgn, string code, string pwd)
        {
            Tb_User user = new Tb_UserBLL().GetItem(new { code });
            if (user == null || user.pwd != pwd)
            {
                BaseResult result = new BaseResult();
                result.Message.Add("工号或密码错误");
                return result;
            }
            Log.Info("主管授权：" + user.name + " " + bmgn);
            // The result is the supervisor's own grant check, so a supervisor whose flag is 2 also
            // gets a Warning.
            return IsGrant(bmgn, user.id);
        }
    }
}
