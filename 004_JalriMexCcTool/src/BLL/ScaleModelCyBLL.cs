/*
 * Sends a product list to a networked scale over UDP. Send reads the target address and items from
 * the hashtable, and with an "export" key it only writes the items as JSON to a temp file.
 * Otherwise it pings the scale, listens on port 5001 and sends a probe item. It then waits one
 * second for a reply whose Success flag sets the connected flag shared with the receive handler.
 * When connected, it removes duplicate and incomplete items, adjusts prices, sends each item as
 * JSON while reporting progress through MessageChange, and finishes with an empty item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using JalriMex.CcTool.IBLL;
using JalriMex.CcTool.Model;
using JalriMex.CcTool.Model.Enums;
using JalriMex.CcTool.Utility;

namespace JalriMex.CcTool.BLL
{
    public class ScaleModelCyBLL : BaseBLL, IScaleModelBaseBLL
    {
        /// <summary>
        /// Send raises this without a null check, including inside its own catch, so a subscriber
        /// must be attached before calling Send.
        /// </summary>
        public event MessagedHandle MessageChange;

        public BaseResult Send(Hashtable ht)
        {
            var baseResult = new BaseResult
            {
                Success = false,
                Message = new List<string> { "下传失败" }
            };

            try
            {
                var ips = (Ts_IpAddress)ht["ips"];
                var list = EntityUtil.Mapper<Tb_Shopsp, Tb_Shopsp>((List<Tb_Shopsp>)ht["items"]);
                string barcodetype = BaseUtil.ini.GetValue("PRODUCT", "DZCBS");
                var dzc_bs = ht.Contains("dzc_bs") ? ht["dzc_bs"].ToString() : "";

                // Only the key's presence matters; its value is ignored and no network work is
                // done.
                if (ht.ContainsKey("export"))
                {
                    var txt = JsonConvert.SerializeObject(list);
                    var file = DirUtil.TempDir + "plu.txt";
                    TextUtil.WriteToFile(file, txt, true);
                    baseResult.Success = true;
                    baseResult.Data = file;
                    baseResult.Message.Clear();
                    baseResult.Message.Add("导出成功");
                    return baseResult;
                }

                // An unreachable ip returns the ping result itself, not baseResult.
                var res = this.PingIP(ips.ip);
                if (!res.Success)
                {
                    this.MessageChange(res.Message.FirstOrDefault());
                    return res;
                }

                var communicator = new NetworkCommunicator();
                var connected = false;

                // Each reply overwrites res and connected. Unparseable or null JSON becomes a
                // failure, so a bad later reply also stops the send loop below.
                communicator.OnUdpDataReceived += (evData, remoteEndPoint) =>
                {
                    res = JsonConvert.DeserializeObject<BaseResult>(CodingUtil.BytesToString(evData), false)
                          ?? new BaseResult
                          {
                              Success = false,
                              Message = new List<string> { "下传失败！" }
                          };

                    connected = res.Success;
                    Log.Info($"{remoteEndPoint.Address}{res.Message.FirstOrDefault()}");
                };

                communicator.OnErrorOccurred += (error) =>
                {
                    Log.Info($"{error ?? ""}");
                };

                // The probe item with id "1" is sent only to learn whether the scale answers.
                communicator.StartUdpListener(5001, ips.ip);
                communicator.SendUdpDataAsync(CodingUtil.StringToBytes(JsonConvert.SerializeObject(new Tb_Shopsp { id = "1" })));

                // The wait is a fixed one second. A reply arriving later leaves connected false,
                // and Send returns the initial "下传失败" result.
                Thread.Sleep(1000);
                if (!connected)
                {
                    Log.Info($"{ips.ip}连接不成功！");
                    return baseResult;
                }
                
                var succCount = 0;
                Log.Info("去掉重复编码或条码");
                // For each item i, later items are scanned backwards and removed if they share bm
                // or barcode with i or lack either. Walking j downwards keeps RemoveAt from
                // shifting entries not yet checked. For example, [A(bm1,bc1), B(bm1,bc2),
                // C(bm2,"")] leaves [A]. The first item is never removed, even if its fields are
                // empty.
                for (var i = 0; i < list.Count; i++)
                {
                    for (var j = list.Count - 1; j > i; j--)
                    {
                        if (list[i].bm == list[j].bm ||
                            list[i].barcode == list[j].barcode ||
                            string.IsNullOrEmpty(list[j].barcode) ||
                            string.IsNullOrEmpty(list[j].bm))
                        {
                            list.RemoveAt(j);
                        }
                    }
                }

                foreach (var sp in list)
                {
                    // An equal special price is cleared. A positive lower one becomes the retail
                    // price: dj_ls 10 and dj_tj 8 become dj_ls 8 and dj_tj 0. A higher special
                    // price is left as it is.
                    if (sp.dj_tj == sp.dj_ls)
                    {
                        sp.dj_tj = 0;
                    }
                    else if (sp.dj_tj > 0 && sp.dj_tj < sp.dj_ls)
                    {
                        sp.dj_ls = sp.dj_tj;
                        sp.dj_tj = 0;
                    }

                    // Skipped items are not counted, so succCount may never equal list.Count and
                    // the completion text is not shown.
                    if (string.IsNullOrEmpty(sp.mc))
                    {
                        MessageChange("商品名称不能为空！");
                        continue;
                    }

                    Log.Info($"正在下传商品：品名={sp.mc}、单价={sp.dj_ls}、单位={sp.dw}、称重方式={(sp.flag_czfs == 1 ? "称重" : "计件")}");

                    var data = CodingUtil.StringToBytes(JsonConvert.SerializeObject(sp));
                    try
                    {
                        // connected is changed only by the receive handler, so a failure reply
                        // during the loop ends it through the else branch.
                        if (connected)
                        {
                            communicator.SendUdpDataAsync(data);
                            succCount++;
                            var txt = $"正在下传第{succCount}个商品！";
                            if (succCount == list.Count)
                            {
                                txt = $"共{succCount}个商品下传完成！";
                            }

                            // The result reflects the last item sent, not a total.
                            baseResult.Success = true;
                            baseResult.Message.Clear();
                            baseResult.Message.Add(txt);
                            MessageChange(txt);
                        }
                        else
                        {
                            var mstxt = $"{ips.ip}连接不成功！";
                            baseResult.Success = false;
                            baseResult.Message.Clear();
                            baseResult.Message.Add(mstxt);
                            MessageChange(mstxt);
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                        MessageChange($"{ips.ip}连接不成功！" + ex.Message);
                        break;
                    }
                }

                if (connected)
                {
                    // The empty item follows the list and is sent only while the connection is
                    // still marked as up.
                    communicator.SendUdpDataAsync(CodingUtil.StringToBytes(JsonConvert.SerializeObject(new Tb_Shopsp())));
                }
            }
            catch (Exception ex)
            {
                Log.Info("Exception=>" + ex.Message);
                MessageChange(ex.Message);
                return baseResult;
            }

            return baseResult;
        }
    }
}
