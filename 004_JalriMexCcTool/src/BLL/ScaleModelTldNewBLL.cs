/*
 * Sends goods, and optionally hot keys, to a networked scale through a native task library driven
 * by XML files. Send checks and pages the items. For each page, Write_xml rebuilds a temp folder
 * with a chain of files: Task.xml names ScaleList.xml, which describes the scale and names
 * Command.xml, which names the Data.xml holding the items. ExecuteTask starts the task from
 * Task.xml and polls the library until it reports Complete or Error. After all pages succeed,
 * Write_hot_key_xml builds the same chain for hot-key definitions in a subfolder when ips.xcrj is
 * set; with an "export" key only Data.xml is written and its path returned.
 */
using JalriMex.CcTool.IBLL;
using JalriMex.CcTool.Model;
using JalriMex.CcTool.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using XmlAttribute = System.Xml.XmlAttribute;
namespace JalriMex.CcTool.BLL
{
    public class ScaleModelTldNewBLL : BaseBLL, IScaleModelBaseBLL
    {
    	
    	/// <summary>
    	/// Path relative to the working directory; all three imports below load from it.
    	/// </summary>
    	private const string LibraryName =  "cache\\dll\\scale\\tldnew\\MTScaleAPI.dll";
    	
    	/// <summary>
    	/// Starts the task described by the input file and names the output file for its result; it
    	/// is called with bSynch false, and progress is read back through QueryTask.
    	/// </summary>
    	[DllImport(LibraryName, EntryPoint = "ExecuteTaskInFile", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
    	public static extern bool ExecuteTaskInFile(string szTaskID, string szInputFile, string szOutputFile, bool bSynch);
    	
    	/// <summary>
    	/// Returns a pointer to an ANSI XML status string, which is handed back to Free once it has
    	/// been read.
    	/// </summary>
    	[DllImport(LibraryName, EntryPoint = "QueryTask", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
    	public static extern IntPtr QueryTask(string szInput);
    	
    	[DllImport(LibraryName, EntryPoint = "Free", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
    	public static extern void Free(IntPtr p);

        public event MessagedHandle MessageChange;

        /// <summary>
        /// Reads "ips", "items" and the optional "dzc_bs" and "export" keys from ht; a missing key
        /// or a wrong type for ips or items throws into the catch. The result returned is that of
        /// the last page, replaced by the hot-key result if that step fails.
        /// </summary>
        public BaseResult Send(Hashtable ht)
        {
            BaseResult result = new BaseResult { Success = false, Message = new List<string> { "下传失败" } };
            try
            {
                Ts_IpAddress ips = (Ts_IpAddress)ht["ips"];
                List<Tb_Shopsp> list = (List<Tb_Shopsp>)ht["items"];
                string sourcePath = DirUtil.TempDir;
                var dzc_bs = BaseUtil.ini.GetValue("PRODUCT","DZCBS");
                if (ht.Contains("dzc_bs"))
                {
                    dzc_bs = ht["dzc_bs"].ToString();
                }
                // The checks and edits below work on the mapped list, and only items that pass
                // them are sent.
                var shopsps = EntityUtil.Mapper<Tb_Shopsp, Tb_Shopsp>(list);
                var validShopsps = new List<Tb_Shopsp>();
                foreach (var item in shopsps)
                {
                    // An item with no plu takes its barcode as plu, even if the barcode then fails
                    // the checks.
                    if (string.IsNullOrEmpty(item.plu))
                    {
                        item.plu = item.barcode;
                    }
                    var barcode = item.barcode;
                    if (string.IsNullOrEmpty(barcode))
                    {
                    	Log.Info($"第{item.xh}行商品条码为空");
                        continue;
                    }
                    // Only barcodes of five or six characters that parse as a positive integer
                    // pass; longer, shorter, empty or non-numeric ones are logged with the row
                    // number xh and skipped. For example "12345" and "001234" pass, while "1234"
                    // and "000000" do not.
                    if (barcode.Length>7)
                    {
                    	Log.Info($"第{item.xh}行商品条码长度>7");
                        continue;
                    }
                    if (barcode.Length>6)
                    {
                    	Log.Info($"第{item.xh}行商品条码长度>6");
                        continue;
                    }
                    if (barcode.Length < 5)
                    {
                        barcode = barcode.PadLeft(5,'0');
                        
                        Log.Info($"第{item.xh}行商品条码长度<5");
                        continue;
                    }
                    int barcode_int=0;
					int.TryParse(barcode, out barcode_int);
					// TryParse leaves 0 on failure, so text that is not a number also lands in
					// this branch.
					if (barcode_int<=0)
                    {
                    	Log.Info($"第{item.xh}行商品条码不合法");
                        continue;
                    }
                    item.barcode = barcode;
                    validShopsps.Add(item);
                }

				bool export=false;
                // Only the presence of the "export" key is checked, not its value.
                if (ht.ContainsKey("export"))
                {
                    export=true;
                }
                int page_size = 0;
                // The page size comes from the PRODUCT/PAGESIZE setting and falls back to 500 when
                // it is missing, non-numeric or not positive.
                int.TryParse(BaseUtil.ini.GetValue("PRODUCT","PAGESIZE"), out page_size);
                if (page_size <= 0)
                {
                    page_size = 500;
                }
                int count = validShopsps.Count;
                // For example, 1200 valid items with page size 500 give 3 pages of 500, 500 and
                // 200. No valid items give 0 pages, so result keeps the initial failure and no
                // transfer runs.
                int pageCount = (int)Math.Ceiling((double)count / page_size);
                for (int i = 0; i < pageCount; i++)
                {
                    List<Tb_Shopsp> pageShopsps = validShopsps.Skip(i * page_size).Take(page_size).ToList();
                    // Each page is a separate task; the first failing page stops the send, and
                    // later pages are not sent.
                    result = Write_xml(ips, pageShopsps, dzc_bs,export);
                    var msg = $"正在传输第{i+1}页，共{pageCount}页数，总条数{count}";
                    Log.Info(msg);
                    if (!result.Success)
                    {
                        // The failing page's items are logged as JSON before MessageChange reports
                        // the error.
                        Log.Info("传秤失败=>" + JsonConvert.SerializeObject(pageShopsps, ""));
                        MessageChange?.Invoke(result.Message.FirstOrDefault());
                        return result;
                    }
                    MessageChange?.Invoke(msg);
                }
                
                // In export mode each page's call deletes and recreates the MTScale folder, so the
                // Data path in the result holds the last page's items.
                if (export)
                {
                	result.Message.Clear();
                	result.Message.Add("导出成功");
                	return result;
                }

                // Hot keys are sent once for all valid items, not per page, and only after every
                // page has succeeded.
                if (result.Success)
                {
                    //写传秤热键
                    BaseResult hotKeyResult = Write_hot_key_xml(ips, validShopsps);
                    if (!hotKeyResult.Success)
                    {
                        result = hotKeyResult;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception fails the send, even after earlier pages went through; it returns
                // without raising MessageChange.
                Log.Info("Exception=>" + ex.Message);
                result.Success = false;
                result.Message.Clear();
                result.Message.Add("下传失败");
                return result;
            }
            // Reached both on success and when the hot-key step fails; the first message of the
            // final result is reported.
            MessageChange?.Invoke(result.Message.FirstOrDefault());
            return result;
        }


        /// <summary>
        /// Writes the four linked XML files for one page into DirUtil.TempDir plus MTScale\, then
        /// runs them as one task whose id is a new GUID.
        /// </summary>
        private BaseResult Write_xml(Ts_IpAddress ips, List<Tb_Shopsp> shopsps, string czbs,bool export=false)
        {
            string tempDir = DirUtil.TempDir + "MTScale\\";
            string taskId = Guid.NewGuid().ToString();
            // Deleting and recreating the folder leaves no file from an earlier page or run,
            // including the HotKey subfolder and its TaskResult.xml.
            if (Directory.Exists(tempDir))
            {
                Directory.Delete(tempDir, true);
            }
            if (!Directory.Exists(tempDir))
            {
                Directory.CreateDirectory(tempDir);
            }
            string dataDir = DirUtil.TldNewDir + "Data";
            string logDir = DirUtil.TldNewDir + "Log";
            string logConfigsDir = DirUtil.TldNewDir + "LogConfigs";
            // The Data, Log and LogConfigs folders under DirUtil.TldNewDir are also cleared before
            // each task.
            if (Directory.Exists(dataDir))
            {
                Directory.Delete(dataDir, true);
            }
            if (Directory.Exists(logDir))
            {
                Directory.Delete(logDir, true);
            }
            if (Directory.Exists(logConfigsDir))
            {
                Directory.Delete(logConfigsDir, true);
            }
            string path1 = tempDir + "Data.xml";
            string path2 = tempDir + "Command.xml";
            string path3 = tempDir + "ScaleList.xml";
            string path4 = tempDir + "Task.xml";
            {
                XmlDocument xdoc = new XmlDocument();
                XmlDeclaration xmldecl;
                xmldecl = xdoc.CreateXmlDeclaration("1.0", "UTF-8", null);
                xdoc.AppendChild(xmldecl);
                XmlElement root = xdoc.CreateElement("Data");
                xdoc.AppendChild(root);

                for (int i = 0; i < shopsps.Count; i++)
                {
                    var dw_text = shopsps[i].dw.ToString().Trim();
                    string unitOfMeasureCode = "KGM";

                    // Weighed goods (flag_czfs 1) are priced per KGM, or per 500g when the unit
                    // text dw matches either listed value; all other goods are priced per piece
                    // (PCS).
                    if (shopsps[i].flag_czfs == 1)
                    {
                        if (dw_text == "500g" || dw_text == "斤")
                        {
                            unitOfMeasureCode = "500g";
                        }
                        else
                        {
                            unitOfMeasureCode = "KGM";
                        }
                    }
                    else
                    {
                        unitOfMeasureCode = "PCS";
                    }
                    decimal dj;
                    // In the BSJ program type the price comes from dj_tj; otherwise it comes from
                    // the retail price dj_ls.
                    if (PUtil.TYPE == Model.Enums.PTYPE.BSJ)
                    {
                        dj = shopsps[i].dj_tj;
                    }
                    else
                    {
                        dj = shopsps[i].dj_ls;
                    }

                    XmlElement item = xdoc.CreateElement("Item");
                    root.AppendChild(item);

                    XmlElement PLU = xdoc.CreateElement("PLU");
                    PLU.InnerText = Convert.ToString(shopsps[i].plu);
                    item.AppendChild(PLU);

                    XmlElement AlternativeItemIDs = xdoc.CreateElement("AlternativeItemIDs");
                    XmlElement AlternativeItemID = xdoc.CreateElement("AlternativeItemID");
                    item.AppendChild(AlternativeItemIDs);
                    AlternativeItemIDs.AppendChild(AlternativeItemID);
                    AlternativeItemID.InnerText = Convert.ToString(shopsps[i].plu);

                    XmlElement Dates = xdoc.CreateElement("Dates");
                    XmlElement Dateoffset = xdoc.CreateElement("Dateoffset");
                    item.AppendChild(Dates);
                    Dates.AppendChild(Dateoffset);
                    Dateoffset.SetAttribute("Type", "SellBy");
                    Dateoffset.SetAttribute("UnitOfOffset", "day");
                    Dateoffset.SetAttribute("PrintFormat", "Days");
                    // The shelf-life days yxq are sent as a sell-by offset counted in days.
                    Dateoffset.InnerText = shopsps[i].yxq.ToString()??"";

                    XmlElement Descriptions = xdoc.CreateElement("Descriptions");
                    XmlElement Description = xdoc.CreateElement("Description");
                    item.AppendChild(Descriptions);
                    Descriptions.AppendChild(Description);
                    Description.SetAttribute("ID", "0");
                    Description.SetAttribute("Language", "zho");
                    Description.SetAttribute("Type", "ItemName");
                    Description.InnerText = Convert.ToString(shopsps[i].mc);

                    // Each item gets two prices. Index 0 holds the price chosen above with
                    // override and discount off, and index 1 is fixed at 0.00 with both on; PCS
                    // prices also get a piece unit description.
                    XmlElement Pricestype = xdoc.CreateElement("ItemPrices");
                    XmlElement Price = xdoc.CreateElement("ItemPrice");
                    item.AppendChild(Pricestype);
                    Pricestype.AppendChild(Price);
                    Price.SetAttribute("Index", "0");
                    Price.SetAttribute("UnitOfMeasureCode", unitOfMeasureCode);
                    Price.SetAttribute("PriceOverrideFlag", "false");
                    Price.SetAttribute("DiscountFlag", "false");
                    Price.SetAttribute("Quantity", "0");
                    Price.SetAttribute("Currency", "CNY");
                    if (unitOfMeasureCode == "PCS")
                    {
                        Price.SetAttribute("UnitDes", "个");
                    }
                    Price.InnerText = dj.ToString();

                    XmlElement Price2 = xdoc.CreateElement("ItemPrice");
                    Pricestype.AppendChild(Price2);
                    Price2.SetAttribute("Index", "1");
                    Price2.SetAttribute("UnitOfMeasureCode", unitOfMeasureCode);
                    Price2.SetAttribute("PriceOverrideFlag", "true");
                    Price2.SetAttribute("DiscountFlag", "true");
                    Price2.SetAttribute("Quantity", "0");
                    Price2.SetAttribute("Currency", "CNY");
                    if (unitOfMeasureCode == "PCS")
                    {
                        Price2.SetAttribute("UnitDes", "个");
                    }
                    Price2.InnerText = "0.00";

                    XmlElement LabelType = xdoc.CreateElement("LabelFormats");
                    XmlElement LabelFormat = xdoc.CreateElement("LabelFormatID");
                    item.AppendChild(LabelType);
                    LabelType.AppendChild(LabelFormat);
                    LabelFormat.SetAttribute("Index", "0");
                    LabelFormat.InnerText = "0";
                }
                xdoc.Save(path1);
            }

            // Export stops after Data.xml and returns its path without running a task, so the
            // other three files are not written.
            if (export)
            {
                return new BaseResult(){ Data = path1, Success = true };
            }
            {
                // Command.xml asks for an Update of Item data from Data.xml with ClearData false.
                // It gets its own GUID as command id, separate from the task id.
                XmlDocument xdoc = new XmlDocument();
                XmlDeclaration xmldecl;
                xmldecl = xdoc.CreateXmlDeclaration("1.0", "UTF-8", null);
                xdoc.AppendChild(xmldecl);
                XmlElement Commands = xdoc.CreateElement("Commands");
                xdoc.AppendChild(Commands);

                XmlElement Command = xdoc.CreateElement("Command");
                Commands.AppendChild(Command);

                XmlElement CommandText = xdoc.CreateElement("CommandText");
                Command.AppendChild(CommandText);
                CommandText.InnerText = "Item";

                XmlElement CommandID = xdoc.CreateElement("CommandID");
                Command.AppendChild(CommandID);
                CommandID.InnerText = Guid.NewGuid().ToString();

                XmlElement Control = xdoc.CreateElement("Control");
                Command.AppendChild(Control);
                Control.InnerText = "Update";

                XmlElement ClearData = xdoc.CreateElement("ClearData");
                Command.AppendChild(ClearData);
                ClearData.InnerText = "false";

                XmlElement DataFile = xdoc.CreateElement("DataFile");
                Command.AppendChild(DataFile);
                DataFile.InnerText = "Data.xml";
                xdoc.Save(path2);
            }
            {
                XmlDocument xdoc = new XmlDocument();
                XmlDeclaration xmldecl;
                xmldecl = xdoc.CreateXmlDeclaration("1.0", "UTF-8", null);
                xdoc.AppendChild(xmldecl);
                XmlElement Devices = xdoc.CreateElement("Devices");
                xdoc.AppendChild(Devices);

                XmlElement Scale = xdoc.CreateElement("Scale");
                Devices.AppendChild(Scale);

                XmlElement DeviceID = xdoc.CreateElement("DeviceID");
                DeviceID.InnerText = 1.ToString();
                Scale.AppendChild(DeviceID);

                XmlElement ScaleNo = xdoc.CreateElement("ScaleNo");
                ScaleNo.InnerText = 1.ToString();
                Scale.AppendChild(ScaleNo);

                XmlElement ScaleType = xdoc.CreateElement("ScaleType");
                // ScaleType is bm_type with "tld" removed, so "tld3600" becomes "3600", or
                // "Unknown" when bm_type is empty.
                ScaleType.InnerText = string.IsNullOrEmpty(ips.bm_type) ? "Unknown" : ips.bm_type.Replace("tld", "").ToString();
                Scale.AppendChild(ScaleType);

                XmlElement ConnectType = xdoc.CreateElement("ConnectType");
                ConnectType.InnerText = "Network";
                Scale.AppendChild(ConnectType);

                XmlElement ConnectParams = xdoc.CreateElement("ConnectParams");
                Scale.AppendChild(ConnectParams);

                XmlElement NetworkParams = xdoc.CreateElement("NetworkParams");
                ConnectParams.AppendChild(NetworkParams);
                // Address and port come from ips, while DeviceID and ScaleNo are both fixed at 1,
                // so each task lists exactly one scale.
                NetworkParams.SetAttribute("Address", ips.ip);
                NetworkParams.SetAttribute("Port", ips.port);

                XmlElement DecimalDigits = xdoc.CreateElement("DecimalDigits");
                DecimalDigits.InnerText = "2";
                Scale.AppendChild(DecimalDigits);

                XmlElement Enabled = xdoc.CreateElement("Enabled");
                Enabled.InnerText = "true";
                Scale.AppendChild(Enabled);

                XmlElement DataFile1 = xdoc.CreateElement("DataFile");
                DataFile1.InnerText = "Command.xml";
                Scale.AppendChild(DataFile1);
                xdoc.Save(path3);
            }
            {
                XmlDocument xdoc = new XmlDocument();
                XmlDeclaration xmldecl;
                xmldecl = xdoc.CreateXmlDeclaration("1.0", "UTF-8", null);
                xdoc.AppendChild(xmldecl);
                XmlElement MTTask = xdoc.CreateElement("MTTask");
                xdoc.AppendChild(MTTask);

                // The TaskID here matches the id later given to ExecuteTask, which both starts and
                // polls the task by it.
                XmlElement TaskID = xdoc.CreateElement("TaskID");
                TaskID.InnerText = taskId;
                MTTask.AppendChild(TaskID);

                XmlElement TaskType = xdoc.CreateElement("TaskType");
                TaskType.InnerText = "0";
                MTTask.AppendChild(TaskType);

                XmlElement DataFile = xdoc.CreateElement("DataFile");
                DataFile.InnerText = "ScaleList.xml";
                MTTask.AppendChild(DataFile);
                xdoc.Save(path4);
            }

            return ExecuteTask(taskId, tempDir);
        }

        /// <summary>
        /// When ips.xcrj is false, it does nothing and reports success. Otherwise it writes the
        /// same four-file chain into MTScale\HotKey\ with a PresetDefinition as data and runs it as
        /// a separate task with its own GUID.
        /// </summary>
        private BaseResult Write_hot_key_xml(Ts_IpAddress ips, List<Tb_Shopsp> shopsps)
        {
            BaseResult result = new BaseResult();
            if (!ips.xcrj)
            {
                result.Success = true;
                return result;
            }

            string tempDir = DirUtil.TempDir + "MTScale\\HotKey\\";
            string taskId = Guid.NewGuid().ToString();

            if (!Directory.Exists(tempDir))
            {
                Directory.CreateDirectory(tempDir);
            }

            string path1 = tempDir + "Data.xml";
            string path2 = tempDir + "Command.xml";
            string path3 = tempDir + "ScaleList.xml";
            string path4 = tempDir + "Task.xml";

            // Here the folder is kept, and only the known files, including the previous
            // TaskResult.xml, are removed one by one.
            if (File.Exists(path1))
            {
                File.Delete(path1);
            }
            if (File.Exists(path2))
            {
                File.Delete(path2);
            }
            if (File.Exists(path3))
            {
                File.Delete(path3);
            }
            if (File.Exists(path4))
            {
                File.Delete(path4);
            }

            string path5 = tempDir + "TaskResult.xml";
            if (File.Exists(path5))
            {
                File.Delete(path5);
            }

            {
                XmlDocument xdoc = new XmlDocument();
                XmlDeclaration xmldecl;
                xmldecl = xdoc.CreateXmlDeclaration("1.0", "UTF-8", null);
                xdoc.AppendChild(xmldecl);
                XmlElement root = xdoc.CreateElement("Data");
                XmlElement PresetDefinition = xdoc.CreateElement("PresetDefinition");

                root.AppendChild(PresetDefinition);
                xdoc.AppendChild(root);

                XmlElement PresetPage = xdoc.CreateElement("PresetPage");
                XmlElement PresetPageID = xdoc.CreateElement("ID");
                PresetDefinition.AppendChild(PresetPage);
                PresetPage.AppendChild(PresetPageID);
                PresetPageID.InnerText = "1";

                // Adds one PresetKey per item, all on page 1 and pointing at the item's plu; the
                // key number comes from rj, or is empty when rj is null.
                for (int i = 0; i < shopsps.Count; i++)
                {
                    string rj = shopsps[i].rj??"";
                    XmlElement PresetKey = xdoc.CreateElement("PresetKey");
                    PresetDefinition.AppendChild(PresetKey);


                    XmlElement PageID = xdoc.CreateElement("PageID");
                    PresetKey.AppendChild(PageID);
                    PageID.InnerText = "1";

                    XmlElement Type = xdoc.CreateElement("Type");
                    PresetKey.AppendChild(Type);
                    Type.InnerText = "PLU";

                    XmlElement Row = xdoc.CreateElement("Row");
                    PresetKey.AppendChild(Row);
                    Row.InnerText = "1";

                    XmlElement Column = xdoc.CreateElement("Column");
                    PresetKey.AppendChild(Column);
                    Column.InnerText = "1";

                    XmlElement Level = xdoc.CreateElement("Level");
                    PresetKey.AppendChild(Level);
                    Level.InnerText = "1";

                    XmlElement Destination = xdoc.CreateElement("Destination");
                    PresetKey.AppendChild(Destination);
                    Destination.InnerText = Convert.ToString(shopsps[i].plu);
                    Destination.SetAttribute("DepartmentID", "0");

                    XmlElement Title = xdoc.CreateElement("Title");
                    PresetKey.AppendChild(Title);
                    Title.SetAttribute("Language", "zho");
                    Title.InnerText = "";

                    XmlElement KeyNo = xdoc.CreateElement("KeyNo");
                    PresetKey.AppendChild(KeyNo);
                    KeyNo.InnerText = rj;
                }
                xdoc.Save(path1);
            }
            {
                XmlDocument xdoc = new XmlDocument();
                XmlDeclaration xmldecl;
                xmldecl = xdoc.CreateXmlDeclaration("1.0", "UTF-8", null);
                xdoc.AppendChild(xmldecl);
                XmlElement Commands = xdoc.CreateElement("Commands");
                xdoc.AppendChild(Commands);

                XmlElement Command = xdoc.CreateElement("Command");
                Commands.AppendChild(Command);

                XmlElement CommandID = xdoc.CreateElement("CommandID");
                Command.AppendChild(CommandID);
                // Unlike the item command, this command id is a fixed text rather than a new GUID.
                CommandID.InnerText = "TestCommandID";

                XmlElement CommandText = xdoc.CreateElement("CommandText");
                Command.AppendChild(CommandText);
                CommandText.InnerText = "PresetDefinition";

                XmlElement Control = xdoc.CreateElement("Control");
                Command.AppendChild(Control);
                Control.InnerText = "Update";

                XmlElement ClearData = xdoc.CreateElement("ClearData");
                Command.AppendChild(ClearData);
                ClearData.InnerText = "false";

                XmlElement DataFile = xdoc.CreateElement("DataFile");
                Command.AppendChild(DataFile);
                DataFile.InnerText = "Data.xml";
                xdoc.Save(path2);
            }
            {
                XmlDocument xdoc = new XmlDocument();
                XmlDeclaration xmldecl;
                xmldecl = xdoc.CreateXmlDeclaration("1.0", "UTF-8", null);
                xdoc.AppendChild(xmldecl);
                XmlElement Devices = xdoc.CreateElement("Devices");
                xdoc.AppendChild(Devices);

                XmlElement Scale = xdoc.CreateElement("Scale");
                Devices.AppendChild(Scale);

                XmlElement DeviceID = xdoc.CreateElement("DeviceID");
                DeviceID.InnerText = 1.ToString();
                Scale.AppendChild(DeviceID);

                XmlElement ScaleNo = xdoc.CreateElement("ScaleNo");
                ScaleNo.InnerText = 1.ToString();
                Scale.AppendChild(ScaleNo);

                XmlElement ScaleType = xdoc.CreateElement("ScaleType");
                ScaleType.InnerText = string.IsNullOrEmpty(ips.bm_type) ? "Unknown" : ips.bm_type.Replace("tld", "").ToString();
                Scale.AppendChild(ScaleType);

                XmlElement ConnectType = xdoc.CreateElement("ConnectType");
                ConnectType.InnerText = "Network";
                Scale.AppendChild(ConnectType);

                XmlElement ConnectParams = xdoc.CreateElement("ConnectParams");
                Scale.AppendChild(ConnectParams);

                XmlElement NetworkParams = xdoc.CreateElement("NetworkParams");
                ConnectParams.AppendChild(NetworkParams);
                NetworkParams.SetAttribute("Address", ips.ip.ToString());
                NetworkParams.SetAttribute("Port", ips.port.ToString());

                XmlElement DecimalDigits = xdoc.CreateElement("DecimalDigits");
                DecimalDigits.InnerText = "2";
                Scale.AppendChild(DecimalDigits);

                XmlElement Enabled = xdoc.CreateElement("Enabled");
                Enabled.InnerText = "true";
                Scale.AppendChild(Enabled);

                XmlElement DataFile1 = xdoc.CreateElement("DataFile");
                DataFile1.InnerText = "Command.xml";
                Scale.AppendChild(DataFile1);

                xdoc.Save(path3);
            }
            {
                XmlDocument xdoc = new XmlDocument();
                XmlDeclaration xmldecl;
                xmldecl = xdoc.CreateXmlDeclaration("1.0", "UTF-8", null);
                xdoc.AppendChild(xmldecl);
                XmlElement MTTask = xdoc.CreateElement("MTTask");
                xdoc.AppendChild(MTTask);

                XmlElement TaskID = xdoc.CreateElement("TaskID");
                TaskID.InnerText = taskId;
                MTTask.AppendChild(TaskID);

                XmlElement TaskType = xdoc.CreateElement("TaskType");
                TaskType.InnerText = "0";
                MTTask.AppendChild(TaskType);

                XmlElement DataFile = xdoc.CreateElement("DataFile");
                DataFile.InnerText = "ScaleList.xml";
                MTTask.AppendChild(DataFile);
                xdoc.Save(path4);
            }

            return ExecuteTask(taskId, tempDir);
        }
        
        #region Api
        
        /// <summary>
        /// Starts the task from filepath's Task.xml, with results going to TaskResult.xml, then
        /// polls its status. It fails if the task does not start, succeeds on a Complete status and
        /// fails on Error. It also fails after 10000 polls 100 ms apart, about 1000 seconds of
        /// sleeping plus call time.
        /// </summary>
        public static BaseResult ExecuteTask(string task_id,string filepath)
        {
        	BaseResult result = new BaseResult();
        		
        	bool started = ExecuteTaskInFile(task_id, filepath+ "\\Task.xml", filepath+ "\\TaskResult.xml", false);
        	if (!started)
        	{
        		result.Success=false;
        		result.Message.Clear();
        		result.Message.Add("托利多传秤失败");
        		return result;
        	}
        	
        	// TaskType 98 with the same TaskID forms the status query passed to QueryTask.
        	string szInput = "<MTTask><TaskID>"+task_id+"</TaskID><TaskType>98</TaskType></MTTask>";
        	
        	for (int i = 0; i < 10000; i++)
        	{
        		IntPtr szOutput = QueryTask(szInput);
        		string resultXml = Marshal.PtrToStringAnsi(szOutput);
        		// The string is copied into managed memory before the native buffer is freed, so
        		// it stays usable after Free.
        		Free(szOutput);
				XmlDocument xdoc = new XmlDocument();
				// A null resolver stops LoadXml from fetching any external resource named in the
				// returned XML.
				xdoc.XmlResolver = null;
        		xdoc.LoadXml(resultXml);
        		
        		
	        	// A reply without MTTaskResult/TaskStatus, or with any status other than Complete
	        	// or Error, counts as still running and is polled again; status text is compared
	        	// ignoring case.
	        	if (xdoc.SelectSingleNode("MTTaskResult")!=null && xdoc.SelectSingleNode("MTTaskResult").SelectSingleNode("TaskStatus")!=null)
	        	{
	        		if (xdoc.SelectSingleNode("MTTaskResult").SelectSingleNode("TaskStatus").InnerText.Equals("Complete",StringComparison.OrdinalIgnoreCase))
	        		{
	        			result.Success=true;
	        			result.Message.Clear();
	        			result.Message.Add("托利多传秤成功");
	        			return result;
	        		}
	        		else if (xdoc.SelectSingleNode("MTTaskResult").SelectSingleNode("TaskStatus").InnerText.Equals("Error",StringComparison.OrdinalIgnoreCase))
	        		{
	        			result.Success=false;
	        			result.Message.Clear();
	        			result.Message.Add("托利多传秤失败");
	        			return result;
	        		}
	        	}
	        	Thread.Sleep(100);
	        }
            // Reached only when the poll limit runs out without a Complete or Error status.
            result.Success=false;
			result.Message.Add("托利多传秤失败");
			return result;
        }
        #endregion
    }
}
