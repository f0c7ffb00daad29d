/*
 * Reads one parameter value, issued by headquarters, by its code.
 */
using DAL;
using System;

namespace BLL
{
    /// <summary>
    /// 总部下发的收银参数（ts_parm_pos）
    /// </summary>
    public class Ts_ParmBLL : BaseBLL
    {
        /// <summary>
        /// 参数值，没有时为空
        /// </summary>
        public string Get(string parmcode)
        {
            using (var conn = DbHelper.Open(dbType))
            {
                // Convert.ToString turns a missing row (null) and a DBNull value into "". Callers
                // therefore cannot tell an absent parameter from an empty one.
                return Convert.ToString(conn.ExecuteScalar("select parmvalue from ts_parm_pos where parmcode=@parmcode", param: new { parmcode }));
            }
        }
    }
}
