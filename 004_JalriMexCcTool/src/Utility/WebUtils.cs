/*
 * Sends form-encoded POST requests and reads the whole reply as UTF-8 text, with the body built by
 * HttpClientUtil.BuildQuery. ApiUrl holds the relative paths of the cloud endpoints, which callers
 * append to a base URL.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace JalriMex.CcTool.Utility
{
    /// <summary>
    /// 表单 POST（UTF-8），返回应答正文
    /// </summary>
    public class WebUtils
    {
        public string DoPost(string url, IDictionary<string, string> parameters, int timeout)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            // Milliseconds; it covers GetRequestStream and GetResponse, not reading the reply
            // body.
            request.Timeout = timeout;
            request.ContentType = "application/x-www-form-urlencoded;charset=utf-8";
            byte[] body;
            // HttpClientUtil is created only to build the query string and is disposed right
            // after.
            using (var client = new HttpClientUtil())
            {
                body = Encoding.UTF8.GetBytes(client.BuildQuery(parameters, true));
            }
            using (var stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            // GetResponse throws WebException for error statuses such as 4xx and 5xx, so only a
            // successful reply is read; it is decoded as UTF-8 whatever charset the server names.
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }

    /// <summary>
    /// 云端接口路径（接在 Url 或 BUSIN_URL 之后）
    /// </summary>
    public class ApiUrl
    {
        public const string ThirdService_GetAppSetting = "/ThirdService/GetAppSetting";
        public const string ThirdService_SyncShop = "/ThirdService/SyncShop";
        public const string ThirdService_SyncShopSp = "/ThirdService/SyncShopSp";
        public const string MQTTService_Register = "/MQTTService/Register";
        public const string MQTTService_CheckService = "/MQTTService/CheckService";
        public const string BusinessService_GetSptjList = "/BusinessService/GetSptjList";
        public const string ScaleManagerService_List = "/ScaleManagerService/List";
        public const string ScaleManagerService_AddOrEdit = "/ScaleManagerService/AddOrEdit";
    }
}
