using DAL;
using System;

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
                return conn.Execute("insert into tz_fail_request (id, dh, type, apiname, jsonparm, id_hy, trycount, id_user) values (@id, @dh, @type, @apiname, @jsonparm, @id_hy, 0, @id_user)",
                    param: new { id = Guid.NewGuid().ToString(), dh, type, apiname, jsonparm, id_hy, id_user }) > 0;
            }
        }
    }
}
