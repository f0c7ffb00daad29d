/*
 * Writes the given items as comma-separated PLU lines, one per item, into plu.txt in the temp
 * folder. With "export" it stops there and returns the file path. Otherwise it pings the scale's
 * IP and passes the file to the native SendPluFile, taken from one of two library paths chosen by
 * ht["Lang"]. Status text goes out through MessageChange. Any exception is logged, reported as
 * "连接不成功", and the failure result is returned.
 */
using JalriMex.CcTool.IBLL;
using JalriMex.CcTool.Model;
using JalriMex.CcTool.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace JalriMex.CcTool.BLL
{
    /// <summary>
    /// 大华秤：写 PLU 文件，由大华传秤库（Cache\Dll\SCALE\DH，英文版 DH_en）下传到秤
    /// </summary>
    public class ScaleModelDhBLL : BaseBLL, IScaleModelBaseBLL
    {
        /// <summary>
        /// Two imports of the same entry point, one per library path; Send picks one per call.
        /// </summary>
        private const string LibraryName = "Cache\\Dll\\SCALE\\DH\\dhplunet.dll";

        private const string LibraryNameEn = "Cache\\Dll\\SCALE\\DH_en\\dhplunet.dll";

        [DllImport(LibraryName, CharSet = CharSet.Ansi)]
        public static extern int SendPluFile(string ip, string fileName);

        [DllImport(LibraryNameEn, CharSet = CharSet.Ansi, EntryPoint = "SendPluFile")]
        public static extern int SendPluFileEn(string ip, string fileName);

        public event MessagedHandle MessageChange;

        public virtual BaseResult Send(Hashtable ht)
        {
            // Starts as a failure, so the exception path and any early return report failure
            // unless a success is set below.
            BaseResult result = new BaseResult() { Success = false, Message = new List<string> { "下传失败" } };

            try
            {
                Ts_IpAddress ips = (Ts_IpAddress)ht["ips"];
                List<Tb_Shopsp> items = (List<Tb_Shopsp>)ht["items"];

                // The department column defaults to the ini value; ht["dzc_bs"] overrides it when
                // present.
                string bm_dzc = BaseUtil.ini.GetValue("PRODUCT", "DZCBS");

                if (ht.Contains("dzc_bs"))
                {
                    bm_dzc = ht["dzc_bs"].ToString();
                }

                string pluTXT = DirUtil.TempDir + "plu.txt";

                // Removes the previous file before the loop writes the new lines.
                if (File.Exists(pluTXT))
                {
                    File.Delete(pluTXT);
                }

                foreach (var item in items)
                {
                    //PLU编码,条码,商品名,单价,称量方式(0称重1计件),保质期,部门
                    string type = item.flag_czfs == 1 ? "0" : "1";
                    // The retail price is limited to two decimals by DecimalExtension.Digit before
                    // writing.
                    string upb = DecimalExtension.Digit(item.dj_ls, 2).ToString();
                    TextUtil.WriteToFile(pluTXT, $"{item.plu},{item.barcode},{item.mc},{upb},{type},{item.yxq},{bm_dzc}");
                }

                // Only the key's presence matters. This returns before the ping, so no IP is
                // needed for an export.
                if (ht.ContainsKey("export"))
                {
                    result.Success = true;
                    result.Data = pluTXT;
                    result.Message.Clear();
                    result.Message.Add("导出成功");
                    return result;
                }

                BaseResult pingIPResult = PingIP(ips.ip);

                if (!pingIPResult.Success)
                {
                    MessageChange?.Invoke(pingIPResult.Message.FirstOrDefault());
                    return pingIPResult;
                }

                // 英文秤（Lang=en-US）用 DH_en 下的库
                int ret = Convert.ToString(ht["Lang"]) == "en-US" ? SendPluFileEn(ips.ip, pluTXT) : SendPluFile(ips.ip, pluTXT);

                // Only a native return of 0 counts as success; other codes become "下传失败" without
                // the code.
                result.Success = ret == 0;
                result.Message.Clear();
                result.Message.Add(ret == 0 ? "下传成功" : "下传失败");
                MessageChange?.Invoke(result.Message.FirstOrDefault());
            }
            catch (Exception ex)
            {
                // Bad casts of the ht entries also land here.
                Log.Info("Exception=>" + ex.Message);
                MessageChange?.Invoke("连接不成功");
                return result;
            }

            return result;
        }
    }
}
