/*
 * Registers a face-pay device by posting the hashtable as JSON to the wxfacepay/regist path under
 * ApiUrl. It returns the parsed result.
 */
using Model;
using System;
using System.Collections;
using System.Net;
using System.Text;
using Utility;

namespace BLL
{
    /// <summary>
    /// 刷脸支付设备
    /// </summary>
    public class WxFacePayBLL : BaseBLL
    {
        /// <summary>
        /// 向总部登记刷脸设备（商户号 id_mch、网卡 mac、系统 os、品牌 wxbrand、型号 wxmodel），成功时 Data 为设备号
        /// </summary>
        public BaseResult Regist(Hashtable htPost)
        {
            BaseResult br = new BaseResult();
            try
            {
                using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    // TrimEnd('/') prevents a doubled slash when ApiUrl already ends with one.
                    string json = client.UploadString(ApiUrl.TrimEnd('/') + "/wxfacepay/regist", JsonConvert.SerializeObject(htPost));
                    // A response that parses to null keeps the empty BaseResult created above.
                    br = JsonConvert.DeserializeObject<BaseResult>(json, true) ?? br;
                }
            }
            catch (Exception ex)
            {
                // Network and parse errors become a failed result instead of propagating as an
                // exception.
                br.Success = false;
                br.Message.Add("刷脸设备登记失败：" + ex.Message);
            }
            // Failures from either path are logged with all their messages joined by ";".
            if (!br.Success)
            {
                Log.Error("刷脸设备登记失败：" + string.Join(";", br.Message));
            }
            return br;
        }
    }
}
