/*
 * Gives Ts_LabelFormat the inherited BaseDAL access, passing dbType through.
 */
using Model;
using Model.Enums;

namespace DAL
{
    public class Ts_LabelFormatDAL : BaseDAL<Ts_LabelFormat>
    {
        public Ts_LabelFormatDAL(FlagDbType dbType) : base(dbType) { }
    }
}
