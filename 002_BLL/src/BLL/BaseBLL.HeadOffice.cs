/*
 * Posts JSON to a head-office endpoint and returns the deserialized reply. Any exception becomes a
 * failed result, and every failure is logged with its messages.
 */
using Model;
using Model.Enums;
using System;
using System.Net;
using System.Text;
using Utility;

namespace BLL
{
    public partial class BaseBLL
    {
        /// <summary>
        /// 向总部（ApiUrl）的接口 api 提交 JSON（param 为对象或 JSON 文本），总部的应答即结果；
        /// 连不上总部时失败的级别为 批明细（可记入失败请求表待重试）
        /// </summary>
        public static BaseResult Post(string api, object param)
        {
            BaseResult br = new BaseResult();
            try
            {
                using (WebClient client = new NewWebClient(15000) { Encoding = Encoding.UTF8 })
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    // A string param is sent as-is as JSON text; any other object is serialized
                    // first.
                    string json = client.UploadString(ApiUrl.TrimEnd('/') + "/" + api, param as string ?? JsonConvert.SerializeObject(param));
                    // A null deserialization keeps the empty, unsuccessful result.
                    br = JsonConvert.DeserializeObject<BaseResult>(json, true) ?? br;
                }
            }
            catch (Exception ex)
            {
                br.Success = false;
                br.Message.Add("未连接总部：" + ex.Message);
                // With no HTTP response, such as a timeout or refused connection, the level is
                // 批明细; a server error response gives Error.
                br.Level = (ex as WebException)?.Response == null ? ErrorLevel.批明细 : ErrorLevel.Error;
            }
            if (!br.Success)
            {
                Log.Info("总部接口 " + api + " 失败：" + string.Join(";", br.Message));
            }
            return br;
        }
    }
}
