/*
 * Sends goods to a networked scale through a native driver that takes PLU records in clusters of
 * four, then optionally hotkey tables. Unless "export" is set, it connects to the scale's IP using
 * system.cfg, sends each batch, and disconnects either after the last batch or on the first failed
 * one. Every record built is also collected. With "export" the collection is written as JSON to
 * plu.txt and its path is returned without contacting the scale. MessageChange reports the outcome
 * of each batch.
 */
using JalriMex.CcTool.IBLL;
using JalriMex.CcTool.Model;
using JalriMex.CcTool.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace JalriMex.CcTool.BLL
{
    public class ScaleModelRDBLL : BaseBLL, IScaleModelBaseBLL
    {
        private const string LibraryName = "Cache\\Dll\\Scale\\RD\\rtscaledrv.dll";

        /// <summary>
        /// The array passed in the calls below is always the four-slot buffer, including any
        /// cleared slots.
        /// </summary>
        [DllImport(LibraryName)]
        public static extern int rtscaleTransferPLUCluster(PLU[] plu);

        /// <summary>
        /// An empty string is passed for the first file name, and a negative return is treated as a
        /// failed connection.
        /// </summary>
        [DllImport(LibraryName)]
        public static extern int rtscaleConnectEx([MarshalAs(UnmanagedType.LPStr)] string RefLFZKFileName, [MarshalAs(UnmanagedType.LPStr)] string RefCFGFileName, [MarshalAs(UnmanagedType.LPStr)] string IPAddr);

        [DllImport(LibraryName)]
        public static extern int rtscaleDisConnectEx([MarshalAs(UnmanagedType.LPStr)] string IPAddr);

        /// <summary>
        /// Called below with an 84-slot table of PLU numbers and a table index of 0, 1 or 2.
        /// </summary>
        [DllImport(LibraryName)]
        public static extern int rtscaleTransferHotkey(int[] HotkeyTable, int TableIndex);

        public event MessagedHandle MessageChange;

        public BaseResult Send(Hashtable ht)
        {
            BaseResult result = new BaseResult() { Success = false, Message = new List<string> { "下传失败" } };

            try
            {
                Ts_IpAddress ips = (Ts_IpAddress)ht["ips"];
                List<Tb_Shopsp> items = (List<Tb_Shopsp>)ht["items"];

                // bm_dzc, from settings or the dzc_bs key, is converted to int for every record's
                // Deptment. A non-numeric value throws and ends in the catch, and a null value
                // gives 0.
                string bm_dzc = BaseUtil.ini.GetValue("PRODUCT", "DZCBS");

                if (ht.Contains("dzc_bs"))
                {
                    bm_dzc = ht["dzc_bs"].ToString();
                }

                string tempDir = DirUtil.TempDir;

                string pluTXT = tempDir + "plu.txt";

                // Export skips the connection, so the driver is never called in that mode.
                if (!ht.ContainsKey("export"))
                {
                    //连接电子秤
                    string strCFG = ".\\system.cfg";

                    //连接不成功则退出
                    if (rtscaleConnectEx("", strCFG, ips.ip) < 0)
                    {
                        result.Success = false;
                        result.Message.Clear();
                        result.Message.Add("连接失败");
                        MessageChange(result.Message.FirstOrDefault());
                        return result;
                    }
                }

                // One four-slot buffer is reused for every batch and cleared before each, so the
                // unused slots of the last batch go out empty; for example, 6 items sends items 5
                // and 6 followed by two empty records. Every filled record is also kept for export.
                var rdPlus = new PLU[4];
                var allPlus = new List<PLU>();

                // i advances only inside the inner loop, once per filled slot, so the outer loop
                // runs once per group of up to four items; e.g. 9 items give batches of 4, 4 and 1
                // records.
                for (int i = 0; i < items.Count;)
                {
                    Tb_Shopsp item = items[i];
                    Array.Clear(rdPlus, 0, rdPlus.Length);

                    for (int ii = 0; ii < 4; ii++)
                    {
                        if (i >= items.Count)
                        {
                            break;
                        }

                        item = items[i];

                        string dw = item.dw;//单位
                        string bm = "4";

                        // WeightUnit is 7 for weighed goods sold per 500g or 斤, 4 for other
                        // weighed goods and 10 for goods not weighed; dw is compared without
                        // trimming.
                        if (item.flag_czfs == 1)//称重
                        {
                            if (dw == "500g" || dw == "斤")
                            {
                                bm = "7";
                            }
                            else
                            {
                                bm = "4";//g
                            }
                        }
                        else
                        {
                            bm = "10";//kg
                        }

                        rdPlus[ii].Name = item.mc;//名称
                        // item.plu must parse as an int, or the conversion throws and the whole
                        // send fails through the catch.
                        rdPlus[ii].LFCode = Convert.ToInt32(item.plu);//店内码
                        rdPlus[ii].Code = item.plu;//栏位码，一般为条码
                        rdPlus[ii].BarCode = 0;
                        // Price is sent in hundredths and truncated: dj_ls 12.345 gives 1234.5,
                        // cast to 1234.
                        rdPlus[ii].UnitPrice = (int)(item.dj_ls * 100m);//价
                        rdPlus[ii].WeightUnit = Convert.ToInt32(bm);//重量单位
                        rdPlus[ii].Deptment = Convert.ToInt32(bm_dzc);
                        rdPlus[ii].Tare = 0;//皮重
                        rdPlus[ii].ShlefTime = Convert.ToInt32(item.yxq);//保存期
                        rdPlus[ii].PackageType = 0;
                        rdPlus[ii].PackageWeight = 0;//打包单位的重量，例如如果打包单位为“盒”，那么一盒就为0.5；当打包单位为“个”，就为1
                        rdPlus[ii].Tolerance = 5;//容差
                        rdPlus[ii].Message1 = 0;
                        rdPlus[ii].Reserved = 0;
                        rdPlus[ii].Reserved1 = 0;
                        rdPlus[ii].Message2 = 1;
                        rdPlus[ii].Reserved2 = 0;
                        rdPlus[ii].MultiLabel = 0;
                        rdPlus[ii].Rebate = 0;
                        rdPlus[ii].Account = 0;
                        allPlus.Add(rdPlus[ii]);

                        i++;
                    }

                    if (!ht.ContainsKey("export"))
                    {
                        // The connection stays open for the next batch; it is closed after the
                        // last one, or here when a batch fails, which ends the send as failed.
                        int ret = rtscaleTransferPLUCluster(rdPlus);

                        // A return of 0 counts as success for the batch.
                        if (ret == 0)
                        {
                            MessageChange("下传成功");
                        }
                        else
                        {
                            rtscaleDisConnectEx(ips.ip);
                            MessageChange("下传失败");
                            return result;
                        }

                        // With xcrj set, all three hotkey tables are built and sent after every
                        // batch. Keys 1–84 go to table 0, 85–168 to table 1 and 169–224 to table
                        // 2. Each slot holds the plu of the first item whose rj equals the key
                        // number.
                        if (ips.xcrj)
                        {
                            //1-84数据
                            int[] plu_rj = new int[84];
                            for (int ii = 0; ii < 84; ii++)
                            {
                                // rj is compared as text, so a value such as "01" matches no key.
                                Tb_Shopsp rjItem = items.FirstOrDefault(t => t.rj == $"{ii + 1}");

                                if (rjItem != null)
                                {
                                    plu_rj[ii] = Convert.ToInt32(rjItem.plu);
                                    // The table is sent again after each slot is filled, so the
                                    // last call carries every match for that table; a table with
                                    // no matches is never sent.
                                    rtscaleTransferHotkey(plu_rj, 0);
                                }
                            }

                            //85-168数据
                            plu_rj = new int[84];
                            for (int ii = 0; ii < 84; ii++)
                            {
                                Tb_Shopsp rjItem = items.FirstOrDefault(t => t.rj == $"{ii + 84 + 1}");

                                if (rjItem != null)
                                {
                                    plu_rj[ii] = Convert.ToInt32(rjItem.plu);
                                    rtscaleTransferHotkey(plu_rj, 1);
                                }
                            }

                            //169-224数据
                            plu_rj = new int[84];
                            // Only 56 of the 84 slots are looked up for the third table, covering
                            // keys 169 to 224; the rest stay 0.
                            for (int ii = 0; ii < 56; ii++)
                            {
                                Tb_Shopsp rjItem = items.FirstOrDefault(t => t.rj == $"{ii + 168 + 1}");

                                if (rjItem != null)
                                {
                                    plu_rj[ii] = Convert.ToInt32(rjItem.plu);
                                    rtscaleTransferHotkey(plu_rj, 2);
                                }
                            }
                        }
                    }
                }

                if (ht.ContainsKey("export"))
                {
                    // All records collected across batches are written as one JSON text.
                    TextUtil.WriteToFile(pluTXT, JsonConvert.SerializeObject(allPlus, ""), true);
                    result.Success = true;
                    result.Data = pluTXT;
                    result.Message.Clear();
                    result.Message.Add("导出成功");
                    return result;
                }

                // Reached only after every batch succeeded, closing the connection opened above.
                rtscaleDisConnectEx(ips.ip);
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
            result.Message.Add("下传成功");
            return result;
        }
    }
}
