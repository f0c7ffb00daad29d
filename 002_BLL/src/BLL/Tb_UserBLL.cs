using DAL;
using Model;

namespace BLL
{
    public class Tb_UserBLL : BaseBLL
    {
        public Tb_User GetItem(object where)
        {
            return new BaseDAL<Tb_User>(dbType).GetItem(where);
        }
    }
}
