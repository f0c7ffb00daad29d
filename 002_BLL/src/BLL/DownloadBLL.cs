/*
 * Pulls master data from head office for the tables listed in ts_project_receive and merges it
 * into local SQLite in one transaction. For each table, rows are staged in its import table,
 * target rows matching the filter are deleted, and the staged rows are copied across. Per-table
 * row counts are returned and logged.
 */
using DAL;
using Model;
using Model.Enums;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Utility;

namespace BLL
{
    /// <summary>
    /// 下载数据（标题栏“下载数据”）
    /// </summary>
    public class DownloadBLL : BaseBLL
    {
        /// <summary>
        /// 向总部要 ts_project_receive 登记的各表的资料：收到的行先写入导入表 im_from，
        /// 再按 im_filter 替换 update_table 中的同一行、加入新行；Data 为各表（table_mc）收到的行数
        /// </summary>
        public BaseResult Download()
        {
            List<DataRow> receives;
            using (var conn = DbHelper.Open(dbType))
            {
                // sort_id fixes the order in which tables are merged.
                receives = conn.QueryTable("select table_name, table_mc, im_from, im_filter, update_table from ts_project_receive order by sort_id").Rows.Cast<DataRow>().ToList();
            }
            // A failed request returns head office's result unchanged and leaves local data
            // untouched.
            BaseResult br = Post(BLL.ApiUrl.Download, new { id_shop, id_lszd, tables = receives.Select(t => t["table_name"].ToString()) });
            if (!br.Success)
            {
                return br;
            }
            var data = JsonConvert.DeserializeObject<Dictionary<string, List<Dictionary<string, object>>>>(br.Data.ToString());
            var counts = new Dictionary<string, int>();
            Transaction((conn, tran) =>
            {
                // Tables that head office did not return are skipped, not cleared.
                foreach (DataRow receive in receives.Where(t => data.ContainsKey(t["table_name"].ToString())))
                {
                    string from = receive["im_from"].ToString(), to = receive["update_table"].ToString();
                    // Only columns shared by the import and target tables are used; incoming
                    // fields outside them are dropped below.
                    var columns = conn.Columns(from, tran).Intersect(conn.Columns(to, tran)).ToList();
                    // Clearing the staging table first keeps rows from an earlier download out of
                    // this merge.
                    conn.Execute("delete from " + from, tran);
                    foreach (var row in data[receive["table_name"].ToString()])
                    {
                        var values = row.Where(t => columns.Contains(t.Key)).ToDictionary(t => t.Key, t => t.Value);
                        conn.Execute("insert into " + from + " (" + string.Join(",", values.Keys) + ") values (" + string.Join(",", values.Keys.Select(t => "@" + t)) + ")", tran, values);
                    }
                    // Target rows that im_filter matches against any staged row are removed, so
                    // the insert below replaces them instead of duplicating them.
                    conn.Execute("delete from " + to + " where exists (select 1 from " + from + " where " + receive["im_filter"] + ")", tran);
                    conn.Execute("insert into " + to + " (" + string.Join(",", columns) + ") select " + string.Join(",", columns) + " from " + from, tran);
                    counts[receive["table_mc"].ToString()] = data[receive["table_name"].ToString()].Count;
                }
            }, FlagDbType.Self_SQLite);
            Log.Info("下载资料：" + string.Join("，", counts.Select(t => t.Key + " " + t.Value)));
            return new BaseResult { Success = true, Data = counts };
        }
    }
}
