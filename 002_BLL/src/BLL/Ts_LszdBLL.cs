/*
 * Reads one cash-terminal record from ts_lszd by id, or the default when there is no match.
 */
using DAL;
using Model;

namespace BLL
{
    /// <summary>
    /// 收银终端
    /// </summary>
    public class Ts_LszdBLL : BaseBLL
    {
        public Ts_Lszd Get(string id)
        {
            return new BaseDAL<Ts_Lszd>(dbType).GetItem(new { id });
        }
    }
}
