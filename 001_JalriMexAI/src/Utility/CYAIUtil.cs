/*
 * Sends a JSON-serialized request to the AI engine host and wraps the reply in a BaseResult,
 * logging each call's messages whether it succeeds or fails.
 */
using System;
using Newtonsoft.Json.Linq;

namespace JalriMex.AI
{
    /// <summary>
    /// AI引擎及授权中心接口：POST JSON 到 http://ai_host/方法，应答为 JSON，code 为0成功，msg 为提示
    /// </summary>
    public class CYAIUtil
    {
        /// <summary>纯云端模式（本机无AI环境）；本组件的引擎在 ai_host，未启用此模式</summary>
        public static bool _IsCYAI;

        /// <summary>调用引擎，成功时 Data 为应答 JSON</summary>
        public static BaseResult Post(string method, object data)
        {
            BaseResult br = new BaseResult();
            try
            {
                // The host comes from the process cache under "ai_host" and falls back to the
                // local default when unset or not a string.
                var ai_host = CacheUtil.GetCache("ai_host") as string ?? "127.0.0.1:5000";
                var ret = HttpUtil.Post($"http://{ai_host}/{method}", JsonConvert.SerializeObject(data));
                var jo = JObject.Parse(ret);
                // A missing code gives null, which is not 0, so the call counts as failed.
                br.Success = (int?)jo["code"] == 0;
                br.Message.Add((string)jo["msg"]);
                br.Data = ret;
            }
            catch (Exception ex)
            {
                br.Success = false;
                br.Message.Add("AI服务调用失败：" + ex.Message);
            }
            Log.Info($"AI服务[{method}]：{string.Join(",", br.Message)}");
            return br;
        }
    }
}
