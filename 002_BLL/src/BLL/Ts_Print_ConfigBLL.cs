/*
 * Reads print configuration rows, either all of them or those matching a filter.
 */
using DAL;
using Model;
using System.Collections.Generic;

namespace BLL
{
    /// <summary>
    /// 打印配置：100 结账单，400 标签
    /// </summary>
    public class Ts_Print_ConfigBLL : BaseBLL
    {
        public List<Ts_Print_Config> Get(object where)
        {
            return new Ts_Print_ConfigDAL(dbType).Get(where);
        }

        public List<Ts_Print_Config> Get(int id)
        {
            // The id is compared as text, so 100 is sent as "100". The column must hold that same
            // text for a row to match.
            return Get(new { id = id.ToString() });
        }

        public List<Ts_Print_Config> GetList()
        {
            return new Ts_Print_ConfigDAL(dbType).Get();
        }
    }
}
