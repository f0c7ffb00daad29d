/*
 * Checks the update server for a newer version and prepares the updater. GetDescription reads the
 * DescriptionAttribute of an enum value and is used to name the update in the ini. ExecUpdate
 * writes the "Update" ini section and posts a signed request with the product name and version
 * through DoPost. It reads the first returned {version,url} entry, compares versions as integers,
 * stores the download URL and writes the updater bytes. It returns true only when the server
 * version is higher and the updater file exists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using JalriMex.CcTool.IBLL;
using JalriMex.CcTool.Model;
using JalriMex.CcTool.Model.Enums;
using JalriMex.CcTool.Utility;

namespace JalriMex.CcTool.BLL
{
    public class SysUpdateBLL : BaseBLL, ISysUpdateBLL
    {
        /// <summary>
        /// 获取枚举描述
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string GetDescription<T>(T value)
        {
            // GetType is used so the value works as an enum. Enum.GetName returns null for values
            // that match no single member, and so does this method.
            Type type = value.GetType();
            string name = Enum.GetName(type, value);
            if (name != null)
            {
                FieldInfo field = type.GetField(name);
                if (field != null)
                {
                    DescriptionAttribute attr =
                        Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute), false)
                            as DescriptionAttribute;
                    if (attr != null)
                    {
                        return attr.Description;
                    }
                }
            }

            return null;
        }
        public bool ExecUpdate(byte[] bytes)
        {
            //获取版本升级内容的链接地址（设置 Update Url，缺省为升级服务器）
            var url = ini.GetValue("Update", "Url");
            // The default is saved to the ini below, so later runs read it back.
            if (string.IsNullOrEmpty(url))
            {
                url = $"http://update.example/esb.axd/upgrade";
            }
            //获取程序名称
            var productname = PNameUtil.GetPName();
            //获取当前应用程序路径
            var filename = Process.GetCurrentProcess().MainModule.FileName;
            //允许appkey
            var key = "YOUR_ALLOW_KEY";
            var kid = "YOUR_APP_ID";

            var appname = GetDescription<PTYPE>(PUtil.TYPE).Replace("®", "·");
            ini.SetValue("Update", "APPNAME", appname + "更新");
            ini.SetValue("Update", "Url", url);
            ini.SetValue("Update", "FileName", filename);
            ini.SetValue("Update", "ProductName", productname);
            // A missing version falls back to VersionUtil.upversion and is saved.
            var version = ini.GetValue("Update", "Version");
            if (string.IsNullOrEmpty(version))
            {
                version = VersionUtil.upversion;
            }
            ini.SetValue("Update", "Version", version);

            // "obj" carries a single-element Soft array with the product name and version. The
            // inner quotes are escaped because the array is itself a quoted string.
            var hpara = new Dictionary<string, string>
            {
                { "obj", "{AllowKey:'" + key + "',ID:'" + kid + "',Soft:'[{bm_soft:\\'" + productname + "\\',version:\\'" + version + "\\'}]'}" }
            };
            
            // Passing true makes WebPost add a "sign" computed from the ticket.
            var resp = DoPost(url, hpara, true);
            if (!resp.Success)
            {
                return false;
            }

            // The server's version list is read from the first Message entry, not from Data.
            var msg = resp.Message.FirstOrDefault();
            var list = JsonConvert.DeserializeAnonymousType(msg, new[] { new { version = "", url = "" } });
            var up = list.FirstOrDefault();

            // Failed parses leave 0. With local "105" and server "110" the update proceeds, while
            // a missing or non-numeric server version gives 0 and stops it.
            Int64.TryParse(version, out long curVersion);
            Int64.TryParse(up?.version ?? "", out long serverVersion);
            if (curVersion >= serverVersion)
            {
                Log.Info($"当前版本：{curVersion}，服务器版本：{serverVersion}");
                return false;
            }

            ini.SetValue("Update", "DOWNLOAD", up?.url);

            Log.Info($"开始启动升级程序");
            //启动升级程序软件
            if (bytes != null)
            {
                File.WriteAllBytes(DirUtil.AuxiliaryToolUpdate, bytes);
            }
            if (!File.Exists(DirUtil.AuxiliaryToolUpdate))
            {
                return false;
            }

            // True means only that the updater file is in place; this method starts no process
            // itself.
            return true;
        }
    }
}
