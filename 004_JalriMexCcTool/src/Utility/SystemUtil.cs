/*
 * Process, network and font helpers for the desktop application. Restart launches another copy of
 * the executable, while PingIp and GetMacLocal query the network. GetPrivateFont loads a bundled
 * font once into a static collection and unpacks it from an embedded zip resource when the font
 * file is not on disk.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using JalriMex.CcTool.UI.Properties;
using Microsoft.Win32;
using Application = System.Windows.Forms.Application;
using Font = System.Drawing.Font;
using FontStyle = System.Drawing.FontStyle;
using GraphicsUnit = System.Drawing.GraphicsUnit;
using PrivateFontCollection = System.Drawing.Text.PrivateFontCollection;

namespace JalriMex.CcTool.Utility
{
    /// <summary>
    /// 公共常用类
    /// </summary>
    public class SystemUtil
    {
        /// <summary>
        /// 重启
        /// </summary>
        /// <param name="sso"></param>
        public static void Restart(string sso = "sso")
        {
            // Starts a new instance from the startup folder with the given argument; the current
            // process is not stopped here.
            new Process()
            {
                StartInfo =
                {
                    FileName = Application.ExecutablePath,
                    WorkingDirectory = Application.StartupPath,
                    Arguments = sso,
                },
            }.Start();
        }

        /// <summary>
        /// 连接IP
        /// </summary>
        /// <param name="strIP"></param>
        /// <returns></returns>
        public static bool PingIp(string strIP)
        {
            bool bol = false;
            try
            {
                Ping pingSender = new Ping();
                // Waits at most 1000 ms; any status other than Success, or an exception such as an
                // unresolvable host, gives false.
                PingReply reply = pingSender.Send(strIP, 1000);
                if (reply.Status == IPStatus.Success)
                {
                    bol = true;
                }
            }
            catch (Exception)
            {
                bol = false;
            }

            return bol;
        }

        /// <summary>
        /// 获取本机Mac地址
        /// </summary>
        /// <returns></returns>
        public static string GetMacLocal()
        {
            string strMac = null;
            try
            {
                ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
                foreach (ManagementObject mo in mc.GetInstances())
                {
                    // Takes the first IP-enabled adapter in WMI enumeration order and writes its
                    // address with hyphens instead of colons. With no such adapter, or on error,
                    // the result is "unknown".
                    if (Convert.ToBoolean(mo["IPEnabled"]))
                    {
                        //取得唯一标识的网卡Mac信息。
                        strMac = mo["MacAddress"].ToString();
                        strMac = strMac.Replace(':', '-');
                        break;
                    }

                    mo.Dispose();
                }

                return strMac ?? "unknown";
            }
            catch (Exception)
            {
                return "unknown";
            }
        }

        /// <summary>
        /// Static, so the font family is loaded once and shared by every later call.
        /// </summary>
        private static PrivateFontCollection _pfc = new PrivateFontCollection();

        /// <summary>
        /// 获取字体
        /// </summary>
        /// <param name="fontSize"></param>
        /// <returns></returns>
        public static Font GetPrivateFont(int fontSize)
        {
            // Loads only while the collection is empty; later calls reuse the first family.
            if (_pfc.Families.Length == 0)
            {
                string fontFile = DirUtil.DllDir + "庞门正道标题体.ttf";
                if (!File.Exists(fontFile))
                {
                    string targetDir = DirUtil.DllDir;
                    string zipFile = targetDir + "sysfont.zip";
                    // The embedded archive is written next to the libraries and extracted there,
                    // which is expected to produce the font file; if that file still does not
                    // exist, AddFontFile throws to the caller.
                    File.WriteAllBytes(zipFile, Resources.SysFont);
                    if (File.Exists(zipFile))
                    {
                        ZipUtil.ExeAllDeComp(zipFile, targetDir, true, false);
                    }
                }

                _pfc.AddFontFile(fontFile);
            }

            // The fallback ignores fontSize and always uses 16 pixels.
            return _pfc.Families.Length != 0
                ? new Font(_pfc.Families[0], fontSize, FontStyle.Regular, GraphicsUnit.Pixel)
                : new Font("微软雅黑", 16, FontStyle.Regular, GraphicsUnit.Pixel);
        }
    }
}
