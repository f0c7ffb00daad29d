/*
 * Checks a parameter table for sending goods to a scale, logs it, and hands it to a scale-model
 * handler that reflection creates from the target's scale code. The table must hold the keys
 * "ips", "items" and "dzc_bs", and "ips" must be a single Ts_IpAddress, whose bm_dzc picks the
 * handler. The handler's result is passed back unchanged, and any exception becomes a failed
 * result carrying its message.
 */
using JalriMex.CcTool.IBLL;
using JalriMex.CcTool.Model;
using JalriMex.CcTool.Utility;
using System;
using System.Collections;
using System.Linq;
using System.Text;
using System.Windows.Forms.Utility;

namespace JalriMex.CcTool.BLL
{
    public class ScaleAPI
    {
        /// <summary>
        /// 发送
        /// </summary>
        /// <param name="ht">参数 ips, items, dzc_bs</param>
        public BaseResult Send(Hashtable ht)
        {
            BaseResult result = new BaseResult();

            try
            {
                // Contains checks keys only, so a key present with a null value passes here; a
                // null "ips" is then caught by the cast check below.
                if (!ht.Contains("ips") || !ht.Contains("items") || !ht.Contains("dzc_bs"))
                {
                    result.Success = false;
                    result.Message.Add("缺少必要参数");
                    return result;
                }

                StringBuilder sb = new StringBuilder();
                sb.Append($"dzc_bs:{ht["dzc_bs"]} | ");
                sb.Append("ips:" + JsonConvert.SerializeObject(ht["ips"], "") + " | ");
                sb.Append("items:" + JsonConvert.SerializeObject(ht["items"], "") + " | ");
                Log.Info(sb.ToString());

                // The as-cast yields null for a missing value or any other type, such as a list of
                // addresses.
                Ts_IpAddress ip = ht["ips"] as Ts_IpAddress;

                if (ip == null)
                {
                    result.Success = false;
                    result.Message.Add("参数错误");
                    return result;
                }

                // When Create yields null, no send happens and the BaseResult made at the top is
                // returned as constructed.
                IScaleModelBaseBLL scaleModelBaseBLL = ReflectUtil.Create<IScaleModelBaseBLL>(ip.bm_dzc, "ScaleModel", "BLL");

                if (scaleModelBaseBLL != null)
                {
                    // The handlers call MessageChange directly, which throws
                    // NullReferenceException when nobody subscribes, so an empty subscriber is
                    // attached; their progress messages are dropped here.
                    scaleModelBaseBLL.MessageChange += (msg) => { };
                    result = scaleModelBaseBLL.Send(ht);
                }

                return result;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.Message.Clear();
                result.Message.Add("SendAPI=>Exception=>" + ex.Message);
                Log.Info(result.Message.FirstOrDefault());
                return result;
            }
        }
    }
}
