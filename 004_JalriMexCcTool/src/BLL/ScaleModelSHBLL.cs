/*
 * Sends goods to a networked scale. It writes a comma-separated PLU file and an INI file that maps
 * the scale's IP to that file, then calls a native download routine that writes its outcome to a
 * result file. The text after the last "=" in that result file is raised through MessageChange.
 * With "export" the ping is skipped and the PLU file path is returned before the native call. Once
 * the result file is read, Send reports completion, and the scale's own outcome reaches the caller
 * only through MessageChange.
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
    public class ScaleModelSHBLL : BaseBLL, IScaleModelBaseBLL
    {
        private const string LibraryName = "Cache\\Dll\\Scale\\SH\\DB3API.dll";

        [DllImport(LibraryName)]
        public static extern void DB3DownloadPLUSimple(string DownloadDefineFileName, string ResultDefineFileName);

        public event MessagedHandle MessageChange;

        public BaseResult Send(Hashtable ht)
        {
            BaseResult result = new BaseResult() { Success = false, Message = new List<string> { "下传失败" } };

            try
            {
                Ts_IpAddress ips = (Ts_IpAddress)ht["ips"];
                List<Tb_Shopsp> items = (List<Tb_Shopsp>)ht["items"];

                string bm_dzc = BaseUtil.ini.GetValue("PRODUCT", "DZCBS");

                if (ht.Contains("dzc_bs"))
                {
                    bm_dzc = ht["dzc_bs"].ToString();
                }

                string tempDir = DirUtil.TempDir;

                string pluTXT = tempDir + "plu.txt";
                string downloadDefineFileName = Path.Combine(tempDir, "DownloadDefineFileName.ini");
                string resultDefineFileName = Path.Combine(tempDir, "ResultDefineFileName.txt");

                // Export skips the ping, so the file is built even when the scale is unreachable.
                if (!ht.ContainsKey("export"))
                {
                    //连接不成功则退出
                    BaseResult pingIPResult = PingIP(ips.ip);

                    if (!pingIPResult.Success)
                    {
                        MessageChange(pingIPResult.Message.FirstOrDefault());
                        return pingIPResult;
                    }
                }

                // The INI is rebuilt on each call. Its whole content is MaxThread under
                // [GeneralDefine] and a single IP=path entry under [DownloadDefine].
                if (File.Exists(downloadDefineFileName))
                {
                    File.Delete(downloadDefineFileName);
                }

                TextUtil.WriteToFile(downloadDefineFileName, $"[GeneralDefine]");
                TextUtil.WriteToFile(downloadDefineFileName, $"MaxThread=20");
                TextUtil.WriteToFile(downloadDefineFileName, $"[DownloadDefine]");
                TextUtil.WriteToFile(downloadDefineFileName, $"{ips.ip}={pluTXT}");

                if (File.Exists(pluTXT))
                {
                    File.Delete(pluTXT);
                }

                foreach (var item in items)
                {
                    // barcode is left-padded to at least five digits, e.g. "123" becomes "00123",
                    // and serves as both the PLU code and the ATC code.
                    string atc = item.barcode.PadLeft(5, '0');
                    // Price is rounded to two places as a double, and Convert.ToString drops
                    // trailing zeros, so 3.50 becomes "3.5".
                    string upb = Convert.ToString(Math.Round(Convert.ToDouble(item.dj_ls), 2));
                    string shelf = item.yxq.ToString();
                    // Type is "0" for weighed goods and "1" for the rest.
                    string type = item.flag_czfs == 1 ? "0" : "1";
                    string imn = item.mc.ToString();
                    //PLU编码,商品名,ATC码,单价,加工时间,加工号,保鲜期,称量单位类型,保鲜期格式,(分割符) 
                    string pluData = $"{atc},{imn},{atc},{upb},,,,{type},{shelf},1";
                    TextUtil.WriteToFile(pluTXT, pluData, false);
                }

                if (ht.ContainsKey("export"))
                {
                    result.Success = true;
                    result.Data = pluTXT;
                    result.Message.Clear();
                    result.Message.Add("导出成功");
                    return result;
                }

                DB3DownloadPLUSimple(downloadDefineFileName, resultDefineFileName);

                // If the result file has no "=", LastIndexOf gives -1 and the whole text is
                // raised.
                string resultData = TextUtil.ReadToFile(resultDefineFileName, null);
                string msg = resultData.Substring(resultData.LastIndexOf("=") + 1);
                MessageChange(msg);
            }
            catch (Exception ex)
            {
                // The exception is logged, a connection message is raised, and the initial failed
                // result is returned.
                Log.Info("Exception=>" + ex.Message);
                MessageChange("连接不成功");
                return result;
            }

            result.Success = true;
            result.Message.Clear();
            result.Message.Add("下传完成");
            return result;
        }
    }
}
