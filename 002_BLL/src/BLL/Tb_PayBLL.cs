using DAL;
using Model;
using System.Collections.Generic;

namespace BLL
{
    public partial class Tb_PayBLL : BaseBLL
    {
        public List<Tb_Pay> Get()
        {
            return new Tb_PayDAL(dbType).Get();
        }
    }
}
