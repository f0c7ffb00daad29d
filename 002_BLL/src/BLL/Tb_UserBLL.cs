/*
 * Finds one user by a where object, by id, or by an in-memory filter.
 */
using DAL;
using Model;
using System.Linq;

namespace BLL
{
    /// <summary>
    /// 用户
    /// </summary>
    public partial class Tb_UserBLL : BaseBLL
    {
        public Tb_User GetItem(object where)
        {
            return new Tb_UserDAL(dbType).GetItem(where);
        }

        public Tb_User GetItem(string id)
        {
            return GetItem(new { id });
        }

        public Tb_User GetItem(Where<Tb_User> where)
        {
            // Loads every user, then filters them in memory. Returns null when nothing matches.
            return where.Filter(new Tb_UserDAL(dbType).Get()).FirstOrDefault();
        }
    }
}
