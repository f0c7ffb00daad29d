/*
 * Reads print templates, either all rows filtered in memory or online templates by id from
 * tb_print_template.
 */
using Model;
using Model.Enums;
using System.Collections.Generic;

namespace DAL
{
    public class Ts_Print_TemplateDAL : BaseDAL<Ts_Print_Template>
    {
        public Ts_Print_TemplateDAL(FlagDbType dbType) : base(dbType) { }

        public List<Ts_Print_Template> Get(Where<Ts_Print_Template> where)
        {
            // Loads every row through the inherited Get, then applies the conditions; an empty
            // Where returns all rows.
            return where.Filter(Get());
        }

        /// <summary>
        /// 在线打印模板（总部下载的 tb_print_template）
        /// </summary>
        public List<Ts_Print_Template> QueryJzdListById(string id)
        {
            using (var conn = DbHelper.Open(dbType))
            {
                // ifnull makes a null flag_delete count as not deleted.
                return conn.Query<Ts_Print_Template>("select * from tb_print_template where id=@id and ifnull(flag_delete, 0)=0", new { id });
            }
        }
    }
}
