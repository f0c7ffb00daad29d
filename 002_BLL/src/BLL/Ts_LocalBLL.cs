using DAL;
using Model;
using System.Collections.Generic;

namespace BLL
{
    public class Ts_LocalBLL : BaseBLL
    {
        public List<Ts_Local> Get()
        {
            return new Ts_LocalDAL(dbType).Get();
        }
    }
}
