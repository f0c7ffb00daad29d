/*
 * Lists every row of ts_parm_pos, the table named after the Ts_Parm_Pos class, without any filter.
 */
using DAL;
using Model;
using System.Collections.Generic;

namespace BLL
{
    public class Ts_Parm_PosBLL : BaseBLL
    {
        /// <summary>
        /// 总部下发的全部收银参数
        /// </summary>
        public List<Ts_Parm_Pos> list()
        {
            return new BaseDAL<Ts_Parm_Pos>(dbType).Get();
        }
    }
}
