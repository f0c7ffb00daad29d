/*
 * Reads payment methods from tb_pay, and the settings rows for one payment type from
 * tb_pay_config.
 */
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

        public List<Tb_Pay> GetAllList()
        {
            return Get();
        }

        /// <summary>
        /// 支付类型 flag_type 的参数（tb_pay_config）
        /// </summary>
        public List<Tb_Pay_Config> get_pay_config(int flag_type)
        {
            // BaseDAL turns the anonymous object into "where flag_type=@flag_type", so only rows
            // with that exact type are returned.
            return new BaseDAL<Tb_Pay_Config>(dbType).Get(new { flag_type });
        }
    }
}
