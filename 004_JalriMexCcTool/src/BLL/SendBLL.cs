/*
 * Pushes product and price data to three kinds of targets: an electronic shelf label (ESL)
 * service, price scales, and a remote scale-configuration service. Async picks pending rows from
 * tb_shopsp_esl and keeps the newest row per barcode. It sends them through HanshowEsl or
 * JalriMexEsl, then marks rows as done by copying them into tb_shopsp_esl_tmp. DeleteAsyncData
 * later removes every row found in that tmp table. Send loops over the scale list from the IP
 * config file and hands products to a brand-specific BLL, one scale at a time, under a
 * process-wide lock. GetConfig and SetConfig move the scale list between that file and the remote
 * service.
 */
using JalriMex.CcTool.DAL;
using JalriMex.CcTool.IBLL;
using JalriMex.CcTool.Model;
using JalriMex.CcTool.Model.Enums;
using JalriMex.CcTool.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace JalriMex.CcTool.BLL
{
    /// <summary>
    /// Uses DAL, Log, DoPost, GetKey, GetTimeStamp, the service URL fields and the shop and user
    /// ids, none of which are declared in this class.
    /// </summary>
    public class SendBLL : BaseBLL, ISendBLL
    {
        /// <summary>
        /// The field is static, so every SendBLL instance shares it. Calls to Send from any
        /// instance therefore run one after another.
        /// </summary>
        private static object _lock = new object();

        /// <summary>
        /// Counts failed product-page uploads in JalriMexEsl for this instance. Nothing here resets
        /// it on success. Once it reaches 5, the next JalriMexEsl call resets it and waits five
        /// minutes first.
        /// </summary>
        private int fail_count = 0;

        #region 同步门店价签系统
        /// <summary>
        /// 同步门店价签系统
        /// </summary>
        public BaseResult Async()
        {
            BaseResult result = new BaseResult();
            try
            {
                // Pending means present in tb_shopsp_esl but with no row of the same id in
                // tb_shopsp_esl_tmp yet.
                var list = DAL.QueryList<ThirdItem>("select * from tb_shopsp_esl a WHERE not exists (select 1 from tb_shopsp_esl_tmp c where c.id=a.id)").ToList();
                // This early return adds the message but skips the closing log line at the end of
                // the method.
                if (list.Count() <= 0)
                {
                    result.Success = false;
                    result.Message.Clear();
                    result.Message.Add("没有商品同步到价签系统");
                    return result;
                }
                // Keeps one row per barcode, the one with the latest rq_create. Example: barcode X
                // has row A created at 10:00 and row B at 11:00; B is sent and A goes to
                // deleteList.
                var sendList = list.GroupBy(x => x.barcode).Select(y => y.OrderByDescending(t => t.rq_create).FirstOrDefault());
                // sendList is a deferred query, so it is evaluated again for each Contains check.
                // Its elements are the same objects that are in list.
                var deleteList = list.Where(p => !sendList.Contains(p));
                if (deleteList != null && deleteList.Any())
                {
                    // Superseded rows are marked as done without being sent, all in one
                    // transaction, so later runs do not pick them up again. Single quotes are
                    // doubled so the id stays inside the SQL literal.
                    DAL.ExecTransaction((conn, tran) =>
                    {
                        foreach (var item in deleteList)
                        {
                            conn.Execute("insert into tb_shopsp_esl_tmp select * from tb_shopsp_esl where id not in (select id from tb_shopsp_esl_tmp) and id='" + item.id?.Replace("'", "''") + "'", tran);
                        }
                    });
                }
                list = sendList.ToList();
                if (list.Count() <= 0)
                {
                    result.Success = false;
                    result.Message.Add("没有商品同步到价签系统");
                    Log.Info(result.Message.FirstOrDefault());
                    return result;
                }
                // The ids of the rows sent, taken before the send replaces them with barcodes.
                var ids = list.Select(t => t.id).ToList();

                // BRAND picks the target label system. Any value other than HANSHOWESL routes to
                // JalriMexEsl.
                if (BaseUtil.ini.GetValue("ESLSETTING", "BRAND") == "HANSHOWESL")
                {
                    // HanshowEsl only reads the items, while JalriMexEsl rewrites their fields in
                    // place before uploading.
                    result = HanshowEsl(list);
                }
                else
                {
                    result = JalriMexEsl(list);
                }

                // On failure nothing is marked here. With JalriMexEsl, pages that uploaded before
                // the failing page are already marked by that method.
                if (!result.Success)
                {
                    return result;
                }
                // This runs only after a successful send. It marks the rows sent; rows queued since
                // the query above stay pending for the next run.
                DAL.ExecTransaction((conn, tran) =>
                {
                    foreach (var id in ids)
                    {
                        // The "not in" guard makes the insert a no-op for ids that JalriMexEsl
                        // already marked page by page, so no row is copied twice.
                        conn.Execute("insert into tb_shopsp_esl_tmp select * from tb_shopsp_esl where id not in (select id from tb_shopsp_esl_tmp) and id=@id", new Dictionary<string, object> { { "id", id } }, tran);
                    }
                });
                // Drops any messages from the send step and reports only the number of rows sent.
                result.Message.Clear();
                result.Message.Add(string.Format("同步电子价签系统成功{0}条", list.Count()));
            }
            catch (Exception ex)
            {
                // Any exception, from the query, the send or the marking, turns into a failed
                // result carrying the exception text.
                result.Success = false;
                result.Message.Clear();
                result.Message.Add(ex.Message);
                Log.Info("同步数据到电子价签系统异常错误=>Exception=>" + ex.Message);
            }
            Log.Info("同步数据到电子价签系统结束");
            return result;
        }



        #endregion

        #region 验签
        /// <summary>
        /// 验签
        /// </summary>
        /// <returns></returns>
        public BaseResult Check()
        {
            // Signature check is delegated to GetKey. Its Data carries the AppIdModel that
            // JalriMexEsl uses for signing.
            return GetKey();
        }
        #endregion

        #region 同步门店
        /// <summary>
        /// 同步门店
        /// </summary>
        /// <returns></returns>
        public BaseResult CheckShop(AppIdModel obj)
        {
            // Same call that JalriMexEsl makes before uploading products, which may update ESLSHOP
            // in the ini file.
            return SyncShop(obj);
        }

        #endregion

        #region 服务检查
        /// <summary>
        /// 服务检查
        /// </summary>
        /// <returns></returns>
        public BaseResult CheckService()
        {
            BaseResult result = new BaseResult();
            try
            {
                string appid = BaseUtil.ini.GetValue("ESLSETTING", "APPID");
                string appsecret = BaseUtil.ini.GetValue("ESLSETTING", "APPSECRET");
                string storescode = BaseUtil.ini.GetValue("ESLSETTING", "STORESCODE");
                // The device serial is an MD5 of the inherited mac value plus a fixed suffix, so
                // the same machine always sends the same value.
                var devicesn = EncryptUtil.Md5(mac + "LOCAL_SERVICE");
                Dictionary<string, string> parameters = new Dictionary<string, string> { { "appid", appid }, { "id_shop", storescode }, { "devicesn", devicesn }, { "ts", GetTimeStamp() } };
                // The signature covers appid, id_shop, devicesn and ts, and is computed before
                // "sign" itself is added.
                parameters.Add("sign", SignUtil.SignRequest(parameters, appsecret));
                WebUtils webUtils = new WebUtils();
                // The request timeout is 60000 ms, one minute.
                var resultModel = webUtils.DoPost(Url + ApiUrl.MQTTService_CheckService, parameters, 60000);
                if (string.IsNullOrEmpty(resultModel))
                {
                    // An empty reply is turned into an exception so it ends in the same catch
                    // block as network and parse errors.
                    throw new Exception("");
                }
                var bresult = JsonConvert.DeserializeObject<ServiceResult>(resultModel);
                // The call counts as successful only when the service state is Done. The service's
                // Data and message are passed through unchanged.
                result.Success = bresult.State == ServiceState.Done;
                result.Data = bresult.Data;
                result.Message.Add(bresult.Message);
            }
            catch (Exception) //服务检查稳定性不要直接倒退客户端
            {
                // Every failure, whatever its cause, is reported with the same fixed message about
                // store service permission.
                result.Success = false;
                result.Message.Clear();
                result.Message.Add("该门店未开启服务权限，请联系经销商！");
                return result;
            }
            return result;

        }
        #endregion

        #region CySoft电子价签
        /// <summary>
        /// JalriMex
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns> 
        private BaseResult JalriMexEsl(List<ThirdItem> list)
        {
            // Reset first, then block the calling thread for 300000 ms, five minutes, before
            // trying again.
            if (fail_count >= 5)
            {
                fail_count = 0;
                Thread.Sleep(300000);
            }
            Log.Info("开始获取电子价签系统签名");
            // GetKey must succeed and return an AppIdModel. Its AppID and AppSecret sign both the
            // shop request and the product requests.
            BaseResult result = GetKey();
            if (!result.Success || result.Data == null)
            {
                return result;
            }

            AppIdModel obj = result.Data as AppIdModel;
            if (obj == null)
            {
                return result;
            }

            // SyncShop has to run before ESLSHOP is read below, because it may rewrite that ini
            // value with the store code returned by the service.
            result = SyncShop(obj);
            if (!result.Success)
            {
                return result;
            }
            string eslshop = BaseUtil.ini.GetValue("ESLSETTING", "ESLSHOP");
            string reportip = BaseUtil.ini.GetValue("REMEMBER", "IP");
            string reportmac = BaseUtil.ini.GetValue("REMEMBER", "MAC");
            string reportiplocal = BaseUtil.ini.GetValue("REMEMBER", "IPLOCAL");
            // When MQTT is set to "1", every item is flagged with flag_nosyncprice = 1.
            bool flag_nosyncprice = BaseUtil.ini.GetValue("ESLSETTING", "MQTT") == "1";
            var ids = list.Select(t => t.id).ToList();

            foreach (var item in list)
            {
                // A promotion price equal to the retail price is sent as 0. Example: dj_ls 5.00
                // and dj_cx 5.00 makes dj_cx 0.
                if (item.dj_ls == item.dj_cx)
                {
                    item.dj_cx = 0M;
                }
                // id is overwritten with the barcode. The later per-page tmp insert matches
                // tb_shopsp_esl rows by the original row ids, kept in ids above.
                item.id = item.barcode;
                // With NullValueHandling.Ignore below, id_sp and any other null fields are left
                // out of the JSON.
                item.id_sp = null;
                item.id_shop = eslshop;
                item.ip = reportip;
                item.mac = reportmac;
                item.ip_local = reportiplocal;
                item.flag_nosyncprice = flag_nosyncprice ? 1 : 0;
                item.flag_source = 4;
            }
            int pageSize = 0; int pageCount;
            // An unreadable value, or one of zero or less, falls back to 200 items per page.
            int.TryParse(BaseUtil.ini.GetValue("REMEMBER", "ESLSPPAGESIZE"), out pageSize);
            if (pageSize <= 0)
            {
                pageSize = 200;
            }
            // Rounds up. Example: 450 items at 200 per page gives 3 pages of 200, 200 and 50.
            pageCount = (int)Math.Ceiling((decimal)list.Count() / pageSize);
            for (int i = 0; i < pageCount; i++)
            {
                // Deferred Skip/Take: it is enumerated again for the log count, but list does not
                // change in between.
                var listLimit = list.Skip(i * pageSize).Take(pageSize);
                Dictionary<string, string> paramDict = new Dictionary<string, string>();
                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings()
                {
                    NullValueHandling =  Newtonsoft.Json.NullValueHandling.Ignore,
                    DateFormatString = "yyyy-MM-dd HH:mm:ss",
                };
                string items = Newtonsoft.Json.JsonConvert.SerializeObject(listLimit, settings);
                Log.Info(string.Format("开始上传商品信息，共{0}条", listLimit.Count()));
                paramDict.Add("appid", obj.AppID);
                paramDict.Add("data", items);
                paramDict.Add("ts", GetTimeStamp());
                // The signature covers appid, data and ts, and is computed before "sign" is added.
                paramDict.Add("sign", SignUtil.SignRequest(paramDict, obj.AppSecret));
                result = DoPost(Url + ApiUrl.ThirdService_SyncShopSp, paramDict, false);
                // A failed page increments fail_count and stops the loop. Pages already uploaded
                // stay marked in tb_shopsp_esl_tmp.
                if (!result.Success)
                {
                    fail_count++;
                    result.Message.Clear();
                    result.Message.Add("同步商品信息失败");
                    return result;
                }
                // ids keeps the same order as list, so the same Skip and Take over ids selects the
                // original row ids of the page just uploaded.
                DAL.ExecTransaction((conn, tran) =>
                {
                    foreach (var id in ids.Skip(i * pageSize).Take(pageSize))
                    {
                        conn.Execute("insert into tb_shopsp_esl_tmp select * from tb_shopsp_esl where id not in (select id from tb_shopsp_esl_tmp) and id='" + id?.Replace("'", "''") + "'", tran);
                    }
                });
            }
            // Returns the last page's result. With an empty list there are no pages, so the
            // SyncShop result is returned.
            return result;
        }
        #endregion

        #region 同步门店信息
        /// <summary>
        /// 同步门店信息
        /// </summary>
        /// <returns></returns>
        protected BaseResult SyncShop(AppIdModel obj)
        {
            Log.Info("开始上传门店信息");
            // STORESCODE is the local store code. It is sent as the shop's id, bm and mc.
            string id_shop = BaseUtil.ini.GetValue("ESLSETTING", "STORESCODE");
            Dictionary<string, string> paramDict = new Dictionary<string, string>();

            // Sends a single shop. An empty store code gives flag_master 1 with empty id and bm;
            // otherwise flag_master is 0.
            string items = JsonConvert.SerializeObject(new List<ThirdShop>
            {
                new ThirdShop() {flag_master = string.IsNullOrEmpty(id_shop)?1:0, flag_state = 1, mc = id_shop,id = string.IsNullOrEmpty(id_shop)?"":id_shop, bm = string.IsNullOrEmpty(id_shop)?"":id_shop}
            });
            paramDict.Add("appid", obj.AppID);
            paramDict.Add("data", items);
            paramDict.Add("ts", GetTimeStamp());
            paramDict.Add("sign", SignUtil.SignRequest(paramDict, obj.AppSecret));
            BaseResult result = DoPost(Url + ApiUrl.ThirdService_SyncShop, paramDict, false);
            if (!result.Success)
            {
                result.Message.Clear();
                result.Message.Add("同步门店信息失败");
                return result;
            }
            // When the reply has no Data, ESLSHOP is left as it is and the value from an earlier
            // run is used.
            if (result.Data != null)
            {
                try
                {
                    var model = new
                    {
                        bm_master = ""
                    };
                    // The anonymous object only serves as a template, so only bm_master is read
                    // from the reply.
                    model = JsonConvert.DeserializeAnonymousType(result.Data?.ToString() ?? "", model);
                    if (!string.IsNullOrEmpty(model.bm_master))
                    {
                        id_shop = model.bm_master;
                    }
                    // Written whether or not bm_master was present. Without it, ESLSHOP is set to
                    // STORESCODE, which may be empty.
                    BaseUtil.ini.SetValue("ESLSETTING", "ESLSHOP", id_shop);
                }
                catch (Exception ex)
                {
                    // Only the message is replaced here. Success keeps the value set by DoPost.
                    result.Message.Clear();
                    result.Message.Add("获取门店编码失败");
                    Log.Info(result.Message.FirstOrDefault() + "=>Exception=>" + ex.Message);
                    return result;
                }
            }
            return result;
        }
        #endregion

        #region 汉朔电子价签
        /// <summary>
        /// 汉朔电子价签
        /// </summary>
        /// <param name="listMax"></param>
        /// <returns></returns>
        private BaseResult HanshowEsl(List<ThirdItem> listMax)
        {
            BaseResult result = new BaseResult();
            try
            {
                string url = BaseUtil.ini.GetValue("ESLSETTING", "DOMAIN");
                string customerStoreCode = BaseUtil.ini.GetValue("ESLSETTING", "USERCODE");
                string storeCode = BaseUtil.ini.GetValue("ESLSETTING", "STORESCODE");
                string certificate = BaseUtil.ini.GetValue("ESLSETTING", "CERTIFICATE");
                string password = BaseUtil.ini.GetValue("ESLSETTING", "PASSWORD");
                // The stored password is decrypted only when one is configured.
                if (!string.IsNullOrEmpty(password))
                {
                    password = EncryptUtil.MD5Decrypt(password);
                }
                // When the certificate file exists, the user code and store code are appended as
                // path segments, each unless the URL already contains it as a substring. Example:
                // DOMAIN base, USERCODE C1 and STORESCODE S9 give base/C1/S9.
                if (File.Exists(certificate))
                {
                    if (!url.Contains(customerStoreCode))
                    {
                        url += "/" + customerStoreCode;
                    }
                    if (!url.Contains(storeCode))
                    {
                        url += "/" + storeCode;
                    }
                }
                List<HanshowEslItem> list = new List<HanshowEslItem>();
                // Null prices become 0. flag_czfs == 1 selects weighed sale mode, otherwise
                // per-piece. Every item gets the same level-1 category code and name.
                foreach (var item in listMax)
                {
                    list.Add(new HanshowEslItem()
                    {
                        sku = item.barcode
                        ,
                        itemName = item.mc
                        ,
                        itemShortName = item.mc
                        ,
                        itemStatus = "1"
                        ,
                        price1 = item.dj_ls.GetValueOrDefault()
                        ,
                        price2 = item.dj_cx.GetValueOrDefault()
                        ,
                        price3 = item.dj_hy.GetValueOrDefault()
                        ,
                        saleMode = item.flag_czfs == 1 ? "称重" : "计件"
                        ,
                        brand = item.brand
                        ,
                        unit = item.dw
                        ,
                        grade = item.level

                        ,
                        level1CategoryCode = 1
                        ,
                        level1CategoryName = "示例商品"
                    });
                }
                int total = list.Count();
                int pageSize = 1000;
                // Integer ceiling division. Example: 2500 items give (2500 + 999) / 1000 = 3
                // batches.
                int pageCount = (total + pageSize - 1) / pageSize;
                for (int i = 0; i < pageCount; i++)
                {
                    var listLimit = list.Skip(i * pageSize).Take(pageSize).ToList();
                    // Each batch gets a new GUID as batchNo. batchSize is always "1000", whatever
                    // the real batch length.
                    var parms = new HanshowEslModel()
                    {
                        storeCode = storeCode
                        ,
                        customerStoreCode = customerStoreCode
                        ,
                        batchNo = Guid.NewGuid().ToString()
                        ,
                        batchSize = "1000"
                        ,
                        items = listLimit
                    };
                    string paraStr = JsonConvert.SerializeObject(parms);
                    Log.Info("请求报文：" + url);
                    string entityStr = string.Empty;
                    // With a certificate file the request goes through the certificate-based call
                    // using the decrypted password; otherwise it is a plain Post.
                    if (File.Exists(certificate))
                    {
                        entityStr = HttpUtil.HttpWebRequestWithCertificate(url, paraStr, certificate, password);
                    }
                    else
                    {
                        entityStr = HttpUtil.Post(url, paraStr);
                    }
                    Log.Info("返回报文：" + entityStr);
                    // Each batch is judged by its own reply: an empty reply (no answer) or a
                    // resultCode other than 1001 fails it, and the batches after it are not sent.
                    result = new BaseResult();
                    if (!string.IsNullOrEmpty(entityStr))
                    {
                        HanshowResult hanshowResult = JsonConvert.DeserializeObject<HanshowResult>(entityStr);
                        result.Success = hanshowResult.resultCode == 1001;
                        result.Message.Clear();
                        result.Message.Add(hanshowResult.message);
                    }
                    if (!result.Success)
                    {
                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from config, the certificate call or reply parsing end here, prefixed
                // with the method name.
                result.Success = false;
                result.Message.Clear();
                result.Message.Add("HanshowEslBLL=>" + ex.Message);
            }
            return result;
        }
        #endregion 

        #region 下发
        /// <summary>
        /// 下发
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public BaseResult Send(List<Tb_Shopsp> items = null, List<Ts_IpAddress> ips = null, bool flag_group = false, string group_no = "", DataGridView dgv = null)
        {
            // items and ips are optional; missing ones are loaded from tb_shopsp_cc and from the
            // IP config file.
            BaseResult result = new BaseResult();
            List<Ts_IpAddress> resList = new List<Ts_IpAddress>();
            // The whole send runs under the static lock, so concurrent callers wait until the
            // current send finishes.
            lock (_lock)
            {
                try
                {
                    // Without items, both the products and the scale list are loaded. A missing
                    // source returns the empty default result with only a log line.
                    if (items == null || !items.Any())
                    {
                        items = DAL.QueryList<Tb_Shopsp>("select * from tb_shopsp_cc").ToList();
                        if (items == null || !items.Any())
                        {
                            Log.Info("没有数据需要下传");
                            return result;
                        }
                        if (!File.Exists(DirUtil.IPConfig))
                        {
                            Log.Info("没有配置IP地址");
                            return result;
                        }
                        ips = JsonConvert.DeserializeObject<List<Ts_IpAddress>>(TextUtil.ReadToFile(DirUtil.IPConfig));
                        if (ips == null || !ips.Any())
                        {
                            Log.Info("没有配置IP地址");
                            return result;
                        }
                    }
                    // Covers callers that pass items but no scale list.
                    if (ips == null || !ips.Any())
                    {
                        if (!File.Exists(DirUtil.IPConfig))
                        {
                            Log.Info("没有配置IP地址");
                            return result;
                        }
                        ips = JsonConvert.DeserializeObject<List<Ts_IpAddress>>(TextUtil.ReadToFile(DirUtil.IPConfig));
                        if (ips == null || !ips.Any())
                        {
                            Log.Info("没有配置IP地址");
                            return result;
                        }
                    }
                    // Tracks the position of the current entry in ips, which is used as the grid
                    // row to update.
                    int index = -1;
                    foreach (var item in ips)
                    {
                        // A copy of every entry, checked or not, goes into resList. The copy
                        // collects progress text and the success flag that are returned in Data.
                        var resModel = EntityUtil.Mapper<Ts_IpAddress, Ts_IpAddress>(item);
                        resList.Add(resModel);
                        index++;
                        // Only checked entries are sent; the others are copied and skipped.
                        if (item.check)
                        {
                            // Each validation failure returns at once, so later scales are not
                            // sent and Data is not set.
                            if (string.IsNullOrEmpty(item.ip))
                            {
                                result.Message.Add("地址不能为空");
                                return result;
                            }
                            if (!VerifyUtil.CheckIPValid(item.ip))
                            {
                                result.Message.Add("地址不合法");
                                return result;
                            }
                            if (string.IsNullOrEmpty(item.bm_dzc))
                            {
                                result.Message.Add("请选择品牌");
                                return result;
                            }


                            // Creates the brand-specific scale BLL named by bm_dzc; null means no
                            // such brand implementation exists.
                            IScaleModelBaseBLL obj = System.Windows.Forms.Utility.ReflectUtil.Create<IScaleModelBaseBLL>(item.bm_dzc, "ScaleModel", "BLL");

                            if (obj == null)
                            {
                                result.Message.Add("未开通此品牌");
                                return result;
                            }
                            Hashtable param = new Hashtable();
                            param.Add("ips", item);
                            // In group mode, an entry without a group gets the products of
                            // group_no. An entry whose group is group_no gets only the checked
                            // products of that group. Any other entry gets the products of its own
                            // group, so group_no "01" with bm_zh "02" sends spzh "02".
                            if (flag_group)
                            {
                                List<Tb_Shopsp> resitems;
                                if (string.IsNullOrEmpty(item.bm_zh))
                                {
                                    resitems = items.Where(t => t.spzh == group_no).ToList();
                                }
                                else if (!string.IsNullOrEmpty(item.bm_zh) && item.bm_zh == group_no)
                                {
                                    resitems = items.Where(t => t.spzh == group_no && t.check == true).ToList();
                                }
                                else
                                {
                                    resitems = items.Where(t => t.spzh == item.bm_zh).ToList();
                                }
                                // An empty product set for one scale stops the whole send.
                                if (!resitems.Any())
                                {
                                    result.Message.Add("当前组未选择商品");
                                    return result;
                                }
                                param.Add("items", resitems);
                            }
                            else
                            {
                                param.Add("items", items);
                            }
                            // Progress messages are stored on the copy and written to the grid row
                            // through Invoke. Any error while reporting is swallowed so it cannot
                            // stop the send.
                            obj.MessageChange += (message) =>
                            {
                                try
                                {
                                    resModel.info = message;
                                    dgv?.Invoke(new Action(() =>
                                    {
                                        dgv.Rows[index].Cells["info"].Value = message;
                                    }));
                                }
                                catch { }
                            };
                            Log.Info("下发秤号=>" + JsonConvert.SerializeObject(param["ips"]));
                            // result is overwritten for each scale, so it reflects the last scale
                            // sent. Each scale's own outcome is kept in resModel.success.
                            result = obj.Send(param);
                            resModel.success = result.Success;
                            // Waits 500 ms between scales.
                            Thread.Sleep(500);
                        }
                    }
                }
                catch (Exception ex)
                {
                    result.Success = false;
                    result.Message.Clear();
                    result.Message.Add(ex.Message);
                }
            }
            // Reached only after the loop finishes or after an exception. Early returns inside the
            // lock leave Data unset.
            result.Data = resList;
            return result;
        }
        #endregion

        #region 获取秤具配置
        /// <summary>
        /// 获取秤具配置(没有配置返回为null)
        /// </summary>
        /// <returns></returns>
        public BaseResult GetConfig()
        {
            BaseResult result = new BaseResult();
            try
            {
                // Requests page 0 with a page size of 99999 so the whole list arrives at once. It
                // is signed with Global.SignKey.
                Dictionary<string, string> parameters = new Dictionary<string, string> { { "id_masteruser", id_masteruser }, { "id_shop", id_shop }, { "page", "0" }, { "pageSize", "99999" }, { "state", "" }, { "mc", "" }, { "id", "" } };
                parameters.Add("sign", SignUtil.SignRequest(parameters, Global.SignKey));
                result = DoPost(busin_url + ApiUrl.ScaleManagerService_List, parameters);
                if (result.Success)
                {
                    // The reply Data is a page object whose own Data holds the config list.
                    // result.Data becomes that list, including inactive entries.
                    var page = JsonConvert.DeserializeObject<PageData>(result.Data?.ToString() ?? "");
                    var list = JsonConvert.DeserializeObject<List<ScaleConfig>>(page.Data?.ToString() ?? "");
                    result.Data = list;
                    List<Ts_IpAddress> resList = new List<Ts_IpAddress>();
                    foreach (var item in list)
                    {
                        // Only active scales (flag_state 1) are turned into local entries.
                        if (item.flag_state == 1)
                        {
                            ScaleModel brand = ScaleModel.CY;
                            // Falls back to CY if the cast of brand_val throws.
                            try
                            {
                                brand = (ScaleModel)item.brand_val;
                            }
                            catch (Exception)
                            {
                            }
                            List<Ts_IpAddress> ips = new List<Ts_IpAddress>();
                            // The local file is read again for every active scale. It supplies the
                            // local settings to keep.
                            if (File.Exists(DirUtil.IPConfig))
                            {
                                ips = JsonConvert.DeserializeObject<List<Ts_IpAddress>>(TextUtil.ReadToFile(DirUtil.IPConfig));
                            }
                            // Defaults for a new entry: checked, group "01", and xcrj off.
                            var model = new Ts_IpAddress
                            {
                                xh = item.rownumber,
                                check = true,
                                bm_zh = "01",
                                mc_zh = "01",
                                bm_dzc = brand.ToString(),
                                mc_dzc = item.mc_brand,
                                bm_type = item.brand_type_val,
                                mc_type = item.brand_type_val,
                                name = item.mc,
                                ip = item.ip_address,
                                port = item.port_val,
                                xcrj = false,
                                info = "",
                                id = item.id,
                            };
                            // Deleted scales are also left out of the local list.
                            if (item.flag_state == 1 && item.flag_delete != 1)
                            {
                                // A local entry with the same xh keeps its own checked state,
                                // group and xcrj setting instead of the defaults.
                                var local = ips.FirstOrDefault(t => t.xh == model.xh);
                                if (local != null)
                                {
                                    model.check = local.check;
                                    model.bm_zh = local.bm_zh;
                                    model.mc_zh = local.mc_zh;
                                    model.xcrj = local.xcrj;
                                }
                                resList.Add(model);
                            }
                        }
                    }

                    // Stores the identity_code of the first config, or null when the list is
                    // empty, for SetConfig to send back.
                    BaseUtil.ini.SetValue("PRODUCT", "DZCBS", list.FirstOrDefault()?.identity_code);
                    // Replaces the IP config file with the merged list. Entries missing from the
                    // service response disappear locally.
                    TextUtil.WriteToFile(DirUtil.IPConfig, JsonConvert.SerializeObject(resList), true);
                }
                // A failed request returns DoPost's result and leaves the local file unchanged.
                return result;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.Message.Clear();
                result.Message.Add(ex.Message);
            }
            return result;
        }
        #endregion

        #region 保存秤具配置
        /// <summary>
        /// 保存秤具配置
        /// </summary>
        public BaseResult SetConfig()
        {
            BaseResult result = new BaseResult();
            // DZCBS is the identity code saved by GetConfig.
            string identity_code = BaseUtil.ini.GetValue("PRODUCT", "DZCBS");
            try
            {
                if (!File.Exists(DirUtil.IPConfig))
                {
                    result.Success = false;
                    result.Message.Add("暂无数据上传");
                    return result;
                }

                var txt = TextUtil.ReadToFile(DirUtil.IPConfig);
                var list = JsonConvert.DeserializeObject<List<Ts_IpAddress>>(txt);
                var scales = new List<ScaleConfig>();
                foreach (var item in list)
                {
                    // An unknown bm_dzc makes Enum.Parse throw, which fails the whole upload.
                    var brand = (ScaleModel)Enum.Parse(typeof(ScaleModel), item.bm_dzc);
                    var scalemodel = new ScaleConfig
                    {
                        id = string.IsNullOrEmpty(item.id) ? Guid.NewGuid().ToString() : item.id,
                        mc = item.name,
                        brand_val = (int)brand,
                        brand_type_val = item.bm_type,
                        ip_address = item.ip,
                        identity_code = identity_code,
                        port_val = string.IsNullOrEmpty(item.port) ? "3001" : item.port,
                        id_masteruser = id_masteruser,
                        id_shop = id_shop,
                        plu_val = 1,
                        rq_create = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    };
                    scales.Add(scalemodel);
                }

                string items = JsonConvert.SerializeObject(scales);
                Dictionary<string, string> parameters = new Dictionary<string, string> { { "id_masteruser", id_masteruser }, { "id_shop", id_shop }, { "id_user", id_user }, { "json_param", items } };
                parameters.Add("sign", SignUtil.SignRequest(parameters, Global.SignKey));
                result = DoPost(busin_url + ApiUrl.ScaleManagerService_AddOrEdit, parameters);
                if (result.Success)
                {
                    // After a successful upload the list is fetched again, so the local file picks
                    // up the stored ids. GetConfig's own result is ignored.
                    GetConfig();
                }
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.Message.Clear();
                result.Message.Add(ex.Message);
            }
            return result;
        }
        #endregion

        #region 删除同步到门店门店的数据
        /// <summary>
        /// 删除同步到门店门店的数据
        /// </summary>
        /// <returns></returns>
        public BaseResult DeleteAsyncData()
        {
            BaseResult result = new BaseResult();
            try
            {
                // Runs in one transaction: rows that have a copy in the tmp table are deleted from
                // tb_shopsp_esl, then the tmp table is emptied. Pending rows are kept.
                DAL.ExecTransaction((conn, tran) =>
                {
                    conn.Execute("delete from tb_shopsp_esl where exists (select 1 from tb_shopsp_esl_tmp c where c.id=tb_shopsp_esl.id)", tran);
                    conn.Execute("delete from tb_shopsp_esl_tmp", tran);
                });
                result.Success = true;
                result.Message.Clear();
                result.Message.Add("删除同步价签完成数据成功");
            }
            catch (Exception)
            {
                // Any failure rolls into the same fixed message, and the exception text is not
                // kept.
                result.Success = false;
                result.Message.Clear();
                result.Message.Add("删除同步价签完成数据失败");
            }
            return result;
        }

        #endregion
    }
}
