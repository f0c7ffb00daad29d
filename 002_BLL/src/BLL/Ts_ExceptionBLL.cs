/*
 * Deletes a bill's exception records, always from the Self_SQLite database whatever dbType is.
 */
using DAL;
using Model.Enums;

namespace BLL
{
    public class Ts_ExceptionBLL : BaseBLL
    {
        /// <summary>
        /// 删除单据的异常记录
        /// </summary>
        public void Delete(string id_bill)
        {
            new Ts_ExceptionDAL(FlagDbType.Self_SQLite).Delete(new { id_bill });
        }
    }
}
