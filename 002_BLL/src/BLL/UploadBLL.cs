/*
 * Uploads unsent retail bills. It first replays failed requests, then reads the heads, lines and
 * payments of bills in td_ls_1 that are not listed in td_noload_ls. It posts them all in one
 * request. On success it moves each bill's rows into the matching "c" tables, which ReportBLL
 * reads together with the unsent ones.
 */
using DAL;
using Model;
using Model.Enums;
using System.Data;
using System.Linq;

namespace BLL
{
    /// <summary>
    /// 上传数据（标题栏“上传数据”）
    /// </summary>
    public class UploadBLL : BaseBLL
    {
        /// <summary>
        /// 先重试失败的请求，再把未上传的零售单（td_ls_*，特殊业务记下不上传的 td_noload_ls 除外）交总部，
        /// 总部收下后移入已上传的 td_ls_*c；Data 为上传的单据数
        /// </summary>
        public BaseResult Upload()
        {
            // Retry's result is ignored, so failed replays do not stop the upload.
            new Tz_Fail_RequestBLL().Retry();
            DataTable heads, bodies, sks;
            using (var conn = DbHelper.Open(dbType))
            {
                // All three reads use the same subquery, so the lines and payments match the
                // heads. Bills marked not-to-upload stay in td_ls_* and are never sent.
                const string unsent = "select id from td_ls_1 where id not in (select id from td_noload_ls)";
                heads = conn.QueryTable("select * from td_ls_1 where id in (" + unsent + ")");
                bodies = conn.QueryTable("select * from td_ls_2 where id_bill in (" + unsent + ")");
                sks = conn.QueryTable("select * from td_ls_sk where id_bill in (" + unsent + ")");
            }
            // Nothing to send returns success with Data 0, and headquarters is not called.
            if (heads.Rows.Count == 0)
            {
                return new BaseResult { Success = true, Data = 0 };
            }
            BaseResult br = Post(BLL.ApiUrl.Upload, new { id_shop, id_lszd, td_ls_1 = heads, td_ls_2 = bodies, td_ls_sk = sks });
            // On failure nothing is moved, so the same bills are sent again on the next upload.
            if (!br.Success)
            {
                return br;
            }
            Transaction((conn, tran) =>
            {
                // Only the heads read earlier are moved. A bill saved between that read and this
                // loop stays unsent until the next upload.
                foreach (string id in heads.Rows.Cast<DataRow>().Select(t => t["id"].ToString()))
                {
                    // Lines and payments move before the head. The copy uses the "c" table's
                    // columns, so the source table must have every one of them. "insert or
                    // replace" overwrites any row with the same key already in the "c" table.
                    foreach (var table in new[] { ("td_ls_2", "id_bill"), ("td_ls_sk", "id_bill"), ("td_ls_1", "id") })
                    {
                        string columns = string.Join(",", conn.Columns(table.Item1 + "c", tran));
                        conn.Execute("insert or replace into " + table.Item1 + "c (" + columns + ") select " + columns + " from " + table.Item1 + " where " + table.Item2 + "=@id", tran, new { id });
                        conn.Execute("delete from " + table.Item1 + " where " + table.Item2 + "=@id", tran, new { id });
                    }
                }
            }, FlagDbType.Self_SQLite);
            Log.Info("上传单据 " + heads.Rows.Count + " 张");
            return new BaseResult { Success = true, Data = heads.Rows.Count };
        }
    }
}
