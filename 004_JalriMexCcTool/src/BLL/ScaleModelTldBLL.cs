/*
 * Sends a list of goods to one networked scale through a native transfer routine. Send turns each
 * item into a comma-separated line of a plu text file in the temp folder. If the table has an
 * "export" key, it stops there and returns that file's path. Otherwise it writes an ini describing
 * the scale and a task file pointing at the plu file, checks that the scale answers a ping, and
 * hands the task file's path to the native call, reporting progress through MessageChange.
 */
using JalriMex.CcTool.IBLL;
using JalriMex.CcTool.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using JalriMex.CcTool.Utility;

namespace JalriMex.CcTool.BLL
{
    public class ScaleModelTldBLL : BaseBLL, IScaleModelBaseBLL
    {
        /// <summary>
        /// Native entry point; it receives the task file's path in the StringBuilder and a key,
        /// which is passed as 0 below.
        /// </summary>
        [DllImport(@"Cache\Dll\SCALE\TLD\TransferEth.dll", CharSet = CharSet.Ansi, EntryPoint = "Transfer_Ethernet")]
        public static extern int Transfer_Ethernet(StringBuilder str, int nkey);

        public event MessagedHandle MessageChange;

        /// <summary>
        /// Expects ht to hold "ips" (the target scale) and "items" (a List of goods); a missing key
        /// or wrong type throws into the catch, which logs, raises MessageChange with the error
        /// text and returns the failure result.
        /// </summary>
        public BaseResult Send(Hashtable ht)
        {
            BaseResult result = new BaseResult { Success = false, Message = new List<string> { "下传失败" } };
            try
            {
                Ts_IpAddress ips = (Ts_IpAddress)ht["ips"];
                List<Tb_Shopsp> list = (List<Tb_Shopsp>)ht["items"];
                string tempDir = DirUtil.TempDir;
                var dzc_bs = BaseUtil.ini.GetValue("PRODUCT","DZCBS");
                if (ht.Contains("dzc_bs"))
                {
                    dzc_bs = ht["dzc_bs"].ToString();
                }
                string plu_file = tempDir + "plu.txt";
                foreach (var item in list)
                {
                    var barcode = item.barcode;
                    // The retail price is rounded to two places and printed with seven decimals,
                    // e.g. 3.456 becomes 3.46 and then "3.4600000".
                    string dj = Math.Round(Convert.ToDouble(item.dj_ls),2).ToString("f7");
                    string yxq = item.yxq.ToString()??"";
                    // Weighed goods (flag_czfs 1) get type 0 in the line, all others type 1.
                    string type = item.flag_czfs == 1 ? "0" : "1";
                    string mc = item.mc;
                    var line = $"{barcode},{barcode},0,{dj},0,0,1,{yxq},0,0,{type},0,0,{mc},,0,0,0,1,1,0,0,0,0,0";
                    // Only the first item's line is written with flag true, so the file is written
                    // fresh at the first item and the later lines add to it. WriteLine ends the
                    // later lines; the first one gets its line end here.
                    bool first = item.Equals(list[0]);
                    TextUtil.WriteToFile(plu_file, first ? line + Environment.NewLine : line, first, null);
                }

                if (ht.ContainsKey("export"))
                {
                    result.Success = true;
                    result.Data = plu_file;
                    result.Message.Clear();
                    result.Message.Add("导出成功");
                    return result;
                }
                int index = 0;

                // Only one scale section, "1", is written, using the IP from ips and the fixed
                // port 3001.
                IniUtil ini = new IniUtil(tempDir + "scaleaddress.ini");
                ini.SetValue("CONFIG", "THREADNUM", "100");
                ini.SetValue("CONFIG", "COMPORT", "0");
                ini.SetValue("CONFIG", "MEDIA", "1");
                string transFile = tempDir + "scaletrans.ini";
                ini.SetValue($"{index + 1}", "NAME", "TEST" + (index + 1).ToString());
                ini.SetValue($"{index + 1}", "IP", ips.ip);
                ini.SetValue($"{index + 1}", "PORT", "3001");
                // The task line ties scale entry 1 to the plu file written above.
                TextUtil.WriteToFile(transFile, $"{index + 1}:" + plu_file, true, null);
                StringBuilder str = new StringBuilder();
                str.Append(transFile);
                // An unreachable scale ends the send with the ping result before the native call
                // is made.
                BaseResult pingIPResult = PingIP(ips.ip);
                if (!pingIPResult.Success)
                {
                    MessageChange.Invoke(pingIPResult.Message.FirstOrDefault());
                    return pingIPResult;
                }
                // The transfer returns the number of files sent; none sent, or a negative code, is
                // a failure.
                if (Transfer_Ethernet(str, 0) <= 0)
                {
                    MessageChange.Invoke("下传失败");
                    return result;
                }
                // The count reported is the size of the whole list.
                MessageChange.Invoke($"下传成功总数：{list.Count}");
                result.Success = true;
                result.Message.Clear();
                result.Message.Add("下传完成");
                return result;
            }
            catch (Exception ex)
            {
                Log.Info("Exception=>" + ex.Message);
                MessageChange.Invoke(ex.Message);
                return result;
            }
        }
    }
}
