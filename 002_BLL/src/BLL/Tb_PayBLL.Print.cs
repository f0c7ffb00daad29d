using Model;
using System.Collections.Generic;

namespace BLL
{
    public partial class Tb_PayBLL
    {
        /// <summary>
        /// 所有支付方式
        /// </summary>
        public List<Tb_Pay> GetAllList()
        {
            return Get();
        }
    }
}
