/*
 * Gives Ts_Print_Config the inherited BaseDAL access, passing dbType through.
 */
using Model;
using Model.Enums;

namespace DAL
{
    public class Ts_Print_ConfigDAL : BaseDAL<Ts_Print_Config>
    {
        public Ts_Print_ConfigDAL(FlagDbType dbType) : base(dbType) { }
    }
}
