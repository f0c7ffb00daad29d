/*
 * Lists the products that match a where object, through the product data-access class.
 */
using DAL;
using Model;
using System.Collections.Generic;

namespace BLL
{
    public partial class Tb_ShopspBLL : BaseBLL
    {
        public List<Tb_Shopsp> GetList(object where)
        {
            return new Tb_ShopspDAL(dbType).Get(where);
        }
    }
}
