/*
 * Sends goods to a scale by writing a batch file and a CSV of PLU lines into the DigiDir folder,
 * then running that batch file. Its command line names the scale as ip:code. The SM120 and SM110N
 * classes inherit this behaviour unchanged. The IP and the scale code must pass IsSafeArgument
 * before they enter the command line. With "export" the CSV path is returned before pinging or
 * running anything.
 */
using JalriMex.CcTool.IBLL;
using JalriMex.CcTool.Model;
using JalriMex.CcTool.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace JalriMex.CcTool.BLL
{
    public class ScaleModelSM120BLL : ScaleModelSM110BLL
    {

    }

    public class ScaleModelSM110NBLL : ScaleModelSM110BLL
    {

    }

    public class ScaleModelSM110BLL : BaseBLL, IScaleModelBaseBLL
    {
        public event MessagedHandle MessageChange;

        public BaseResult Send(Hashtable ht)
        {
            BaseResult result = new BaseResult() { Success = false, Message = new List<string> { "下传失败" } };

            try
            {
                Log.Info("寺冈传秤");
                Ts_IpAddress ips = (Ts_IpAddress)ht["ips"];
                List<Tb_Shopsp> items = (List<Tb_Shopsp>)ht["items"];

                // Both values are written into the batch command, so each must pass
                // IsSafeArgument; a null bm_dzc throws on ToLower and ends in the catch.
                if (!IsSafeArgument(ips.ip) || !IsSafeArgument(ips.bm_dzc.ToLower()))
                {
                    result.Message.Clear();
                    result.Message.Add("参数错误");
                    return result;
                }

                StringBuilder sb = new StringBuilder();
                string digiDir = DirUtil.DigiDir;
                // The leading comma is stripped just below, leaving "ip:code" with the code in
                // lower case.
                sb.Append("," + ips.ip + ":" + ips.bm_dzc.ToLower());

                if (sb.Length > 0)
                {
                    sb.Remove(0, 1);
                }

                //生成批处理文件
                string cmdFile = digiDir + "plu.bat";
                // The batch file is written even in export mode. It names the CSV and template
                // file without a folder, so it relies on the working directory set when it runs.
                TextUtil.WriteToFile(cmdFile, $"digicon -P -s {sb} -i plu_import.csv -m plu_template.json", true, Encoding.Default);

                //生成csv文件
                string pluCSV = digiDir + "plu_import.csv";

                // The CSV is rebuilt line by line below, so any copy left from an earlier run is
                // removed first.
                if (File.Exists(pluCSV))
                {
                    File.Delete(pluCSV);
                }

                // dzc_bs from the table overrides the setting and fills the ninth column of every
                // line.
                string bm_dzc = BaseUtil.ini.GetValue("Product", "DzcBs");

                if (ht.Contains("dzc_bs"))
                {
                    bm_dzc = ht["dzc_bs"].ToString();
                }

                foreach (var item in items)
                {
                    var barcode = item.barcode ?? "";
                    var atc = barcode;
                    var upb = DecimalExtension.Digit(item.dj_ls, 2);//单价
                    var shelf = item.yxq.ToString() ?? "";
                    var imn = item.mc ?? "";
                    var type = item.flag_czfs == 1 ? "0" : "1";
                    var origin = item.cd ?? "";
                    // Barcode fills both of the first two columns, and each line is written in
                    // GB2312.
                    string pluData = $"{atc},{barcode},{imn},,,,{upb},{type},{bm_dzc},5,{shelf},0,1,17,997,{origin},,,,,,,,,,,1,0,1,EAN";

                    TextUtil.WriteToFile(pluCSV, pluData, false, Encoding.GetEncoding("gb2312"));
                }

                if (ht.ContainsKey("export"))
                {
                    result.Success = true;
                    result.Data = pluCSV;
                    result.Message.Clear();
                    result.Message.Add("导出成功");
                    return result;
                }

                BaseResult pingIPResult = PingIP(ips.ip);

                if (!pingIPResult.Success)
                {
                    MessageChange(pingIPResult.Message.FirstOrDefault());
                    return pingIPResult;
                }

                // When the batch file is absent, no command runs and completion is still reported.
                if (File.Exists(cmdFile))
                {
                    Process pro = new Process();
                    // The batch file runs in cmd, as the shell runs a .bat on Windows.
                    pro.StartInfo.FileName = "cmd";
                    pro.StartInfo.Arguments = "/c plu.bat";
                    pro.StartInfo.WorkingDirectory = digiDir;
                    pro.Start();
                    // WaitForExit blocks until the batch finishes; the exit code is not read, so
                    // completion is reported whatever the command did.
                    pro.WaitForExit();
                    pro.Dispose();
                }

                result.Success = true;
                result.Message.Clear();
                result.Message.Add("下传完成");
                return result;
            }
            catch (Exception ex)
            {
                Log.Info("Exception=>" + ex.Message);
                MessageChange(ex.Message);
                return result;
            }
        }

        private static bool IsSafeArgument(string value)
        {
            // Rejects null or empty values and any character other than letters, digits, '.', '-'
            // and '_'; char.IsLetterOrDigit also accepts non-ASCII letters such as Chinese
            // characters.
            return !string.IsNullOrEmpty(value) && value.All(ch => char.IsLetterOrDigit(ch) || ch == '.' || ch == '-' || ch == '_');
        }
    }
}
