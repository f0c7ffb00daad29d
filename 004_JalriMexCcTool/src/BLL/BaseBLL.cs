/*
 * Shared base for the business-logic classes. It exposes values from the "REMEMBER" ini section as
 * properties, caches the MAC address and product base URL in static fields, and wraps HTTP
 * posting. WebPost fixes up the URL, adds a "sign" entry computed from the ticket unless one is
 * already there, logs the request and response under a random id, and deserializes the JSON reply.
 * The DoPost overloads build on WebPost. GetKey returns the app id and secret, fetching them with
 * a separately signed request and saving them to the ini when either is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalriMex.CcTool.DAL;
using JalriMex.CcTool.IBLL;
using JalriMex.CcTool.IDAL;
using JalriMex.CcTool.Model;
using JalriMex.CcTool.Model.Enums;
using JalriMex.CcTool.Utility;

namespace JalriMex.CcTool.BLL
{
    public class BaseBLL : BaseUtil, IBaseBLL
    {
        /// <summary>
        /// Instance fields, so each derived object gets its own DAL and HTTP client, unlike the
        /// static caches below.
        /// </summary>
        public IBaseDAL DAL = new BaseDAL();
        public HttpClientUtil _client = new HttpClientUtil();
        #region 属性

        /// <summary>
        /// Static, so the MAC found by the first instance is shared by every BaseBLL subclass.
        /// </summary>
        private static string _mac;
        /// <summary>
        /// These getters read the ini on every access with no caching, so values written to
        /// "REMEMBER" are seen at once.
        /// </summary>
        public string id_shop
        {
            get { return ini.GetValue("REMEMBER", "STOREID"); }
        }
        public string id_masteruser
        {
            get { return ini.GetValue("REMEMBER", "ID_MASTERUSER"); }
        }
        public string id_user
        {
            get { return ini.GetValue("REMEMBER", "ID_USER"); }
        }
        public string busin_url
        {
            get { return ini.GetValue("REMEMBER", "BUSIN_URL"); }
        }
        public string ticket
        {
            get { return ini.GetValue("REMEMBER", "TICKET"); }
        }
        public string mac
        {
            get
            {
                // The lookup repeats on each access for as long as GetMacLocal yields null or
                // empty.
                if (string.IsNullOrEmpty(_mac))
                {
                    _mac = SystemUtil.GetMacLocal();
                }

                return _mac;
            }
            set { _mac = value; }
        }
        #endregion

        /// <summary>
        /// A failed ping returns Success false with a message naming the ip; a successful one
        /// carries no message.
        /// </summary>
        protected BaseResult PingIP(string ip)
        {
            var result = new BaseResult
            {
                Success = SystemUtil.PingIp(ip)
            };

            if (!result.Success)
            {
                result.Message.Add($"无法连接{ip}");
            }

            return result;
        }
        /// <summary>
        /// Static, so the URL resolved once is reused by all instances until the setter replaces
        /// it.
        /// </summary>
        private static string _Url = string.Empty;
        protected string Url
        {
            get
            {
                // Lookup order: the cached value, then "Product/Url" from the ini, then a built-in
                // default that is written back to the ini.
                if (string.IsNullOrEmpty(_Url))
                {
                    var url = ini.GetValue("Product", "Url");
                    if (!string.IsNullOrEmpty(url))
                    {
                        _Url = url;
                        return url;
                    }

                    _Url = "http://esl.example";
                    // _Url is already set at this point, so reading Url here returns the default
                    // rather than recursing.
                    ini.SetValue("Product", "Url", Url);
                }

                return _Url;
            }
            set { _Url = value; }
        }
        /// <summary>
        /// 获取Unix时间戳
        /// </summary>
        /// <returns></returns>
        protected static string GetTimeStamp()
        {
            // Milliseconds since the Unix epoch in UTC; for example, one second past the epoch
            // gives "1000".
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalMilliseconds).ToString();
        }

        /// <summary>
        /// On success, Data holds an AppIdModel. On any failure, Success is false and Message
        /// explains why; the catch below also covers a null deserialization result.
        /// </summary>
        protected BaseResult GetKey()
        {
            var result = new BaseResult
            {
                Success = true
            };
            try
            {
                var appid = ini.GetValue("ESLSETTING", "APPID");
                var appsecret = ini.GetValue("ESLSETTING", "APPSECRET");
                var signKey = new AppIdModel
                {
                    AppID = appid,
                    AppSecret = appsecret
                };

                // If either value is missing, the pair is fetched from the server, not just the
                // missing part.
                if (string.IsNullOrEmpty(signKey.AppID) ||
                    string.IsNullOrEmpty(signKey.AppSecret))
                {
                    var msSysKey = "YOUR_SYS_KEY";
                    var merchantCode = ini.GetValue("ESLSETTING", "STORESCODE");
                    var userCode = ini.GetValue("ESLSETTING", "USERCODE");
                    var password = ini.GetValue("ESLSETTING", "PASSWORD");
                    // The stored password is decrypted and then MD5-hashed. "sign" is added after
                    // the other three entries, so it covers username, pwd and ts but not itself.
                    var getKeysParams = new Dictionary<string, string>
                    {
                        {"username", userCode},
                        {"pwd", EncryptUtil.Md5(EncryptUtil.MD5Decrypt(password))},
                        {"ts", GetTimeStamp()}
                    };
                    getKeysParams.Add("sign",SignUtil.SignRequest(getKeysParams, msSysKey));
                    // This request uses WebUtils, not WebPost, so the ticket-based signing in
                    // WebPost does not apply here.
                    var jsonAppKey = new WebUtils().DoPost(Url + ApiUrl.ThirdService_GetAppSetting, getKeysParams, 60000);

                    if (string.IsNullOrEmpty(jsonAppKey))
                    {
                        result.Success = false;
                        result.Message.Clear();
                        result.Message.Add("获取签名失败");
                        return result;
                    }

                    var returnSignResult = JsonConvert
                        .DeserializeObject<ServiceResult>(jsonAppKey, false);
                    result.Success = returnSignResult.State == ServiceState.Done;
                    result.Data = returnSignResult.Data;
                    result.Message.Add(returnSignResult.Message);

                    if (result.Success && result.Data != null)
                    {
                        // The fetched pair is saved so later calls read it from the ini and skip
                        // the request.
                        signKey = JsonConvert.DeserializeObject<AppIdModel>(result.Data.ToString(), false);
                        ini.SetValue("ESLSETTING", "APPID", signKey.AppID);
                        ini.SetValue("ESLSETTING", "APPSECRET", signKey.AppSecret);
                    }
                    else
                    {
                        result.Success = false;
                        // The generic text replaces the message only when the server sent none, so
                        // a server explanation is kept.
                        if (string.IsNullOrEmpty(result.Message.FirstOrDefault()))
                        {
                            result.Message.Clear();
                            result.Message.Add("获取签名失败");
                        }

                        return result;
                    }
                }

                // Data is the same model type whether the keys came from the ini or from the
                // server.
                result.Data = signKey;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.Message.Clear();
                result.Message.Add(ex.Message);
            }
            return result;
        }


        /// <summary>
        /// post请求
        /// </summary>
        /// <param name="url">地址</param>
        /// <param name="parameters">参数</param>
        /// <param name="sign">签名</param>
        /// <returns></returns>
        protected BaseResult DoPost(
            string url,
            Dictionary<string, string> parameters,
            bool sign = true)
        {
            var result = new BaseResult();
            // When WebPost returns null, after an exception or with no response, an empty
            // ServiceResult is used, so Success depends on its default State.
            var service = WebPost<ServiceResult>(url, parameters, sign) ?? new ServiceResult();
            result.Success = service.State == ServiceState.Done;
            result.Data = service.Data;
            result.Message.Add(service.Message);
            result.Level = service.Level;
            return result;
        }

        /// <summary>
        /// post请求
        /// </summary>
        /// <param name="url">地址</param>
        /// <param name="parameters">参数</param>
        /// <param name="sign">签名</param>
        /// <returns></returns>
        protected T DoPost<T>(string url,
            Dictionary<string, string> parameters,
            bool sign = true)
        {
            // Returns default(T) on any failure, so callers must expect null for reference types.
            return WebPost<T>(url, parameters, sign);
        }

        protected T WebPost<T>(string url, Dictionary<string, string> dics, bool sign)
        {
            try
            {
                if (!url.ToLower().Contains("http"))
                {
                    url = "http://" + url;
                }

                if (sign)
                {
                    // The caller's dictionary is modified in place. A caller that adds its own
                    // "sign" keeps it, and a second call with the same dictionary is not signed
                    // twice.
                    if(!dics.ContainsKey("sign"))
                    {
                        var sign_new = SignUtil.SignRequest(dics, ticket);
                        dics.Add("sign", sign_new);
                    }
                }

                var param = _client.BuildQuery(dics, true);
                // The number only pairs the request and response log lines. It is four digits and
                // can repeat across requests.
                var reqID = new Random().Next(1000, 9999);
                Log.Info($"[{reqID}]请求报文：{url.ToLower()}?{param}");
                var resp = _client.PostAsync(url, param);
                Log.Info($"[{reqID}]返回报文：{resp}");
                // A null response falls through to default(T).
                if (resp != null)
                {
                    return JsonConvert.DeserializeObject<T>(resp, false);
                }
            }
            catch (Exception ex)
            {
                Log.Info("WebPost=>" + ex.Message);
            }

            return default(T);
        }

        protected void DoDownload(string url, string filename)
        {
            try
            {
                // Only exceptions thrown by this call itself are logged here.
                _client.DownloadAsync(url, filename);
            }
            catch (Exception ex)
            {
                Log.Info("DoDownload=>" + ex.Message);
            }
        }
    }
}
