/*
 * Lists all product categories through their data-access class, without any filter.
 */
using DAL;
using Model;
using System.Collections.Generic;

namespace BLL
{
    /// <summary>
    /// 商品分类
    /// </summary>
    public class Tb_SpflBLL : BaseBLL
    {
        public List<Tb_Spfl> GetList()
        {
            return new Tb_SpflDAL(dbType).Get();
        }
    }
}
