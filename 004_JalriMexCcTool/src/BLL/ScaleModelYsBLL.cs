/*
 * Sends goods to a networked scale by writing a tab-separated PLU file and passing its path, with
 * the scale's IP, to JHScale_TxDevice. Each line carries the plu code, the dzc_bs code, the name,
 * the price, a weighing type, the shelf life and a four-digit key number taken from rj or from the
 * plu. With "export" the file path is returned before the ping. Otherwise the library's return
 * code becomes a message that is logged, raised through MessageChange and returned.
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
using System.Text;
using Utility = System.Windows.Forms.Utility;

namespace JalriMex.CcTool.BLL
{
    /// <summary>
    /// Writes tab-separated PLU lines and sends them with JHScale_TxDevice, using zero-terminated
    /// byte arrays in the system's code page for the IP and file name.
    /// </summary>
    public class ScaleModelYsBLL : BaseBLL, IScaleModelBaseBLL
    {
        private const string LibraryName = "Cache\\Dll\\Scale\\YS\\JHScale.dll";
        
        [DllImport(LibraryName,CallingConvention = CallingConvention.StdCall)]
        public static extern int JHScale_TxDevice_Sim();

        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int JHScale_TxDevice(
            byte[] pIP,
            byte[] pFileName);
        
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

                // The file is rebuilt line by line below, so any copy from an earlier run is
                // removed first.
                if (File.Exists(pluTXT))
                {
                    File.Delete(pluTXT);
                }

                for (int i = 0; i < items.Count; i++)
                {
                    var row = items[i].rj ?? "";
                    var plu = items[i].plu ?? "";
                    var ucode = plu;

                    // ucode is the last four characters of plu, or plu left-padded with zeros:
                    // "123456" gives "3456" and "12" gives "0012".
                    if (ucode.Length >= 4)
                    {
                        ucode = ucode.Substring(ucode.Length - 4, 4);
                    }
                    else
                    {
                        ucode = ucode.PadLeft(4, '0');
                    }

                    // The key is ucode when rj is empty or "0" or when xcrj is off. Only with xcrj
                    // on and a real rj is rj itself used, padded to four digits, e.g. "7" becomes
                    // "0007".
                    if (String.IsNullOrEmpty(row) || row == "0")
                    {
                        row = ucode;
                    }
                    else if (!ips.xcrj)
                    {
                        row = ucode;
                    }
                    else
                    {
                        row = row.PadLeft(4, '0');
                    }

                    // This round-trip through a string keeps the price with its original decimal
                    // places in the file.
                    var price = decimal.Parse(items[i].dj_ls.ToString() ?? "");

                    // Type is "1" for weighed goods and "2" for the rest.
                    var type = items[i].flag_czfs == 1 ? "1" : "2";
                    // Shelf life is padded to three digits, e.g. 5 gives "005".
                    var limittime = (items[i].yxq.ToString() ?? "").PadLeft(3, '0');
                    var Iname = items[i].mc ?? "";

                    // Fields in order are the literal PLU, plu, bm_dzc, plu again, name, price,
                    // type, a fixed 1, shelf life and the key number.
                    string pluData = "PLU\t" + plu + "\t" + bm_dzc + "\t" + plu + "\t" + Iname + "\t" + price.ToString() + "\t" + type + "\t" + "1" + "\t" + limittime + "\t" + row;

                    TextUtil.WriteToFile(pluTXT, pluData);
                }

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
                    MessageChange(pingIPResult.Message.FirstOrDefault());
                    return pingIPResult;
                }

                // JHScale_TxDevice reads zero-terminated strings in the system's code page, so a
                // program folder with Chinese characters reaches it intact.
                var ret = JHScale_TxDevice(Encoding.Default.GetBytes(ips.ip + "\0"), Encoding.Default.GetBytes(pluTXT + "\0"));

                string info = string.Empty;

                result.Message.Clear();

                // Codes 0, 1 and 2 map to success, connection failure and file-format error; any
                // other value is reported as unknown.
                switch (ret)
                {
                    case 0:
                        result.Success = true;
                        result.Message.Add("商品信息已经成功下传到电子秤！");
                        break;
                    case 1:
                        result.Success = false;
                        result.Message.Add("连接失败");
                        break;
                    case 2:
                        result.Success = false;
                        result.Message.Add("传秤文件格式错误");
                        break;
                    default:
                        result.Success = false;
                        result.Message.Add("未知错误");
                        break;
                }

                // The single message set by the switch is logged, raised and left in the returned
                // result.
                info = result.Message.FirstOrDefault();

                Log.Info("友声传秤=>" + info);
                MessageChange(info);
            }
            catch (Exception ex)
            {
                Log.Info("Exception=>" + ex.Message);
                result.Success = false;
                // Message is not cleared here. If the exception came before the return code was
                // handled, the result holds the initial failure text and then the connection text,
                // and MessageChange receives that first entry.
                result.Message.Add("连接不成功");
                MessageChange(result.Message.FirstOrDefault());
                return result;
            }

            return result;
        }
    }
}
