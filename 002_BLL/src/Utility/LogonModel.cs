/*
 * Static, process-wide holders for the current user and shop; both stay null until assigned.
 */
using Model;

namespace Utility
{
    /// <summary>
    /// 当前登录的用户与门店
    /// </summary>
    public static class LogonModel
    {
        public static Tb_User user { get; set; }

        public static Tb_Shop shop { get; set; }
    }
}
