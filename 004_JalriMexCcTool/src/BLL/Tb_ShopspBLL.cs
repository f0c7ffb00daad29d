/*
 * Keeps a local product table in step with incoming product batches, builds label records from
 * changed products, and answers product, category and bill queries. AddRang normalizes a batch and
 * stages it in tb_shopsp_cc_tmp. It then sorts the staged rows into changed-barcode, same-barcode
 * and brand-new products, updates or inserts them in tb_shopsp_cc, and passes the affected rows to
 * AddESL. Async and AddItems replace whole tables before loading. The query methods build SQL over
 * tb_shopsp with a promotion join that depends on id_shop, or post to remote services through
 * DoPost with id_masteruser and id_shop. Most public methods catch exceptions, log them and return
 * a failed BaseResult or an empty list instead of throwing.
 */
using JalriMex.PinYin;
using JalriMex.CcTool.DAL;
using JalriMex.CcTool.IBLL;
using JalriMex.CcTool.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using System.Windows.Forms.Utility;
using JalriMex.CcTool.Model.Enums;
using JalriMex.CcTool.Utility;
namespace JalriMex.CcTool.BLL
{
    /// <summary>
    /// Tb_ShopspBLL
    /// </summary>
    public class Tb_ShopspBLL : BaseBLL, ITb_ShopspBLL
    {
        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil; null comes back as null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// 批量添加
        /// </summary>
        /// <param name="list"></param>
        public void AddRang(List<Tb_Shopsp> list, bool update_price = true, bool only_update_fields = false)
        {
           // Collects rows whose id is the marker "mqtt". They are applied field by field further
           // down, and their presence ends the call before the staging merge.
           var listUpdateMqtt = new List<Tb_Shopsp>();
           list.ForEach(t => {
               // The null-conditional test still dereferences t on the next line, so list entries
               // are assumed non-null. A missing unit becomes "" so the unit test below has a
               // string to work with.
               if (String.IsNullOrEmpty(t?.dw)) {
                   t.dw = "";
                }
               // Any flag_czfs outside 0..2 counts as unspecified and is derived from the unit.
               // Values 0, 1 and 2 are kept as given.
               if (t.flag_czfs != 1 && t.flag_czfs != 2 && t.flag_czfs != 0) {//没有指定称重方式
                    string unit = Global.WeightUnit;
                    
                   // The test is a substring check of the unit inside Global.WeightUnit, and an
                   // empty unit is contained in every string. Example: dw null, flag_czfs 3 gives
                   // dw "", the Contains("") test is true, so flag_czfs becomes 1 (weighed) rather
                   // than 2.
                   if (!unit.ToLower().Contains( t?.dw?.ToLower()?.Trim() )) {
                       t.flag_czfs = 2;
                   } else {
                       t.flag_czfs = 1;
                   }
               }
               if (string.IsNullOrEmpty(t.zjm)) {
                   // The mnemonic code defaults to the first pinyin letters of the name. It is
                   // filled again after deduplication for rows that still lack it.
                   t.zjm = WordsHelper.GetFirstPinyin(t.mc);
               }

                // The display label follows flag_czfs: 1 gives "称重", 2 gives "计件", and 0 gives
                // "普通".
                t.mc_czfs = t.flag_czfs == 1 ? "称重" : (t.flag_czfs == 2 ? "计件" : "普通");

                #region 商品价格校验

                // A missing or non-positive stored price takes the current retail price, so the
                // second pass always finds a positive or equal dj_ls_old.
                if (t.dj_ls_old == null || t.dj_ls_old <= 0) {
                    t.dj_ls_old = t.dj_ls;
                }
                // Both prices go through Digit(2) here, before the second pass reads them.
                t.dj_ls = t.dj_ls.Digit(2);
                t.dj_ls_old = t.dj_ls_old.Digit(2);

                #endregion

           });
            // 过滤特价比零售价高及零售价无的问题
            list.ForEach(t => {
                // The special price falls back to dj_ls before dj_ls is replaced below. Example:
                // dj_ls 5, dj_ls_old 6, dj_tj 0 gives dj_tj 5 and then dj_ls 6.
                if (t.dj_tj <= 0) {
                    t.dj_tj = t.dj_ls;
                }
                if (t.dj_ls_old == null || t.dj_ls_old <= 0) {
                    t.dj_ls_old = t.dj_ls;
                } else {
                    // Whenever dj_ls_old is positive it overwrites dj_ls, so the retail price
                    // written to the database is the old-price field.
                    t.dj_ls = t.dj_ls_old??0;
                }
                if (t.id == "mqtt") {//mqtt更改的
                    listUpdateMqtt.Add(t);
                } else {
                    // Barcodes and codes shorter than five characters are left-padded with zeros,
                    // e.g. " 123 " becomes "00123". Rows marked mqtt skip this, so their barcode
                    // is matched exactly as received.
                    t.barcode = t.barcode?.Trim() ?? string.Empty;
                    if (t.barcode.Length < 5) {
                        t.barcode = t.barcode.PadLeft(5, '0');
                    }
                    t.bm = t.bm?.Trim() ?? string.Empty;
                    if (t.bm.Length < 5)
                    {
                        t.bm = t.bm.PadLeft(5, '0');
                    }
                }
            });
            //更新mqtt修改的商品
            this.DAL.ExecTransaction((conn, tran) => {
                // Each mqtt row is checked and updated on its own, matched by barcode in
                // tb_shopsp_cc. The update writes only price, unit, name, weighing mode, special
                // and member prices, promotion dates and rq_create.
                foreach (var item in listUpdateMqtt) {
                    //日期要新于本地保存的日期否则不保存
                    string rq_create = Convert.ToString(this.DAL.Get($"select rq_create from tb_shopsp_cc where barcode='{EscapeSql(item.barcode)}'"));
                    // The update applies only when the stored rq_create is empty or strictly older
                    // than the incoming one. Equal timestamps are skipped. Both values must parse
                    // with Convert.ToDateTime, or the exception leaves the transaction lambda.
                    if (!string.IsNullOrEmpty(rq_create) && Convert.ToDateTime(item.rq_create) <= Convert.ToDateTime(rq_create)) {
                        Log.Info("价签系统修改商品：本地商品日期较新不更新rq=" + rq_create + " barcode=" + item.barcode);
                        continue;
                    }
                    conn.Execute(string.Format("update tb_shopsp_cc set dj_ls = {0}, dw = '{1}' , mc = '{2}' , flag_czfs = {3}, dj_tj = {4}, dj_hy = {5}, rq_tj_b = '{6}',rq_tj_e = '{7}',rq_create = '{8}' where barcode='{9}'",
                        item.dj_ls, EscapeSql(item.dw), EscapeSql(item.mc), item.flag_czfs,item.dj_tj,item.dj_hy,EscapeSql(Convert.ToString(item.rq_tj_b)),EscapeSql(Convert.ToString(item.rq_tj_e)),EscapeSql(item.rq_create),EscapeSql(item.barcode)), tran);
                    Log.Info("价签系统修改商品：" + JsonConvert.SerializeObject(item, ""));
                }
            });

            // A batch with price-label (mqtt) rows ends here, applied or not, so an older mqtt row
            // never reaches the merge below and none of the non-mqtt records in the same batch are
            // merged. A batch that should do both has to be split into two calls.
            if (listUpdateMqtt.Any()) {
                return;
            }

            Log.Info("总商品记录数：" + list.Count);
            // ModelComparer decides which rows count as exact duplicates. The grouping below then
            // keeps one row per barcode, even among rows that differ.
            var listDistinct = list.Distinct(new ModelComparer()).ToList();//去除重复对象
            int countDistinct = listDistinct.Count();
            Log.Info($"重复条码记录数：{list.Count() - listDistinct.Count()}");
            //判断是否还有重复的记录，如果一个分组中有多条记录，只保留一条记录，其余记录移除
            var groupList = listDistinct.GroupBy(t => t.barcode).ToList();
            if (groupList.Count > 0) {
                foreach (var group in groupList) {
                    // The row kept per barcode is chosen in this order: active, undeleted and
                    // weighed; then active and undeleted; then undeleted with flag_state 0; then
                    // deleted; then simply the first. Example: a deleted row and an active piece
                    // row share a barcode, and the active piece row wins.
                    var model1 = group.FirstOrDefault(t => t.flag_delete == 0 && t.flag_state == 1 && t.flag_czfs == 1);
                    if (model1 == null) {
                        model1 = group.FirstOrDefault(t => t.flag_delete == 0 && t.flag_state == 1 && t.flag_czfs != 1);
                        if (model1 == null) {
                            model1 = group.FirstOrDefault(t => t.flag_delete == 0 && t.flag_state == 0);
                            if (model1 == null) {
                                model1 = group.FirstOrDefault(t => t.flag_delete == 1);
                                if (model1 == null) {
                                    model1 = group.FirstOrDefault();
                                }
                            }
                        }
                    }
                    if (model1 != null) {
                        // Every other member of the group is removed by equality with the kept
                        // row, so rows that compare equal to it stay in listDistinct.
                        foreach (var item in group.Where(t => !t.Equals(model1)).ToList()) {
                            listDistinct.Remove(item);
                        }
                    }
                }
            }

            // Records with an empty name are dropped after deduplication, so countDistinct counts the
            // deduplicated set and the log reports only the rows removed by this filter.
            listDistinct = listDistinct.Where(t=>!string.IsNullOrEmpty(t.mc)).ToList();
            if (countDistinct > listDistinct.Count) {
                Log.Info($"过滤商品名称为空的数据，共{countDistinct - listDistinct.Count}条");
            }

            Log.Info("新增商品临时表开始");
            // The rows are normalized again after deduplication because the staging table and the
            // later field comparison rely on trimmed text and filled defaults.
            foreach (var item in listDistinct) {
                item.mc = item.mc?.Trim()??"";
                if (String.IsNullOrEmpty(item.zjm)) {
                    item.zjm = WordsHelper.GetFirstPinyin(item.mc);
                }
                if (String.IsNullOrEmpty(item.dw)) {
                    // A unit left empty defaults to "千克" for weighed rows and "个" for all others.
                    // Because an empty unit already forced flag_czfs to 1 above, an unspecified
                    // row with no unit ends up with "千克".
                    if (item.flag_czfs == 1) {
                        item.dw = "千克";
                    } else {
                        item.dw = "个";
                    }
                }
                // A default rq_create only affects listDistinct. The mapped temp rows get their
                // rq_create overwritten with the same timestamp just below.
                if (String.IsNullOrEmpty(item.rq_create)) {
                    item.rq_create = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                }
               item.barcode = item.barcode?.Trim();
               item.bm = item.bm?.Trim();
               item.zjm = item.zjm?.Trim() ?? "";
               item.plu = item.plu?.Trim() ?? "";
               item.dw = item.dw?.Trim() ?? "";

                // New products get a fresh GUID id, and id_sp mirrors id when absent. The merge
                // below swaps both for the stored values when the product already exists.
                if (String.IsNullOrEmpty(item.id)) {
                    item.id = Guid.NewGuid().ToString();
                }
                if (String.IsNullOrEmpty(item.id_sp)) {
                    item.id_sp = item.id;
                }
            }

            //插入商品临时表
            var listTmp = EntityUtil.Mapper<Tb_Shopsp_Tmp, Tb_Shopsp>(listDistinct);

            {
                string sd = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                foreach(var v in listTmp)
                {
                    v.rq_create = sd;
                }
            }

            int res = 0;
            // Clearing and refilling the staging table in one transaction means the three SQL
            // classifications below see only this batch. BatchInsert writes in chunks of 500 rows
            // and returns the count logged next.
            this.DAL.ExecTransaction((conn, tran) => {
                conn.Execute("delete from tb_shopsp_cc_tmp",tran);
                res=conn.BatchInsert(listTmp,500,tran);
            });
            Log.Info($"新增商品临时表结束，共{res}条");
            //查询修改的商品，将数据更新到总商品表
            var listNeedUpdate = new List<Tb_Shopsp>();
            // Selects staged rows whose id already exists but whose barcode does not, that is,
            // products whose barcode changed. This set and the next one never overlap, because one
            // requires the barcode to be absent and the other requires it to be present.
            var listCC1 = this.DAL.QueryList<Tb_Shopsp_Tmp>("select * from tb_shopsp_cc_tmp where id in (select id from tb_shopsp_cc) and barcode not in (select barcode from tb_shopsp_cc);").ToList();
            if (listCC1.Count > 0) {
                // The whole product table is loaded once and searched in memory, matching by id
                // here and by barcode in the second pass.
                var listCC = this.DAL.QueryList<Tb_Shopsp>();
                foreach (var item in EntityUtil.Mapper<Tb_Shopsp, Tb_Shopsp_Tmp>(listCC1)) {
                    var m1 = listDistinct.FirstOrDefault(t => t.id == item.id);
                    var m2 = listCC.FirstOrDefault(t => t.id == item.id);
                    if (m1 != null && m2 != null)
                    {
                        m1.id = m2.id;
                        // The stored id and id_sp are kept, so the update targets the existing
                        // record instead of the generated GUID.
                        m1.id_sp = m2.id_sp;//不播种id值
                        // With update_price false, the stored retail, old and special prices
                        // replace the incoming ones before either update path uses them.
                        if (!update_price)
                        {
                            m1.dj_ls = m2.dj_ls;
                            m1.dj_ls_old = m2.dj_ls_old;
                            m1.dj_tj = m2.dj_tj;
                        }

                        // In this mode a mapped copy of the stored record is updated with only
                        // nine incoming fields: name, code, barcode, retail and special price,
                        // PLU, shelf life, unit and weighing mode. All other stored columns stay
                        // as they are.
                        if (only_update_fields)
                        {
                            var cm = EntityUtil.Mapper<Tb_Shopsp, Tb_Shopsp>(m2);
                            cm.mc = m1.mc;
                            cm.bm = m1.bm;
                            cm.barcode = m1.barcode;
                            cm.dj_ls = m1.dj_ls;
                            cm.dj_tj = m1.dj_tj;
                            cm.plu = m1.plu;
                            cm.yxq = m1.yxq;
                            cm.dw = m1.dw;
                            cm.flag_czfs = m1.flag_czfs;
                            listNeedUpdate.Add(cm);
                        }
                        else
                        {
                            // Changed-barcode rows are always updated, with no field comparison as
                            // in the second pass.
                            listNeedUpdate.Add(m1);
                        }
                        
                    }
                }
            }

            // Selects staged rows whose barcode already exists, and matches them to incoming and
            // stored rows by barcode.
            var listCC2 = this.DAL.QueryList<Tb_Shopsp_Tmp>("select * from tb_shopsp_cc_tmp where barcode in (select barcode from tb_shopsp_cc);").ToList();
            if (listCC2.Count > 0) {
                var listCC = this.DAL.QueryList<Tb_Shopsp>();
                foreach (var item in EntityUtil.Mapper<Tb_Shopsp, Tb_Shopsp_Tmp>(listCC2)) {
                    var m1 = listDistinct.FirstOrDefault(t => t.barcode == item.barcode);
                    var m2 = listCC.FirstOrDefault(t => t.barcode == item.barcode);
                    if (m1 != null && m2 != null)
                    {
                        m1.id = m2.id;
                        m1.id_sp = m2.id_sp;//不播种id值
                        if (!update_price)
                        {
                            m1.dj_ls = m2.dj_ls;
                            m1.dj_ls_old = m2.dj_ls_old;
                            m1.dj_tj = m2.dj_tj;
                        }               
                        // An empty incoming label code inherits the stored one, so an update never
                        // blanks it.
                        if (String.IsNullOrEmpty(m1.lablecode)) {
                            m1.lablecode = m2.lablecode;
                        }
                        // A row is queued only when at least one of these fields differs from the
                        // stored record. rq_create and lablecode are not compared, so a change to
                        // either alone is not written.
                        if (m1.mc != m2.mc || m1.dj_ls != m2.dj_ls || m1.dw != m2.dw || m1.flag_delete != m2.flag_delete || m1.flag_state != m2.flag_state || m1.dj_tj != m2.dj_tj || m1.dj_hy != m2.dj_hy || m1.gg != m2.gg || m1.cd != m2.cd || m1.flag_czfs != m2.flag_czfs || m1.barcode != m2.barcode || m1.bm != m2.bm || m1.zjm != m2.zjm || m1.bz != m2.bz || m1.brand != m2.brand || m1.rj != m2.rj || m1.plu != m2.plu || m1.rq_tj_b != m2.rq_tj_b || m1.rq_tj_e != m2.rq_tj_e || m1.bm_gys != m2.bm_gys || m1.bm_gz != m2.bm_gz || m1.cx_time_b != m2.cx_time_b || m1.cx_time_e != m2.cx_time_e || m1.yxq != m2.yxq) {
                            if (only_update_fields)
                            {
                                var cm = EntityUtil.Mapper<Tb_Shopsp, Tb_Shopsp>(m2);
                                cm.mc = m1.mc;
                                cm.bm = m1.bm;
                                cm.barcode = m1.barcode;
                                cm.dj_ls = m1.dj_ls;
                                cm.dj_tj = m1.dj_tj;
                                cm.plu = m1.plu;
                                cm.yxq = m1.yxq;
                                cm.dw = m1.dw;
                                cm.flag_czfs = m1.flag_czfs;
                                listNeedUpdate.Add(cm);
                            }
                            else
                            {
                                listNeedUpdate.Add(m1);
                            }
                        }
                    }
                }
            }

            if (listNeedUpdate.Any()) {
                Log.Info("更新商品表开始");
                int countUpdate = 0;
                // All updates for both passes run in one transaction. countUpdate counts rows
                // passed to conn.Update, not rows the database reports as changed.
                this.DAL.ExecTransaction((conn, tran) => {
                    foreach (var item in listNeedUpdate)
                    {
                        conn.Update(item, tran);
                        countUpdate++;
                    }
                });
                Log.Info($"更新商品表结束，共{countUpdate}条");
            }
            // Brand-new products are staged rows whose barcode and id are both absent from
            // tb_shopsp_cc.
            if(Convert.ToInt32(this.DAL.Get("select count(1) from tb_shopsp_cc_tmp where barcode not in (select barcode from tb_shopsp_cc) and id not in (select id from tb_shopsp_cc);"))>0)
            {
                //查询新增条码的数据，将数据更新到总商品表
                var listCC3 = this.DAL.QueryList<Tb_Shopsp>("select * from tb_shopsp_cc_tmp where barcode not in (select barcode from tb_shopsp_cc) and id not in (select id from tb_shopsp_cc);");
                if (listCC3.Any())
                {
                    // The new rows are read before the insert so they can join the updated rows
                    // sent to AddESL.
                    listNeedUpdate.AddRange(listCC3);
                }

                Log.Info("新增商品表开始");
                // The copy is an insert-select of every column, so tb_shopsp_cc_tmp must keep the
                // same column count and order as tb_shopsp_cc.
                var countInserted = this.DAL.Execute("insert into tb_shopsp_cc select * from tb_shopsp_cc_tmp where barcode not in (select barcode from tb_shopsp_cc) and id not in (select id from tb_shopsp_cc);");
                Log.Info($"新增商品表结束，共{countInserted}条");
                // The staging table is emptied only on this branch. Otherwise it keeps the batch
                // until the next call clears it.
                this.DAL.Execute("delete from tb_shopsp_cc_tmp");
            }
            if (listNeedUpdate.Any()) {
                //添加数据到同步价签表
                Log.Info("更新商品数据添加到同步价签表");
                // Only rows that were updated or inserted become label records. The list of
                // rejected rows that AddESL returns is not used here.
                this.AddESL(listNeedUpdate);
            }
        }
        /// <summary>
        /// Turns product rows into label records and inserts all of them in one BatchInsert at the
        /// end. Rows that are deleted or inactive are skipped without a report. Rows that fail a
        /// field check are returned as CyESLModel entries carrying an error text. Any exception is
        /// logged and swallowed, and the rows rejected so far are still returned.
        /// </summary>
        public List<CyESLModel> AddESL(List<Tb_Shopsp> listNeedUpdate) {
            List<CyESLModel> list = new List<CyESLModel>();
            try {
                // The shop id for the label records is read from the ESLSHOP key of the ESLSETTING
                // section of the ini file.
                string id_shop = BaseUtil.ini.GetValue("ESLSETTING", "ESLSHOP");

                List<ThirdItem> listTmp = new List<ThirdItem>();
                foreach (var item in listNeedUpdate) {
                    if (item.flag_delete != 0 || item.flag_state != 1) {
                        continue;
                    }

                    // The report model is built before validation so a failing row can be returned
                    // with all its values and an error set.
                    CyESLModel m = new CyESLModel() {
                        barcode = item.barcode,
                        bm = item.bm,
                        bzq = ((item.yxq==0) ? "" : item.yxq.ToString()),
                        cd = item.cd,                        
                        dj_ls = item.dj_ls,
                        dj_cx = item.dj_tj,
                        dj_hy = item.dj_hy,
                        dw = item.dw,
                        flag_state = item.flag_state,
                        gg = item.gg,
                        mc = item.mc,
                        flag_czfs = item.flag_czfs,
                        cx_start = item.rq_tj_b,
                        cx_end = item.rq_tj_e,
                        cx_time_b = item.cx_time_b,
                        cx_time_e = item.cx_time_e,
                        qrcode = item.qrcode,
                        brand = item.brand,
                        bz = item.bz,
                    };

                    // The checks run in a fixed order and the first failure decides the message.
                    // Name, code and barcode are required, must not contain '&', and are limited
                    // to 80, 30 and 30 characters.
                    if (String.IsNullOrEmpty(item.mc) || item.mc.Contains("&") || item.mc.Length > 80) {
                        m.error = "名称数据格式错误";
                        list.Add(m);
                        continue;
                    }

                    if (String.IsNullOrEmpty(item.bm) || item.bm.Contains("&") || item.bm.Length > 30) {
                        m.error = "编码数据格式错误";
                        list.Add(m);
                        continue;
                    }

                    if (String.IsNullOrEmpty(item.barcode) || item.barcode.Contains("&") || item.barcode.Length > 30) {
                        m.error = "条码数据格式错误";
                        list.Add(m);
                        continue;
                    }

                    // Unit, specification, brand, origin, QR code and remark are optional. When
                    // present they must not contain '&' and are capped at 20, 60, 60, 60, 500 and
                    // 60 characters.
                    if (!String.IsNullOrEmpty(item.dw))
                    {
                        if (item.dw.Contains("&") || item.dw.Length > 20)
                        {
                            m.error = "单位数据格式错误";
                            list.Add(m);
                            continue;
                        }
                    }

                    if (!String.IsNullOrEmpty(item.gg))
                    {
                        if (item.gg.Contains("&") || item.gg.Length > 60)
                        {
                            m.error = "规格数据格式错误";
                            list.Add(m);
                            continue;
                        }
                    }

                    if (!String.IsNullOrEmpty(item.brand))
                    {
                        if (item.brand.Contains("&") || item.brand.Length > 60)
                        {
                            m.error = "品牌数据格式错误";
                            list.Add(m);
                            continue;
                        }
                    }

                    if (!String.IsNullOrEmpty(item.cd))
                    {
                        if (item.cd.Contains("&") || item.cd.Length > 60)
                        {
                            m.error = "产地数据格式错误";
                            list.Add(m);
                            continue;
                        }
                    }

                    if (!String.IsNullOrEmpty(item.qrcode))
                    {
                        if (item.qrcode.Contains("&") || item.qrcode.Length > 500)
                        {
                            m.error = "二维码数据格式错误";
                            list.Add(m);
                            continue;
                        }
                    }
                    if (!String.IsNullOrEmpty(item.bz))
                    {
                        if (item.bz.Contains("&") || item.bz.Length > 60)
                        {
                            m.error = "备注数据格式错误";
                            list.Add(m);
                            continue;
                        }
                    }
                    // Each accepted row gets an upper-case GUID and the current time. id_sp
                    // carries the product id, bzq is empty when yxq is 0, and dj_cx takes the
                    // special price.
                    listTmp.Add(new ThirdItem() {
                        id = System.Guid.NewGuid().ToString().ToUpper(),
                        barcode = item.barcode,
                        bm = item.bm,
                        bzq = ((item.yxq == 0) ? "" : item.yxq.ToString()),
                        cd = item.cd,
                        dj_ls = item.dj_ls,
                        dj_cx = item.dj_tj,
                        dj_hy = item.dj_hy,
                        dw = item.dw,
                        flag_state = item.flag_state,
                        gg = item.gg,
                        id_shop = id_shop,
                        mc = item.mc,
                        rq_create = DateTime.Now,
                        id_sp = item.id,
                        flag_czfs = item.flag_czfs,
                        cx_start = item.rq_tj_b,
                        cx_end = item.rq_tj_e,
                        cx_time_b = item.cx_time_b,
                        cx_time_e = item.cx_time_e,
                        qrcode = item.qrcode,
                        brand = item.brand,
                        bz = item.bz,
                    });

                }
                // The rows are written by one BatchInsert call after the loop. If it throws, the
                // catch below swallows the error and none of the accepted rows are reported back.
                this.DAL.BatchInsert(listTmp);

                if (list != null && list.Any()) {
                    Log.Info("价签同步商品错误数据列表：" + JsonConvert.SerializeObject(list, ""));
                }

            } catch (Exception ex) {
                Log.Info("Exception=>" + ex.Message);
            }
            return list;
        }
        /// <summary>
        /// 下载商品
        /// </summary>
        /// <returns></returns>
        public List<Tb_Shopsp> GetList(Hashtable ht = null)
        {
            // The hashtable is passed straight to the data layer as the query criteria, and null
            // is allowed by the default.
            return this.DAL.QueryList<Tb_Shopsp>(ht).ToList();
        }
        /// <summary>
        /// 获取商品每周营销分类
        /// </summary>
        /// <returns></returns>
        public List<Tb_Spfl> GetCategoryIdList()
        {
            // Returns each distinct id_spfl, aliased as id, for products whose flag_czfs is not 0.
            // Any query error is swallowed and yields an empty list.
            List<Tb_Spfl> list = new List<Tb_Spfl>();
            try
            {
                list = this.DAL.QueryList<Tb_Spfl>("select id_spfl id from tb_shopsp where flag_czfs !=0 group by id_spfl").ToList();
            }
            catch (Exception)
            {
            }
            return list;
        }
        /// <summary>
        /// 批量删除
        /// </summary>
        /// <returns></returns>
        public void BatchDelete(List<Tb_Shopsp> list)
        {
            // A null or empty list clears tb_shopsp_cc and tb_shopsp_esl completely instead of
            // deleting nothing.
            if (list == null || !list.Any()) {
                this.DAL.Execute("delete from tb_shopsp_cc;");
                this.DAL.Execute("delete from tb_shopsp_esl;");
                return;
            }
            var strBuilder = new System.Text.StringBuilder();
            foreach (var m in list)
            {
                // Builds a quoted, comma-separated barcode list. Barcodes A1 and B'2 become
                // 'A1','B''2' once the leading comma is removed below.
                strBuilder.Append(",'" + EscapeSql(m.barcode) + "'");
            }
            if (strBuilder.Length > 0)
                strBuilder.Remove(0, 1);
            // Both tables are filtered by the same barcode list, and each delete is sent as its
            // own Execute call.
            this.DAL.Execute("delete from tb_shopsp_cc where barcode in (" + strBuilder.ToString() + ");");
            this.DAL.Execute("delete from tb_shopsp_esl where barcode in (" + strBuilder.ToString() + ");");
        }
        /// <summary>
        /// 获取称重商品数据
        /// </summary>
        /// <param name="ht"></param>
        /// <returns></returns>
        public BaseResult GetItemData(Hashtable ht)
        {
            // Returns one page of active, undeleted weighed or piece products. Message[0] holds
            // the total count after all filters, as text. The id filter is applied in SQL, while
            // the ids, category, keyword and supplier filters are applied in memory.
            var result = new BaseResult();
            try
            {
                // The promotion join fills dj_tj and the promotion dates only from an active
                // single-product special whose validity window includes now and whose bill applies
                // to this shop or to shop '0'. Otherwise those columns come back null.
                var sql = @"select ( case when sp.flag_czfs = 1 then '称重' when sp.flag_czfs = 2 then '计件' else '普通' end ) mc_czfs, 
sp.id, sp.bm, sp.mc, sp.color, sp.size, sp.dw, sp.gg, sp.barcode, sp.dj_ls, sp.dj_ls as dj_yj, sp.dj_hy, sp.dj_jh, promote.result_1 dj_tj, promote.day_b rq_tj_b, promote.day_e rq_tj_e
, sp.dj_hy2, sp.dj_hy3, sp.dj_pf, sp.yxq yxq, sp.cd, sp.bz, sp.rq_create, sp.flag_czfs, sp.zjm, sp.id_spfl, sp.id_gys, spfl.mc mc_spfl, spfl.bm bm_spfl, spfl.path path_spfl, gys.mc mc_gys, gys.bm bm_gys
, shop.mc name_shop, shop.bm bm_shop
from tb_shopsp sp
left join tb_spfl spfl on spfl.id = sp.id_spfl
left join tb_gys gys on gys.id = sp.id_gys
left join tb_shop shop on shop.id = sp.id_shop
left join tb_promote promote on promote.id_object = sp.id_sp and promote.style = 'dp' and promote.preferential = 'tj' and promote.day_b <= datetime('now') and datetime('now') <= promote.day_e and promote.flag_stop = 0 and promote.flag_delete = 0 and exists ( select id_bill from tb_promote_shop where id_bill = promote.id_bill and ( id_shop = '0' or id_shop = '" + id_shop + @"' ) )
where sp.flag_state = 1 and sp.flag_delete = 0 
and ( sp.flag_czfs = 1 or sp.flag_czfs = 2 )
";
                string id_spfl = $"{ht["id_spfl"]}";
                // Page numbers are zero-based. A missing or unparsable page or pageSize becomes 0,
                // and a pageSize of 0 returns an empty page while the total count is still
                // reported.
                int.TryParse($"{ht["page"]}", out int pageIndex);
                int.TryParse($"{ht["pageSize"]}", out int pageSize);
                string compoundquery = $"{ht["compoundquery"]}";
                string ids = $"{ht["ids"]}";//用来查询指定的数据
                string id_gsjg = $"{ht["id_gsjg"]}";
                if (ht.ContainsKey("id"))
                {
                    var _id = $"{ht["id"]}";
                    sql += " and sp.id='" + EscapeSql(_id) + "'";
                }
                var sp_List1 = this.DAL.QueryList<Tb_Shopsp>(sql).OrderBy(t=>t.barcode).ToList();
                if (!string.IsNullOrEmpty(ids))
                {
                    // ids is tested as one string containing each product id, so any id that
                    // appears inside it as a substring passes. Example: ids "a1,b2" also keeps a
                    // product with id "1".
                    sp_List1 = sp_List1.Where(t => ids.Contains(t.id)).ToList();
                }
                
                var sp_List = EntityUtil.Mapper<Tb_Shopsp, Tb_Shopsp>(sp_List1);
                if (!string.IsNullOrEmpty(id_spfl) && id_spfl != "-1")
                {
                    var separator = "/";
                    var pathspfl = sp_List.FirstOrDefault(t => t != null && !string.IsNullOrEmpty(t.path_spfl))?.path_spfl;
                    if (!string.IsNullOrEmpty(pathspfl))
                    {
                        // The path separator is the first character of the first non-empty
                        // category path in the result, or "/" when none exists.
                        separator = pathspfl.Substring(0, 1);
                    }
                    // Both sides are wrapped in separators so only whole path segments match.
                    // Example: path "/1/12" becomes "//1/12/", which contains "/12/" for id_spfl
                    // 12 but not "/2/" for id_spfl 2.
                    sp_List = sp_List.Where(t => (t.path_spfl != null && (separator + t.path_spfl + separator).Contains(separator + id_spfl + separator))).ToList();
                }
                if (!string.IsNullOrEmpty(compoundquery))//综合检索
                {
                    // Name, barcode and code are matched case-sensitively, and the mnemonic code
                    // case-insensitively.
                    sp_List = sp_List.Where(t => (t.mc != null && t.mc.Contains(compoundquery))
                    || (t.barcode != null && t.barcode.Contains(compoundquery))
                    || (t.bm != null && t.bm.Contains(compoundquery))
                    || (t.zjm != null && t.zjm.ToLower().Contains(compoundquery.ToLower()))
                    ).ToList();
                }
                if (!string.IsNullOrEmpty(id_gsjg))
                {
                    sp_List = sp_List.Where(t => (t.id_gys == id_gsjg)).ToList();
                }
                var list = sp_List.Skip(pageIndex * pageSize).Take(pageSize).ToList();
                result.Data = list;
                result.Level = JalriMex.CcTool.Model.Enums.ErrorLevel.Warning;
                result.Success = true;
                result.Message.Clear();
                result.Message.Add(sp_List.Count.ToString());
                return result;
            }
            catch (Exception ex)
            {
                Log.Info("GetItemData=>Exception=>" + ex.Message);
                result.Success = false;
                result.Message.Clear();
                result.Message.Add("获取商品数据失败");
                return result;
            }
        }
        /// <summary>
        /// 获取商品分类数据
        /// </summary>
        /// <param name="ht"></param>
        /// <returns></returns>
        public BaseResult GetCategoryData(Hashtable ht)
        {
            // Returns every category row, with id_parent filled from id_father so callers see the
            // parent under the name they use. Failures are logged and returned as an unsuccessful
            // result.
            var result = new BaseResult();
            try
            {
                IEnumerable<Tb_Spfl> list = this.DAL.QueryList<Tb_Spfl>();
                foreach (var item in list)
                {
                    item.id_parent = item.id_father;
                }
                result.Data = list;
                result.Level = JalriMex.CcTool.Model.Enums.ErrorLevel.Warning;
                result.Success = true;
                result.Message.Clear();
                result.Message.Add("获取成功");
                return result;
            }
            catch (Exception ex)
            {
                Log.Info("GetCategoryData=>Exception=>" + ex.Message);
                result.Success = false;
                result.Message.Clear();
                result.Message.Add("获取商品分类数据失败");
                return result;
            }
        }
        /// <summary>
        /// 上捞商品数据
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        public BaseResult Async(string ip) {
            // Fetches a full product list over HTTP on port 8686 of the given host and reloads the
            // local tables from it. An empty response body skips all of that and returns success
            // with no message.
            BaseResult result = new BaseResult() { Success = true };
            try {
                string url = $"http://{ip}:8686?id=2";
                WebClient web = new WebClient();
                var text = web.DownloadString(url);
                if (!string.IsNullOrEmpty(text)) {
                    var list = JsonConvert.DeserializeObject<List<Tb_Shopsp>>(text);
                    if (list == null || !list.Any()) {
                        result.Success = false;
                        result.Message.Add("没有商品数据"); ;
                        return result;
                    }
                    Log.Info($"上捞到商品共{list.Count}条");
                    // The product and staging tables are emptied before AddRang runs, so every
                    // downloaded row is classified as new unless the batch contains mqtt rows,
                    // which make AddRang return early.
                    this.DAL.Execute("delete from tb_shopsp_cc;delete from tb_shopsp_cc_tmp;");
                    this.AddRang(list,true);
                    result.Message.Add($"上捞成功{list.Count}条") ;
                    return result;
                }
            } catch (Exception ex) {
                Log.Info("Tb_ShopspBLL=>Async=>Exception=>" + ex.Message);
                result.Success = false;
                result.Message.Clear();
                result.Message.Add("连接不成功");
            }
            return result;
        }
        /// <summary>
        /// 保存商品数据
        /// </summary>
        /// <param name="list"></param>
        public void AddItems(List<Tb_Shopsp> list) {
            // Replaces tb_shopsp, the category list and the shop table from one product list.
            // mc_spfl is read as "code-name", e.g. "0101-Fruit" gives category code 0101 named
            // Fruit. Only the first two dash-separated parts are used, so any text after a second
            // dash is dropped.
            List<Tb_Shopsp_Ext> dbList = EntityUtil.Mapper<Tb_Shopsp_Ext, Tb_Shopsp>(list);

            //商品关联分类
            foreach (var item in dbList) {
                // Each mapped row looks up its source by id, so when ids repeat, every copy takes
                // the category of the first source row.
                var model = list.FirstOrDefault(t=>t.id==item.id);
                item.id_shop = "1";
                item.id_kcsp = item.id;

                var path_spfl = model.mc_spfl;//分类全路径
                if (!string.IsNullOrEmpty(path_spfl) && path_spfl.Contains("-")) {
                    var arr = path_spfl.Split('-');
                    if (arr.Length > 1) {
                        // id_spfl temporarily holds the category code. The UPDATE at the end of
                        // the transaction replaces it with the matching category id.
                        item.id_spfl = arr[0];
                    }
                }
            }
            //自动添加二级分类
            List<Tb_Spfl> listSpfl = new List<Tb_Spfl>();
            // Grouping by mc_spfl creates one category per distinct path. Each category uses the
            // code as id, code and path, has parent "0", and uses the second part as its name.
            var list_spfl = list.GroupBy(x=>x.mc_spfl).Select(group=> new Tb_Shopsp { mc_spfl = group.Key }).ToList();
            foreach (var item in list_spfl) {
                var path_spfl = item.mc_spfl;//分类全路径
                if (!string.IsNullOrEmpty(path_spfl) && path_spfl.Contains("-")) {
                    var arr = path_spfl.Split('-');
                    if (arr.Length > 1) {                        
                        var model = new Tb_Spfl() {
                            id = arr[0],
                            bm = arr[0],
                            mc = arr[1],
                            id_father = "0",
                            path = arr[0],
                        };
                        listSpfl.Add(model);
                    }
                }
            }

            //自动添加门店列表
            var shopList = new List<Tb_Shop>() {
                new Tb_Shop() { bm = "1", id = "1", mc = "1" },
            };
            if (shopList.Any()) {
                // The shop table is reset to the single shop "1" that every product was assigned
                // above.
                this.DAL.ExecTransaction((conn, tran) => {
                    conn.Execute("delete from tb_shop", tran);
                    conn.BatchInsert(shopList, 500, tran);
                });
            }
            int res = 0;
            this.DAL.ExecTransaction((conn, tran) => {
                conn.Execute("delete from tb_shopsp", tran);
                res = conn.BatchInsert(dbList, 500, tran);
                //分类表中没有的分类随商品加入
                var ids = conn.Query<Tb_Spfl>("select id from tb_spfl", null, tran).Select(t => t.id).ToList();
                // Only categories whose id is not already in tb_spfl are added, so existing rows
                // keep their names.
                conn.BatchInsert(listSpfl.Where(t => !ids.Contains(t.id)).ToList(), 500, tran);

                //更新商品关联分类
                conn.Execute("update tb_shopsp set id_spfl = (select id from tb_spfl where tb_shopsp.id_spfl = tb_spfl.bm);");
            });
            Log.Info($"新增商品数据结束，共{res}条");
        }
        /// <summary>
        /// 保存商品分类
        /// </summary>
        /// <param name="list"></param>
        public void AddCategory(List<Tb_Spfl> list) {
            // An empty list leaves tb_spfl untouched instead of clearing it. Otherwise the table
            // is replaced in one transaction after the incoming parent and path fields are copied
            // into id_father and path.
            if (list.Any()) {
                foreach (var item in list) {
                    item.id_father = item.id_parent;
                    item.path = item.fl_path;
                }
                this.DAL.ExecTransaction((conn, tran) => {
                    conn.Execute("delete from tb_spfl", tran);
                    int i = conn.BatchInsert(list, 500, tran);
                    Log.Info($"新增商品分类结束，共{i}条");
                });
            }
        }

