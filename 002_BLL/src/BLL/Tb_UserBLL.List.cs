/*
 * Adds to the user business class an unfiltered list of all users.
 */
using DAL;
using Model;
using System.Collections.Generic;

namespace BLL
{
    public partial class Tb_UserBLL
    {
        public List<Tb_User> GetList()
        {
            return new Tb_UserDAL(dbType).Get();
        }
    }
}
