using Model;
using Model.Enums;

namespace DAL
{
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
