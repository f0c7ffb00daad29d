/*
 * Stores failed headquarters calls in tz_fail_request and replays them later. Retry posts each
 * saved request in creation order. It then deletes the request or raises its trycount.
 */
using DAL;
using System;
using System.Data;

namespace BLL
{
    /// <summary>
    /// 调用总部失败的请求（tz_fail_request），等待重试
    /// </summary>
    public class Tz_Fail_RequestBLL : BaseBLL
    {
        public bool Add(string type, string dh, string id_hy, string apiname, string jsonparm)
        {
            using (var conn = DbHelper.Open(dbType))
            {
                // Each record gets a new GUID as its id and a trycount of 0. id_user comes from
                // the base class. Returns true when a row was inserted.
                return conn.Execute("insert into tz_fail_request (id, dh, type, apiname, jsonparm, id_hy, trycount, id_user) values (@id, @dh, @type, @apiname, @jsonparm, @id_hy, 0, @id_user)",
                    param: new { id = Guid.NewGuid().ToString(), dh, type, apiname, jsonparm, id_hy, id_user }) > 0;
            }
        }

        /// <summary>
        /// 重试：各请求重新提交总部，成功的删去，仍失败的 trycount 加 1；返回成功的条数
        /// </summary>
        public int Retry()
        {
            int done = 0;
            using (var conn = DbHelper.Open(dbType))
            {
                // The whole list is read into a DataTable before anything changes, so deleting
                // rows inside the loop does not disturb it. Requests are retried however often
                // they have failed before.
                foreach (DataRow request in conn.QueryTable("select id, apiname, jsonparm from tz_fail_request order by rq_create").Rows)
                {
                    bool success = Post(request["apiname"].ToString(), request["jsonparm"].ToString()).Success;
                    conn.Execute(success ? "delete from tz_fail_request where id=@id" : "update tz_fail_request set trycount=trycount+1 where id=@id", param: new { id = request["id"] });
                    // done counts successes only. A request that keeps failing stays in the table,
                    // and its trycount grows on every call.
                    done += success ? 1 : 0;
                }
            }
            return done;
        }
    }
}
