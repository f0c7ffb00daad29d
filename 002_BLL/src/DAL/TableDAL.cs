/*
 * Binds each model type to the generic BaseDAL, one thin class per table, and forwards the
 * database selector to the base constructor. None adds members, so all reads and writes come from
 * BaseDAL<T>. Supporting another table means adding another two-line class here with its model.
 */
using Model;
using Model.Enums;

namespace DAL
{
    public class Td_Pos_2DAL : BaseDAL<Td_Pos_2>
    {
        /// <summary>
        /// dbType is passed on unchanged; DbHelper.GetFile ignores it, so every class here reaches
        /// the same pos.db.
        /// </summary>
        public Td_Pos_2DAL(FlagDbType dbType) : base(dbType) { }
    }

    public class Td_Pos_SkDAL : BaseDAL<Td_Pos_Sk>
    {
        public Td_Pos_SkDAL(FlagDbType dbType) : base(dbType) { }
    }

    public class Ts_ExceptionDAL : BaseDAL<Ts_Exception>
    {
        public Ts_ExceptionDAL(FlagDbType dbType) : base(dbType) { }
    }

    public class Td_Noload_LsDAL : BaseDAL<Td_Noload_Ls>
    {
        public Td_Noload_LsDAL(FlagDbType dbType) : base(dbType) { }
    }

    public class Tb_PayDAL : BaseDAL<Tb_Pay>
    {
        public Tb_PayDAL(FlagDbType dbType) : base(dbType) { }
    }

    public class Ts_LocalDAL : BaseDAL<Ts_Local>
    {
        /// <summary>
        /// Ts_Local rows are bm/value pairs whose values come back as strings.
        /// </summary>
        public Ts_LocalDAL(FlagDbType dbType) : base(dbType) { }
    }

    public class Tb_HyDAL : BaseDAL<Tb_Hy>
    {
        public Tb_HyDAL(FlagDbType dbType) : base(dbType) { }
    }

    public class Tb_Hy_JfruleDAL : BaseDAL<Tb_Hy_Jfrule>
    {
        public Tb_Hy_JfruleDAL(FlagDbType dbType) : base(dbType) { }
    }

    public class Tb_ShopspDAL : BaseDAL<Tb_Shopsp>
    {
        public Tb_ShopspDAL(FlagDbType dbType) : base(dbType) { }
    }

    public class Tb_ShopDAL : BaseDAL<Tb_Shop>
    {
        public Tb_ShopDAL(FlagDbType dbType) : base(dbType) { }
    }

    public class Tb_UserDAL : BaseDAL<Tb_User>
    {
        public Tb_UserDAL(FlagDbType dbType) : base(dbType) { }
    }

    public class Tb_SpflDAL : BaseDAL<Tb_Spfl>
    {
        public Tb_SpflDAL(FlagDbType dbType) : base(dbType) { }
    }

    public class Td_Pos_1DAL : BaseDAL<Td_Pos_1>
    {
        public Td_Pos_1DAL(FlagDbType dbType) : base(dbType) { }
    }
}
