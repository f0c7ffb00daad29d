/*
 * Prepares local scale settings and data files, and asks a server whether it is a platform.
 * GetPlatform posts an empty form to {Url}/Manager/IsPlatform. SetNetPosInitData first makes sure
 * each listed scale driver file exists under Cache\Dll\SCALE, copying any missing one from Ref or
 * elsewhere under the program directory via FindFileInCurrentDirectory. It then refreshes the
 * SENDTJ setting on every call. A one-time section, guarded by REMEMBER/NETPOS = "DONE", exports
 * scale items and scale addresses to JSON, copies UISetting.ini values into the main ini, and
 * finally writes the marker.
 */
using JalriMex.CcTool.IBLL;
using JalriMex.CcTool.Model;
using JalriMex.CcTool.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace JalriMex.CcTool.BLL
{
  public class SettingBLL : BaseBLL, ISettingBLL
  {
    public BaseResult GetPlatform(Hashtable ht)
    {
      var info = new BaseResult();
      try
      {
        var dicPost = new Dictionary<string, string>();
        // A missing Url gives "" and so a request to the relative path /Manager/IsPlatform.
        string url = ht["Url"]?.ToString() ?? "";
        info = DoPost<BaseResult>($"{url}/Manager/IsPlatform", dicPost, true);
      }
      catch (Exception ex)
      {
        info.Success = false;
        // The message list is cleared so that only the exception text is returned.
        info.Message.Clear();
        info.Message.Add("GetPlatform=>" + ex.Message);
        return info;
      }
      return info;
    }

    /// <summary>
    /// 安装默认的物流计量秤Dll和物价调价秤数据
    /// </summary>
    public void SetNetPosInitData()
    {
      try
      {
        // The same file name can appear in several brand folders, such as DHDATASEND.dll under DH
        // and DH_en. The folder name of each target is later used to pick the matching source.
        List<string> list = new List<string>();

        string baseDir = AppDomain.CurrentDomain.BaseDirectory;
        list.Add($"{baseDir}Cache\\Dll\\SCALE\\DH\\DHDATASEND.dll");
        list.Add($"{baseDir}Cache\\Dll\\SCALE\\DH\\dhplunet.dll");
        list.Add($"{baseDir}Cache\\Dll\\SCALE\\DH\\DhScalePluNet.dll");

        list.Add($"{baseDir}Cache\\Dll\\SCALE\\DH_en\\DHDATASEND.dll");
        list.Add($"{baseDir}Cache\\Dll\\SCALE\\DH_en\\dhplunet.dll");
        list.Add($"{baseDir}Cache\\Dll\\SCALE\\DH_en\\DhScalePluNet.dll");


        list.Add($"{baseDir}Cache\\Dll\\SCALE\\DJ\\AclasSDK.dll");
        list.Add($"{baseDir}Cache\\Dll\\SCALE\\HH\\TransferScale.dll");
        list.Add($"{baseDir}Cache\\Dll\\SCALE\\HH\\TransferScale.lib");

        list.Add($"{baseDir}Cache\\Dll\\SCALE\\RD\\rtscaledrv.dll");
        list.Add($"{baseDir}Cache\\Dll\\SCALE\\RD\\SYSTEM.CFG");

        list.Add($"{baseDir}Cache\\Dll\\SCALE\\SG110\\digicon.exe");
        list.Add($"{baseDir}Cache\\Dll\\SCALE\\SG110\\plu_template.json");


        list.Add($"{baseDir}Cache\\Dll\\SCALE\\TLDNEW\\CheckOnline.dll");
        list.Add($"{baseDir}Cache\\Dll\\SCALE\\TLDNEW\\DeviceExplore.dll");
        list.Add($"{baseDir}Cache\\Dll\\SCALE\\TLDNEW\\Framework.dll");
        list.Add($"{baseDir}Cache\\Dll\\SCALE\\TLDNEW\\mfc100.dll");
        list.Add($"{baseDir}Cache\\Dll\\SCALE\\TLDNEW\\msvcp100.dll");
        list.Add($"{baseDir}Cache\\Dll\\SCALE\\TLDNEW\\msvcr100.dll");
        list.Add($"{baseDir}Cache\\Dll\\SCALE\\TLDNEW\\MTCommonScaleAPI.dll");
        list.Add($"{baseDir}Cache\\Dll\\SCALE\\TLDNEW\\MTConfiguration.dll");
        list.Add($"{baseDir}Cache\\Dll\\SCALE\\TLDNEW\\MTEncrypt.dll");
        list.Add($"{baseDir}Cache\\Dll\\SCALE\\TLDNEW\\MTLogger.dll");
        list.Add($"{baseDir}Cache\\Dll\\SCALE\\TLDNEW\\MTScaleAPI.dll");
        list.Add($"{baseDir}Cache\\Dll\\SCALE\\TLDNEW\\MTScalebCom.dll");
        list.Add($"{baseDir}Cache\\Dll\\SCALE\\TLDNEW\\MTScalebTwin.dll");
        list.Add($"{baseDir}Cache\\Dll\\SCALE\\TLDNEW\\MTScaleCaesar.dll");
        list.Add($"{baseDir}Cache\\Dll\\SCALE\\TLDNEW\\MTScaleI15.dll");
        list.Add($"{baseDir}Cache\\Dll\\SCALE\\TLDNEW\\MTScaleKey.config");
        list.Add($"{baseDir}Cache\\Dll\\SCALE\\TLDNEW\\MTScaleKeyData.dll");
        list.Add($"{baseDir}Cache\\Dll\\SCALE\\TLDNEW\\MTScaleRL00.dll");
        list.Add($"{baseDir}Cache\\Dll\\SCALE\\TLDNEW\\MTSTDData.dll");
        list.Add($"{baseDir}Cache\\Dll\\SCALE\\TLDNEW\\MTXML.dll");
        list.Add($"{baseDir}Cache\\Dll\\SCALE\\TLDNEW\\MTZip.dll");
        list.Add($"{baseDir}Cache\\Dll\\SCALE\\TLDNEW\\Platform.dll");
        list.Add($"{baseDir}Cache\\Dll\\SCALE\\TLDNEW\\TestDll.exe");
        list.Add($"{baseDir}Cache\\Dll\\SCALE\\TLDNEW\\TransferData.dll");
        list.Add($"{baseDir}Cache\\Dll\\SCALE\\TLDNEW\\TransferEth.dll");

        list.Add($"{baseDir}Cache\\Dll\\SCALE\\SH\\DB3API.dll");
        list.Add($"{baseDir}Cache\\Dll\\SCALE\\YS\\JHScale.dll");




        // Each file has its own try, so one failure is logged and the rest are still processed.
        // Files that already exist are never replaced.
        foreach (string fullPath in list)
        {
          try
          {
            // 如果文件已存在，则跳过
            if (File.Exists(fullPath))
            {
              continue;
            }

            // 提取文件名（包含扩展名）
            string fileName = Path.GetFileName(fullPath);
            if (string.IsNullOrEmpty(fileName))
            {
              continue; // 路径末尾没有文件名，跳过
            }

            // 在当前程序目录（包含子目录）中查找同名文件，同名目录（如 DH_en）中的优先
            string sourceFilePath = FindFileInCurrentDirectory(fileName, Path.GetFileName(Path.GetDirectoryName(fullPath)));
            // For …\DH_en\dhplunet.dll the folder name "DH_en" is passed, so a copy found in a
            // DH_en folder wins over one in DH. Null means no copy was found or the search threw.
            if (sourceFilePath == null)
            {
              Log.Info($"在程序目录中未找到文件: {fileName}");
              continue; // 当前目录中没有该文件，跳过
            }

            // 确保目标目录存在
            string targetDirectory = Path.GetDirectoryName(fullPath);
            if (!Directory.Exists(targetDirectory))
            {
              Directory.CreateDirectory(targetDirectory); // 自动创建目录
              Log.Info($"创建目录: {targetDirectory}");
            }

            // 复制文件到目标路径（覆盖已存在的文件）
            File.Copy(sourceFilePath, fullPath, overwrite: true);
            Log.Info($"文件复制成功: {sourceFilePath} -> {fullPath}");
          }
          catch (Exception ex)
          {
            // 记录日志或处理异常
            Log.Info($"处理文件 {fullPath} 时发生错误: {ex.Message}");
          }
        }





        //物流称自定义片区配置
        string sendTj = Convert.ToString(DAL.Get("select value from ts_local where bm='base_tj_scale'"));
        // This is set before the NETPOS guard, so SENDTJ is refreshed from ts_local on every call,
        // even after the one-time section is done.
        BaseUtil.ini.SetValue("REMEMBER", "SENDTJ", sendTj);


        // The marker is written only as the last step, so an exception anywhere below makes the
        // next call repeat the whole export.
        if (BaseUtil.ini.GetValue("REMEMBER", "NETPOS") == "DONE")
        {
          return;
        }

        // Each scale row in tb_dzc is left-joined to its shop item. The retail price comes from
        // the scale's ccj and the original price dj_yj from the item. Both flag_czfs values are
        // kept, the scale's as mc_czfs. Scale rows without an item keep nulls in the item columns.
        var sps = DAL.QueryList<Tb_Shopsp>(@"SELECT db.id id, db.zh spzh, db.rj rj, sp.barcode plu, sp.barcode barcode, sp.bm bm, db.pz tare, sp.mc mc, sp.zjm zjm, sp.dw, sp.gg gg, db.ccj dj_ls, db.dj_tj dj_tj, sp.dj_ls dj_yj, db.mc_spfl mc_spfl, db.yxq yxq, sp.cd cd, sp.flag_czfs flag_czfs,db.flag_czfs mc_czfs, db.bz bz FROM tb_dzc db LEFT JOIN tb_shopsp sp ON db.id = sp.id");
        TextUtil.WriteToFile(DirUtil.ItemsDir + "items_cc.json", JsonConvert.SerializeObject(sps, ""), true);

        // The CASE turns the stored brand code into a driver folder name, such as DH, DJ or
        // TLDNew. Codes it does not list become 'NULL'.
        var ipaddresses = DAL.QueryList<Ts_IpAddress>(@"SELECT id, zh as bm_zh,xcrj xcrj_str, xingh as bm_type, cm as name, ip, port, ( CASE WHEN pp = 'A001' THEN 'DH' WHEN pp = 'A005' THEN 'DJ' WHEN pp = 'A006' THEN 'DJ' WHEN pp = 'A010' THEN 'SH' WHEN pp = 'A013' THEN 'TLDNew' WHEN pp = 'A014' THEN 'TLDNew' WHEN pp = 'A015' THEN 'YS' WHEN pp = 'A016' THEN 'RD' WHEN pp = 'A017' THEN 'HH' WHEN pp = 'A017' THEN 'HH' WHEN pp = 'SM110' THEN 'SM110' WHEN pp = 'SM110N' THEN 'SM110N' WHEN pp = 'SM120' THEN 'SM120' ELSE 'NULL' END ) as bm_dzc FROM tb_dzc_address");

        foreach (var item in ipaddresses)
        {

          // A model such as "X" becomes "tldX". xcrj becomes true only for "1", and an empty value
          // leaves it unchanged.
          if (!string.IsNullOrEmpty(item.bm_type))
          {
            item.bm_type = "tld" + item.bm_type;
          }
          if (!string.IsNullOrEmpty(item.xcrj_str))
          {
            item.xcrj = item.xcrj_str == "1";
          }
        }

        // The group of the last exported row is remembered. It is null when tb_dzc has no rows.
        var spgroup = sps.LastOrDefault()?.spzh;


        TextUtil.WriteToFile(DirUtil.IPConfig, JsonConvert.SerializeObject(ipaddresses, ""), true);

        //记住上传商品组
        BaseUtil.ini.SetValue("REMEMBER", "SPGROUP", spgroup);

        // UISetting.ini values are copied into the main ini: transfer_bs goes to PRODUCT/DZCBS,
        // transfer_gj to REMEMBER/CONVERTTOKG, and dzc/encoding to PRODUCT/dzcenc.
        var iniUtil = new IniUtil(DirUtil.BaseDirectory + "UISetting.ini");

        //制作NetPos
        string dzcbs = iniUtil.GetValue("UISetting", "transfer_bs");
        BaseUtil.ini.SetValue("PRODUCT", "DZCBS", dzcbs);

        string dzcInKg = iniUtil.GetValue("UISetting", "transfer_gj");
        BaseUtil.ini.SetValue("REMEMBER", "CONVERTTOKG", dzcInKg);

        string dzcEnc = iniUtil.GetValue("dzc", "encoding");
        BaseUtil.ini.SetValue("PRODUCT", "dzcenc", dzcEnc);

        BaseUtil.ini.SetValue("REMEMBER", "NETPOS", "DONE");

      }
      catch (Exception ex)
      {
        Log.Info("SetNetPosInitData=>" + ex.Message);
      }
    }

    /// <summary>
    /// 在程序的根目录，包括启动目录的子目录Ref文件夹中查找文件；多个同名文件时取目录名为 dirName 的
    /// </summary>
    /// <param name="fileName"></param>
    /// <param name="dirName"></param>
    /// <returns></returns>
    private string FindFileInCurrentDirectory(string fileName, string dirName)
    {
      // Ref is searched first. In a result set, the first file whose parent folder equals dirName,
      // ignoring case, wins; otherwise the first file found is used. Any exception, such as an
      // unreadable directory, ends the search and returns null.
      try
      {
        string refDir = DirUtil.BaseDirectory + "Ref\\";
        Func<string, bool> inDir = f => string.Equals(Path.GetFileName(Path.GetDirectoryName(f)), dirName, StringComparison.OrdinalIgnoreCase);

        //默认查找启动目录的子目录Ref
        if (Directory.Exists(refDir))
        {
          string[] refFiles = Directory.GetFiles(refDir, fileName, SearchOption.AllDirectories);
          if (refFiles.Length > 0)
          {
            // Any hit under Ref returns here, even one from a folder other than dirName, so the
            // wider base directory search is skipped.
            return refFiles.FirstOrDefault(inDir) ?? refFiles[0];
          }
        }

        //查找整个启动目录
        string[] files = Directory.GetFiles(DirUtil.BaseDirectory, fileName, SearchOption.AllDirectories);
        if (files.Length > 0)
        {
          return files.FirstOrDefault(inDir) ?? files[0];
        }
      }
      catch
      {
        // 忽略目录不可访问等异常
      }

      return null; // 未找到文件
    }
  }
}