        /// <summary>
        /// 获取单据抬头
        /// </summary>
        /// <param name="ht"></param>
        /// <returns></returns>
        public BaseResult GetBillTitle(Hashtable ht)
        {
            // Lists the BILLTYPE enum descriptions as name and value pairs. Data is a JSON string
            // rather than a list object.
            var result = new BaseResult();
            try
            {
                var dict = ReflectUtil.GetEnumDescription<BILLTYPE>();
                var list = new List<KeyValue>();
                foreach (var item in dict)
                {
                    list.Add(new KeyValue()
                    {
                        mc = item.Key,
                        bm = item.Value?.ToString() ?? ""
                    });
                }
                result.Success = true;
                result.Data = JsonConvert.SerializeObject(list, "");
            }
            catch (Exception ex)
            {
                Log.Info("GetBillTitle=>Exception=>" + ex.Message);
                result.Success = false;
                result.Message.Clear();
                result.Message.Add("获取失败");
                return result;
            }
            return result;
        }

        /// <summary>
        /// 查询单据
        /// </summary>
        /// <param name="ht"></param>
        /// <returns></returns>
        public BaseResult GetBillQuery(Hashtable ht)
        {
            // Lists special-price bills from the remote service for BTNTJD, or local promotion
            // bills for BTNCXD, and returns the total in Message[0]. Any other bm_prog returns an
            // empty default result.
            var result = new BaseResult();
            try
            {
                string dh = $"{ht["dh"]}";
                string rq_b = $"{ht["rq_b"]}";
                string rq_e = $"{ht["rq_e"]}";
                int.TryParse($"{ht["page"]}", out int pageIndex);
                int.TryParse($"{ht["pageSize"]}", out int pageSize);
                string bm_prog = $"{ht["bm_prog"]}";
                string id_gsjg = $"{ht["id_gsjg"]}";

                if (bm_prog.ToUpper() == JalriMex.CcTool.Model.Enums.BILLTYPE.BTNTJD.ToString())
                {
                    // A bill number makes the remote call fetch everything on one oversized page,
                    // because the number is matched locally afterwards.
                    if (!string.IsNullOrEmpty(dh))
                    {
                        pageIndex = 0;
                        pageSize = 9999999;
                    }

                    var list = new List<Td_Bill_Head>();

                    #region 重新调用接口获取特价单
                    Dictionary<string, string> dict = new Dictionary<string, string>();
                    dict.Add("id_masteruser", id_masteruser);
                    dict.Add("id_shop", id_shop);
                    dict.Add("start_rq", rq_b);
                    dict.Add("end_rq", rq_e);
                    dict.Add("page", pageIndex.ToString());
                    dict.Add("pageSize", pageSize.ToString());
                    // If the post fails or returns no data, the if below is skipped and the DoPost
                    // result is returned as it is.
                    result = DoPost(busin_url+ApiUrl.BusinessService_GetSptjList, dict, true);
                    if (result.Success && result.Data != null)
                    {
                        var pageData = JsonConvert.DeserializeObject<PageData<Td_Bill_Head>>(result.Data.ToString());
                        list = pageData.Data.OrderByDescending(t => t.rq).ToList();

                        if (!string.IsNullOrEmpty(dh))
                        {
                            list = list.Where(t => t.dh == dh).ToList();
                            // After a bill-number match the total is the filtered count instead of
                            // the server's total.
                            pageData.TotalCount = list.Count;
                        }
                        foreach (var t in list)
                        {
                            t.rq = Convert.ToDateTime(t.rq).ToString("yyyy-MM-dd HH:mm:ss");
                            t.mc_zdr = t.name_create;
                            // The shop is looked up again for each row, always with the same
                            // id_shop, so every row gets the same shop name.
                            var model = this.DAL.GetItem<Tb_Shop>(new PrimaryKey<string>(id_shop));
                            t.mc_shop = model?.mc;
                        }
                        result.Data = list;
                        result.Level = JalriMex.CcTool.Model.Enums.ErrorLevel.Warning;
                        result.Success = true;
                        result.Message.Clear();
                        result.Message.Add(pageData.TotalCount.ToString());
                        return result;
                    }
                    #endregion
                    
                }
                else if (bm_prog.ToUpper() == JalriMex.CcTool.Model.Enums.BILLTYPE.BTNCXD.ToString())
                {
                    // Reads only promotions in force now whose creation time falls between rq_b
                    // and rq_e, compared as text, and whose bill applies to this shop or to shop
                    // '0'. Because of that filter, the state column is always the in-force value.
                    var sql = @"select b.id_bill as id, b.rule_name as bz, b.rq_create as rq, b.dh,
		                            (case when b.day_b <=datetime('now') and b.day_e>=datetime('now') then '生效' else '未生效' end) as state,
		                            u.name as mc_zdr
	                            from tb_promote b left join tb_user u on u.id=b.id_create
	                            where b.style = 'dp' and b.preferential = 'tj' 
		                            and b.rq_create >= '" + EscapeSql(rq_b) + @"' and b.rq_create <='" + EscapeSql(rq_e) + @"' 
		                            and b.flag_stop = 0 and b.flag_delete = 0 
                                    and b.day_b <=datetime('now') and b.day_e>=datetime('now')
		                            and exists ( select id_bill from tb_promote_shop where id_bill = b.id_bill and (id_shop = '0' or id_shop = '"+id_shop+"')) " +
                                   @" group by b.rule_name, b.rq_create, b.dh, b.id_bill";
                    IEnumerable<Td_Bill_Head_Cxd> list = this.DAL.QueryList<Td_Bill_Head_Cxd>(sql);
                    if (!string.IsNullOrEmpty(dh))
                    {
                        list = list.Where(t => t.dh == dh).ToList();
                    }
                    foreach (var t in list)
                    {
                        t.rq = Convert.ToDateTime(t.rq).ToString("yyyy-MM-dd HH:mm:ss");
                        var model = this.DAL.GetItem<Tb_Shop>(new PrimaryKey<string>(id_shop));
                        t.mc_shop = model?.mc;
                    }


                    List<Td_Bill_Head_Cxd> listSorted, listPage;
                    // Rows are sorted after rq has been reformatted to yyyy-MM-dd HH:mm:ss, so the
                    // descending text sort is also newest first.
                    listSorted = list.OrderByDescending(t => t.rq).ToList();
                    listPage = listSorted.Skip(pageIndex * pageSize).Take(pageSize).ToList();
                    result.Data = listPage;
                    result.Message.Clear();
                    result.Message.Add(listSorted.Count().ToString());
                    result.Level = JalriMex.CcTool.Model.Enums.ErrorLevel.Warning;
                    result.Success = true;
                    return result;
                }
            }
            catch (Exception ex)
            {
                Log.Info("GetBillQuery=>Exception=>" + ex.Message);
                result.Success = false;
                result.Message.Clear();
                result.Message.Add("获取失败");
                return result;
            }
            return result;
        }
        /// <summary>
        /// 根据单据获得有哪些商品
        /// </summary>
        /// <param name="ht"></param>
        /// <returns></returns>
        public BaseResult GetItemBill(Hashtable ht)
        {
            // Sends the request to the loader for the bill type. Any other type returns an empty
            // default result. Exceptions from the loaders are reported with their own message.
            var result = new BaseResult();
            try
            {
                var bill_type = $"{ht["bill_type"]}".ToUpper();
                if (bill_type == JalriMex.CcTool.Model.Enums.BILLTYPE.BTNTJD.ToString())
                {
                    return GetTjd(ht);
                }
                else if (bill_type == JalriMex.CcTool.Model.Enums.BILLTYPE.BTNCXD.ToString())
                {
                    return GetCxd(ht);
                }else if (bill_type == "BTNDRXP")
                {
                    return GetXpd(ht);
                }
            }
            catch (Exception ex)
            {
                Log.Info("Exception=>" + ex.Message);
                result.Success = false;
                result.Message.Clear();
                result.Message.Add(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// 按日期分批获取商品数据
        /// </summary>
        /// <param name="ht"></param>
        /// <returns></returns>
        private List<Tb_Shopsp> GetData(Hashtable ht)
        {
            // Pulls products page by page, using nlast as a cursor that becomes the largest nlast
            // received so far. The loop ends on a failed post or an empty batch. Exceptions are
            // swallowed and the rows gathered so far are returned.
            var list = new List<Tb_Shopsp>();
            try
            {
                Dictionary<string, string> dict = new Dictionary<string, string>();

                string rq_b = $"{ht["rq_b"]}";
                string rq_e = $"{ht["rq_e"]}";
                string nlast = $"{ht["nlast"]}";//最后一条记录的“会话编号,精确到毫秒”
                string flag_lx = $"{ht["flag_lx"]}";//挂单助手导入格式

                //持续获取数据，如果没有获取到数据（此时的nlast等于服务器会话编号(精确到毫秒)）就中断
                while (true)
                {
                    //每次循环需要设置一次nlast
                    long.TryParse(nlast, out long ln);
                    dict.Clear();
                    dict.Add("id_masteruser", id_masteruser);
                    dict.Add("id_shop", id_shop);
                    dict.Add("rq_b", rq_b);
                    dict.Add("rq_e", rq_e);
                    dict.Add("flag_lx", flag_lx);
                    dict.Add("nlast", ln.ToString());
                    var res = DoPost(busin_url + "/LabelService/GetShopspListByRq", dict, true);
                    if (!res.Success)
                    {
                        break;
                    }
                    var _list = JsonConvert.DeserializeObject<List<Tb_Shopsp>>(res.Data.ToString());
                    if (_list == null || !_list.Any())
                    {
                        break;
                    }
                    list.AddRange(_list);
                    nlast = list.Max(t => t.nlast).ToString();
                }

            }
            catch (Exception)
            {
            }
            return list;
        }
        /// <summary>
        /// 获取陈列单
        /// </summary>
        /// <param name="ht"></param>
        /// <returns></returns>
        private BaseResult GetXpd(Hashtable ht)
        {
            // Hashtable.Add throws when flag_lx is already present. GetItemBill then reports that
            // exception message.
            ht.Add("flag_lx", "0");
            var list_tmp = GetData(ht);
            var result = new BaseResult();
            var sql = GetSql(1).ToString();

            // The local product query is filtered in memory, keeping products whose id appeared in
            // the downloaded list and whose flag_czfs is not 0.
            var list = this.DAL.QueryList<Tb_Shopsp>(sql).Where(t => list_tmp.Any(b => b.id == t.id) && t.flag_czfs != 0).ToList();
            foreach (var item in list)
            {
                item.check = true;
            }
            result.Success = true;
            result.Data = list;
            return result;
        }


        /// <summary>
        /// 获取特价单数据
        /// </summary>
        /// <param name="ht"></param>
        /// <returns></returns>
        private BaseResult GetTjd(Hashtable ht)
        {
            // Loads the products on one special-price bill from the remote service, then reads
            // each one back from the local table, one query per product. If none match locally,
            // the DoPost result is returned unchanged.
            var result = new BaseResult();
            var list = new List<Tb_Shopsp>();
            Dictionary<string, string> dict = new Dictionary<string, string>();
            string dh = $"{ht["dh"]}";
            dict.Add("id_masteruser", id_masteruser);
            dict.Add("id_shop", id_shop);
            dict.Add("dh", dh);
            result = DoPost(busin_url + "/businessservice/getshopsptjlist", dict, true);
            if (result.Success && result.Data != null)
            {
                var _list = JsonConvert.DeserializeObject<List<Tb_Shopsp>>(result.Data.ToString());
                foreach (var item in _list)
                {
                    var sql = @"select ( case when sp.flag_czfs = 1 then '称重' when sp.flag_czfs = 2 then '计件' else '普通' end ) mc_czfs, 
sp.id, sp.bm, sp.mc, sp.color, sp.size, sp.dw, sp.gg, sp.barcode, sp.dj_ls, sp.dj_hy, sp.dj_jh, promote.result_1 dj_tj, promote.day_b rq_tj_b, promote.day_e rq_tj_e
, sp.dj_hy2, sp.dj_hy3, sp.dj_pf, sp.yxq yxq, sp.cd, sp.bz, sp.rq_create, sp.flag_czfs, sp.zjm, sp.id_spfl, sp.id_gys, spfl.mc mc_spfl, spfl.bm bm_spfl, spfl.path path_spfl, gys.mc mc_gys, gys.bm bm_gys
, shop.mc name_shop, shop.bm bm_shop
from tb_shopsp sp
left join tb_spfl spfl on spfl.id = sp.id_spfl
left join tb_gys gys on gys.id = sp.id_gys
left join tb_shop shop on shop.id = sp.id_shop
left join tb_promote promote on promote.id_object = sp.id_sp and promote.style = 'dp' and promote.preferential = 'tj' and promote.day_b <= datetime('now') and datetime('now') <= promote.day_e and promote.flag_stop = 0 and promote.flag_delete = 0 and exists ( select id_bill from tb_promote_shop where id_bill = promote.id_bill and ( id_shop = '0' or id_shop = '" + id_shop + @"' ) )
where sp.flag_state = 1 and sp.flag_delete = 0 
and ( sp.flag_czfs = 1 or sp.flag_czfs = 2 )
";
                    // Each query repeats the GetItemData SQL, so only active, undeleted weighed or
                    // piece products are found.
                    sql += " and sp.id='" + EscapeSql(item.id) + "'";
                    var m = this.DAL.QueryList<Tb_Shopsp>(sql).FirstOrDefault();
                    if (m != null)
                    {
                        //概率小概率为本地缓存，服务器为最新数据，这时会单个价格是不同的
                        //可以以服务器返回的数据为准
                        var m1 = EntityUtil.Mapper<Tb_Shopsp, Tb_Shopsp>(m);
                        // The server's retail and member prices replace the local ones, and dj_yj
                        // also takes the server retail price. dj_cx keeps the special price from
                        // the local promotion join.
                        m1.dj_ls = item.dj_ls;
                        m1.dj_hy = item.dj_hy;
                        m1.dj_yj = item.dj_ls;
                        m1.dj_cx = m1.dj_tj;
                        list.Add(m1);
                    }
                }

                if (list.Any())
                {
                    foreach (var item in list)
                    {
                        item.check = true;
                    }
                    result.Success = true;
                    result.Data = list.OrderByDescending(t => t.rq_create).ToList();
                }
            }
            return result;
        }

        /// <summary>
        /// 获取促销单数据
        /// </summary>
        /// <param name="ht"></param>
        /// <returns></returns>
        private BaseResult GetCxd(Hashtable ht)
        {
            // Returns every product on the promotion with the given bill number, all marked as
            // checked.
            var result = new BaseResult();
            string dh = $"{ht["dh"]}";

            //查询方式是单号查询，按整个分页数据查询
            var sql = GetSql(1).ToString().Replace("and promote.day_b <= datetime('now') and datetime('now') <= promote.day_e","");

            IEnumerable<Tb_Shopsp> list = this.DAL.QueryList<Tb_Shopsp>(sql + $@" and promote.dh='{EscapeSql(dh)}'");
            foreach (var item in list)
            {
                item.check = true;
            }
            result.Success = true;
            result.Data = list;
            return result;
        }

        #region 拼接sql语句
        /// <summary>
        /// With type 1 it returns a complete SELECT ending in "where 1=1 ", so callers can append "
        /// and ..." conditions. Any other type returns a PageParameters object ordered by barcode
        /// with the given page and pageSize.
        /// </summary>
        private object GetSql(int type = 0, int page = 0, int pageSize = 10)
        {
            string rt_pp = "pp.mc as brand, ";
            string j_pp = "left join tb_pp pp on pp.id=sp.id_pp ";
            // Both brand fragments are emptied here, so the brand column and its join never reach
            // the query.
            rt_pp = j_pp = "";
            PageParameters pagePara = new PageParameters();
            pagePara.OrderBy = "barcode";
            pagePara.PageIndex = page;
            pagePara.PageSize = pageSize;
            pagePara.ShowField = rt_pp +
                    @"(case when sp.flag_state=1 and sp.flag_delete=0 then '正常' else '停用/删除' end) mc_state,
(case when sp.flag_czfs=1 then '称重'  when sp.flag_czfs=2 then '计件' else '普通' end) mc_czfs,
sp.id, sp.bm, sp.mc, sp.color, sp.size, sp.dw, sp.gg, sp.barcode, sp.dj_ls, sp.dj_hy, sp.dj_jh, sp.dj_pf, sp.yxq bzq, sp.cd, sp.bz, sp.dj_jh, sp.rq_create, sp.flag_czfs, sp.zjm
, sp.id_spfl, sp.id_gys, spfl.mc mc_spfl, spfl.bm bm_spfl, spfl.path path_spfl, gys.mc mc_gys, gys.bm bm_gys
, shop.mc name_shop, shop.bm bm_shop
,promote.result_1 dj_cx,promote.day_b cx_start,promote.day_e cx_end
,sp.dj_hy2,sp.dj_hy3,pic.pic_path  
";
            // The picture join returns one row per undeleted picture, so a product with several
            // pictures appears several times.
            pagePara.Sql = @"tb_shopsp sp " + j_pp + @"left join tb_spfl spfl on spfl.id = sp.id_spfl
left join tb_sp_pic pic on pic.id_sp = sp.id_sp and pic.flag_delete = 0
left join tb_gys gys on gys.id = sp.id_gys
left join tb_shop shop on shop.id = sp.id_shop
left join tb_promote promote on promote.id_object = sp.id_sp and promote.style = 'dp' and promote.preferential = 'tj' and promote.day_b <= datetime('now') and datetime('now') <= promote.day_e and promote.flag_stop = 0 and promote.flag_delete = 0 and exists ( select id_bill from tb_promote_shop where id_bill = promote.id_bill and ( id_shop = '0' or id_shop = '" + id_shop + "'))";
            if (type == 1)
            {
                return "select " + pagePara.ShowField + " from " + pagePara.Sql + @" where 1=1 ";
            }
            return pagePara;
        }
        #endregion

        /// <summary>
        /// Any exception from DoDownload is logged and swallowed, so callers receive no failure
        /// signal.
        /// </summary>
        public void Download(string url, string filename) {
            try {
                this.DoDownload(url, filename);
            } catch (Exception ex) {
                Log.Info("DoDownload=>" + ex.Message);
            }
        }
    }
}
