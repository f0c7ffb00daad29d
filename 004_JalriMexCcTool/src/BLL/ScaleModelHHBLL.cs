/*
 * Sends goods to one networked scale through a native library that reads two text files from the
 * temp folder: an INI-style scale list and a comma-separated PLU file with one line per item. Both
 * files are deleted and rebuilt on each call. They are written in UTF-8 without BOM unless the
 * dzcenc setting is non-empty, in which case GB2312 is used. With an "export" key the PLU file
 * path is returned before any network use. Otherwise the scale is pinged and SendDataToScale
 * receives the scale number list and the PLU file path.
 */
using JalriMex.CcTool.IBLL;
using JalriMex.CcTool.Model;
using JalriMex.CcTool.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Utility = System.Windows.Forms.Utility;

namespace JalriMex.CcTool.BLL
{
    public class ScaleModelHHBLL : BaseBLL, IScaleModelBaseBLL
    {
        public event MessagedHandle MessageChange;

        private const string LibraryName = "cache\\dll\\scale\\hh\\TransferScale.dll";

        /// <summary>
        /// CharSet.Ansi marshals the scale list and file name as ANSI strings.
        /// </summary>
        [DllImport(LibraryName, CharSet = CharSet.Ansi)]
        public static extern int SendDataToScale(string ScaleNoList, int DataType, string DataFileName, int DataFormat);

        public BaseResult Send(Hashtable ht)
        {
            // The result starts as failed, so the catch block can return it as the failure answer.
            BaseResult result = new BaseResult() { Success = false, Message = new List<string> { "下传失败" } };

            try
            {
                var ip = (Ts_IpAddress)ht["ips"];
                var items = (List<Tb_Shopsp>)ht["items"];

                string bm_dzc = BaseUtil.ini.GetValue("PRODUCT", "DZCBS");

                if (ht.Contains("dzc_bs"))
                {
                    bm_dzc = ht["dzc_bs"].ToString();
                }

                string tempDir = DirUtil.TempDir;
                string configFile = tempDir + "ScaleAddress.ini";

                // The file is rebuilt line by line below, so any copy left from an earlier call is
                // removed first.
                if (System.IO.File.Exists(configFile))
                {
                    System.IO.File.Delete(configFile);
                }

                string scaleNoList = "";
                int no = 1;
                string IP = ip.ip ?? "";
                string Port = ip.port ?? "";

                // Any non-empty dzcenc value selects GB2312; the value itself is not otherwise
                // read.
                string dzcenc = BaseUtil.ini.GetValue("Product", "dzcenc");

                Encoding encoding = null;

                if (string.IsNullOrEmpty(dzcenc))
                {
                    encoding = new UTF8Encoding(false);
                }
                else
                {
                    encoding = Encoding.GetEncoding("gb2312");
                }

                // Only one scale, numbered 1, is described: a [1] header, NAME, IP, PORT, an empty
                // RESULT entry and a blank line.
                List<string> contents = new List<string>();
                contents.Add($"[{no}]");
                contents.Add($"NAME={no}号秤");
                contents.Add($"IP={IP}");
                contents.Add($"PORT={Port}");
                contents.Add($"RESULT=");
                contents.Add("");

                foreach (var content in contents)
                {
                    TextUtil.WriteToFile(configFile, content, false, encoding);
                }

                // scaleNoList becomes "1,"; the trailing comma is cut off when it is passed to
                // SendDataToScale.
                scaleNoList += $"{no}" + ",";

                string pluTxtFile = tempDir + "plu.txt";

                if (System.IO.File.Exists(pluTxtFile))
                {
                    System.IO.File.Delete(pluTxtFile);
                }

                // A hotkey file from an earlier run is removed; this method writes none.
                string hotkeyTxtFile = tempDir + "hotkey_hh.txt";

                if (System.IO.File.Exists(hotkeyTxtFile))
                {
                    System.IO.File.Delete(hotkeyTxtFile);
                }

                for (int i = 0; i < items.Count; i++)
                {
                    var row = items[i].rj ?? "";
                    var plu = items[i].plu ?? "";

                    var price = items[i].dj_ls;

                    // The row carries the raw price.
                    var czfs = items[i].flag_czfs.ToString();
                    // yxq is zero-padded to at least three digits, e.g. 7 becomes "007"; longer
                    // values stay whole.
                    var FlDays = items[i].yxq.ToString().PadLeft(3, '0');
                    var Pname = items[i].mc.ToString();
                    var dw = items[i].dw.ToString().Trim();
                    var IWgh = "0";

                    // IWgh is "3" only for weighed goods whose trimmed unit is 500g or 斤; every
                    // other item keeps "0".
                    if (items[i].flag_czfs == 1)
                    {
                        if (dw == "500g" || dw == "斤")
                        {
                            IWgh = "3";
                        }
                        else
                        {
                            IWgh = "0";
                        }
                    }

                    var nowTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                    // Columns are fixed by position. plu fills the first two, Pname the fifth and
                    // the last, and the same current time fills all five time columns.
                    string str = $"{plu},{plu},2,3,{Pname},{price},0,0,0,0,0,0,0,{czfs},0,0,0,{dw},1,0,0,{nowTime},1,0,{FlDays},{nowTime},0,0,0,{nowTime},0,0,{nowTime},{nowTime},0,1,1,1,1,{IWgh},{Pname}";

                    TextUtil.WriteToFile(pluTxtFile, str, false, encoding);
                }

                // Export stops here, with the PLU file path in Data and no ping or send.
                if (ht.ContainsKey("export"))
                {
                    result.Success = true;
                    result.Data = pluTxtFile;
                    result.Message.Clear();
                    result.Message.Add("导出成功");
                    return result;
                }

                // A failed ping is raised through MessageChange, and the ping's own result is
                // returned as is.
                BaseResult pingIPResult = PingIP(ip.ip);

                if (!pingIPResult.Success)
                {
                    MessageChange(pingIPResult.Message.FirstOrDefault());
                    return pingIPResult;
                }

                int ret = SendDataToScale(scaleNoList.Substring(0, scaleNoList.Length - 1), 1207, pluTxtFile, 0);

                result.Message.Clear();

                // The library's return code is the only success signal: 0 gives success and any
                // other value gives failure.
                if (ret != 0)
                {
                    result.Success = false;
                    result.Message.Add("下传失败");
                }
                else
                {
                    result.Success = true;
                    result.Message.Add("下传成功");
                }
            }
            catch (Exception ex)
            {
                // The exception is logged, a connection message is raised, and the initial failed
                // result is returned.
                Log.Info("Exception=>" + ex.Message);
                MessageChange("连接不成功");
                return result;
            }

            return result;
        }
    }
}
