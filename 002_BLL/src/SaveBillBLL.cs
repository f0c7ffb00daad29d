/*
 * Prepares point-of-sale bills and stores them in the local SQLite store through the BaseBLL
 * Transaction helper, using the shop, terminal and user ids and the rounding digits (je_digit,
 * dj_digit, sl_digit) inherited from BaseBLL. Save fixes the signs and rounding of a bill head,
 * its lines and its payment rows, can cross-check their arithmetic, then replaces the bill's
 * td_pos_* rows and writes an exception record. Transfer later copies those td_pos_* rows into the
 * td_ls_* tables and deletes the exception record. SaveOnline turns an online order into the same
 * head, line and payment shape, works out member points and passes the result to Save. Pay builds
 * a parameter table and hands it to a payment class chosen by the pay type's name.
 */
using DAL;
using Model;
using Model.Enums;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Utility;

namespace BLL
{
    /// <summary>
    /// Inherits the session ids, digit settings, flag_special_business, flag_payment_use_hyid,
    /// dbType and Transaction from BaseBLL; the bill writes in this class go to
    /// FlagDbType.Self_SQLite.
    /// </summary>
    public class SaveBillBLL : BaseBLL
    {

        /// <summary>
        /// 更新收款记录
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool Update(Model.Td_Pos_Sk model)
        {

            // Passes the payment row straight to the DAL, with none of the rounding or sign
            // handling that Save applies.
            return new Td_Pos_SkDAL(FlagDbType.Self_SQLite).Update(model);
        }

        /// <summary>
        /// 保存单据
        /// </summary>
        /// <param name="head">单头</param>
        /// <param name="body">单体</param>
        /// <param name="sks">收款方式</param>
        /// <param name="ispay">true：正交易  false：负交易</param>
        /// <param name="issl_digit">是否保留数量小数位</param>
        /// <param name="ischeckdata">是否检查客户端传过来的数据</param>
        /// <returns></returns>
        public Model.BaseResult Save(Model.Td_Pos_1 head, List<Model.Td_Pos_2> body, List<Model.Td_Pos_Sk> sks, bool ispay = true, bool issl_digit = true, bool ischeckdata = true)
        {
            // Starts as successful. Each failed check below adds one message, sets Success to
            // false and returns at once, so only the first problem found is reported and nothing
            // is written.
            Model.BaseResult br = new Model.BaseResult();
            br.Success = true;
            Log.Info("单号：" + head.dh);
            // The session's shop, terminal and user ids always replace whatever the client sent in
            // the head.
            head.id_shop = this.id_shop;
            head.id_lsjb = this.id_lsjb;
            head.id_lszd = this.id_lszd;
            head.id_user = this.id_user;

            //为之前特殊的负交易用户开的后门
            bool isNegativeTransaction = false;
            //负收银数据
            var negativesellaway = body.Where(a => a.sl < 0);
            //正收银数据
            var positivesellaway = body.Where(a => a.sl >= 0);
            // A body holding both negative and non-negative quantities counts as a mixed
            // sale-and-return bill. It is typed 零售并退单 and then handled as a positive trade,
            // because ispay is forced to true. If the caller asked for a negative trade, the head
            // amounts are first forced negative, and isNegativeTransaction later makes every
            // payment row negative. Count() runs the deferred Where queries over body each time it
            // is called.
            if (negativesellaway.Count() > 0 && positivesellaway.Count() > 0)
            {
                if (!ispay)
                {
                    // je_ss is set from je_ys rather than from its own old value, so the amount
                    // paid ends up equal to the receivable.
                    head.je_cl = -Math.Abs(head.je_cl);
                    head.je_yhzd = -Math.Abs(head.je_yhzd);
                    head.je_ss = -Math.Abs(head.je_ys);
                    head.je_ys = -Math.Abs(head.je_ys);
                    head.je_ys_mxtotal = -Math.Abs(head.je_ys_mxtotal);
                    head.jf_sp_mxtotal = -Math.Abs(head.jf_sp_mxtotal);
                    head.jf_yd_mxtotal = -Math.Abs(head.jf_yd_mxtotal);
                    isNegativeTransaction = true;
                }
                ispay = true;
                head.bm_djlx = FlagDjlx.零售并退单.ToString();

            }
            else if (head.je_ys > 0) //应该只有正交易销售才去给单头的单据类型字段赋值
            {

                // Only a bill that is not mixed and has a positive receivable gets the default
                // 零售单, and only when bm_djlx is an empty string; a type that is already set is
                // kept. A bill with je_ys of 0 or less keeps its type unchanged here.
                head.bm_djlx = head.bm_djlx == "" ? FlagDjlx.零售单.ToString() : head.bm_djlx;

            }


            // The API version and creation time are always stamped here, with the local time
            // stored as text.
            head.softversion = VersionUtil.APIVERSION;
            head.rq_create = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");


            //老的主要见底表类型为退单的退单
            //手机端会出现 :总退基本表和明细表都是退单 总退和明细负交易，收款表上传了多条数据（被积分占用等的数据）    这种数据上传到后门的POS系统
            //所以这里要做修正：
            if (!ispay) //负交易
            {
                // For a plain negative trade whose head still carries a positive receivable or
                // line total, the head is turned negative and typed 退单. Fields wrapped in Math.Abs
                // always end up negative. je_yhzd, je_yh_mxtotal and je_yh_total are only negated,
                // so a value that was already negative becomes positive. For example, je_ys 10
                // becomes -10 and je_yh_total -2 becomes 2. A head that is already all negative
                // skips this block.
                if (head.je_ys > 0 || head.je_mxtotal > 0) //明细>0  意味着这里传给后门的POS系统就不是全负数的了
                    //全负数的用不上这个逻辑
                {
                    head.je_cl = -Math.Abs(head.je_cl);
                    head.je_yhzd = -head.je_yhzd;
                    head.je_mxtotal = -Math.Abs(head.je_mxtotal);
                    head.je_ss = -Math.Abs(head.je_ys);
                    head.je_yh_mxtotal = -head.je_yh_mxtotal;
                    head.je_yh_total = -head.je_yh_total;
                    head.je_ys = -Math.Abs(head.je_ys);
                    head.je_ys_mxtotal = -Math.Abs(head.je_ys_mxtotal);
                    head.jf_sp_mxtotal = -Math.Abs(head.jf_sp_mxtotal);
                    head.jf_yd_mxtotal = -Math.Abs(head.jf_yd_mxtotal);
                    head.bm_djlx = FlagDjlx.退单.ToString();

                }
            }

            int xh = 0;
            foreach (var item in body)
            {
                item.id_shop = head.id_shop;
                if (ispay)   //正交易
                {
                    // Positive trade: unit prices are rounded to dj_digit, amounts to je_digit and
                    // promotion quantities to sl_digit. The main quantity sl is not rounded here;
                    // it is rounded only later, inside the check block, when issl_digit is set.
                    item.dj_hy = item.dj_hy.Digit(this.dj_digit);
                    item.dj_ls = item.dj_ls.Digit(this.dj_digit);
                    item.je = item.je.Digit(this.je_digit);
                    item.je_yh = item.je_yh.Digit(this.je_digit);
                    item.je_yh_cx = item.je_yh_cx.Digit(this.je_digit);
                    item.je_yh_cx_zsz = item.je_yh_cx_zsz.Digit(this.je_digit);
                    item.je_yh_fp = item.je_yh_fp.Digit(this.je_digit);
                    item.je_yh_total = item.je_yh_total.Digit(this.je_digit);
                    item.je_ys = item.je_ys.Digit(this.je_digit);
                    item.je_zk = item.je_zk.Digit(this.je_digit);
                    item.sl_cx = item.sl_cx.Digit(this.sl_digit);
                    item.sl_cx_zsz = item.sl_cx_zsz.Digit(this.sl_digit);
                }
                else if (!ispay && item.je > 0)    //负交易并且当前这个数据是是正交易
                {
                    // Negative trade, line with a positive amount: je, je_ys and je_zk always
                    // become negative through Math.Abs, while the discount fields and je_payyh_fp
                    // are just negated. Lines with je of 0 or less keep their amounts as sent.
                    item.dj_hy = item.dj_hy.Digit(this.dj_digit);
                    item.dj_ls = item.dj_ls.Digit(this.dj_digit);
                    item.je = -Math.Abs(item.je).Digit(this.je_digit);
                    item.je_yh = -item.je_yh.Digit(this.je_digit);
                    item.je_yh_cx = -item.je_yh_cx.Digit(this.je_digit);
                    item.je_yh_cx_zsz = -item.je_yh_cx_zsz.Digit(this.je_digit);
                    item.je_yh_fp = -item.je_yh_fp.Digit(this.je_digit);
                    item.je_yh_total = -item.je_yh_total.Digit(this.je_digit);
                    item.je_ys = -Math.Abs(item.je_ys).Digit(this.je_digit);
                    item.je_zk = -Math.Abs(item.je_zk).Digit(this.je_digit);
                    item.je_payyh_fp = -item.je_payyh_fp.Digit(this.je_digit);
                }


                if (!ispay) //负交易
                {
                    // On a negative trade every line's quantities are forced negative, whatever
                    // the amount test above decided.
                    item.sl = -Math.Abs(item.sl).Digit(this.sl_digit);
                    item.sl_cx = -Math.Abs(item.sl_cx.Digit(this.sl_digit));
                    item.sl_cx_zsz = -Math.Abs(item.sl_cx_zsz.Digit(this.sl_digit));
                }

                xh++;
                item.xh = xh;
                // An empty or null id_shopsp on any line rejects the bill.
                if (string.IsNullOrEmpty(item.id_shopsp))
                {
                    br.Message.Add("单据异常，请重新开单");
                    br.Success = false;
                    return br;
                }
            }



            // Payment signs follow the whole bill, not each row. A mixed bill requested as
            // negative makes every row negative even though ispay is now true. A positive trade
            // only rounds the amounts. A plain negative trade forces every row negative, so rows
            // of 30 and -10 become -30 and -10.
            foreach (var item in sks)  //收款识别是正交易和负交易
            {
                item.id_shop = head.id_shop;

                //不能只依靠item.je>=0来判断走正交易还是负交易，一笔销售单有两条及以上的收款方式进行退货时走负交易
                if (isNegativeTransaction)
                {
                    item.je = -Math.Abs(item.je).Digit(this.je_digit);
                }
                else if (ispay)
                {
                    item.je = item.je.Digit(this.je_digit);
                }
                else
                {
                    item.je = -Math.Abs(item.je).Digit(this.je_digit);
                }

            }

            //负交易  总退
            if (!ispay && head.je_ys > 0) //收款表的数据（总价和类型意思相反才退正交易）
            {

                // This rejects a negative trade whose head receivable is still positive after the
                // changes above.
                br.Message.Add("单据金额异常，请重新开单");
                br.Success = false;
                return br;
            }


            // All checks in this block compare absolute values rounded to je_digit. A sign
            // difference between the head, the lines and the payments never fails a check; only
            // the sizes must match.
            if (ischeckdata)
            {
                #region 处理精度&&检查运算



                foreach (var item in body)
                {
                    // Remarks longer than 180 characters are cut to their first 150; remarks of
                    // 151 to 180 characters are kept whole.
                    item.bz = item.bz?.Length > 180 ? item.bz.Substring(0, 150) : item.bz;
                    // je is the price times quantity recomputed, and je1 is the stored amount. sl
                    // is the amount divided by the price, and sl1 is the stored quantity. A zero
                    // price divides by 1 and makes sl1 zero. For dj 2.5, sl 3 and je 7.5, je and
                    // je1 both come to 7.5.
                    var je = (item.dj * item.sl).Digit(this.je_digit);
                    var je1 = item.je.Digit(this.je_digit);
                    var sl = (item.je / (item.dj == 0 ? 1 : item.dj)).Digit(this.sl_digit);
                    var sl1 = (item.dj == 0 ? 0 : item.sl).Digit(this.sl_digit);

                    #region 计算折扣金额

                    var je_zk = default(decimal);
                    // A quantity whose text form is longer than 10 characters is multiplied
                    // straight through. Otherwise the discounted unit price dj×zk is rounded to
                    // dj_digit before it is multiplied by sl. For dj 10, zk 0.8 and sl 2 this
                    // gives 8 × 2 = 16.
                    if (item.sl.ToString().Length > 10)
                    {
                        je_zk = (item.dj * item.zk * item.sl).Digit(this.je_digit);
                    }
                    else
                    {
                        je_zk = ((item.dj * item.zk).Digit(this.dj_digit) * item.sl).Digit(this.je_digit);

                    }

                    #endregion

                    var je_zk1 = item.je_zk.Digit(this.je_digit);

                    // This is the quantity implied by the stored discounted amount, je_zk ÷ dj ÷
                    // zk, which is later compared with sl1. When je_zk is 0, dj is used in its
                    // place, giving 1/zk. For je_zk 16, dj 10 and zk 0.8 the result is 2, matching
                    // a quantity of 2.
                    var zk = ((item.je_zk == 0 ? item.dj : item.je_zk) / (item.dj == 0 ? 1 : item.dj) / (item.zk == 0 ? 1 : item.zk)).Digit(this.sl_digit);

                    var je_yh_total = item.je_yh_total.Digit(this.je_digit);
                    // A line's total discount should equal the manual discount plus the promotion
                    // and stacked-promotion discounts plus the gap between the list amount and the
                    // discounted amount. For je 20, je_zk 16, je_yh 1 and no promotions,
                    // je_yh_total must be 5.
                    var je_yh_total1 = (item.je_yh + item.je_yh_cx + item.je_yh_cx_zsz + (je1 - je_zk1)).Digit(this.je_digit);
                    var je_ys = item.je_ys.Digit(this.je_digit);
                    // Expected receivable for the line: the stored amount minus the stored total
                    // discount, rounded only at the end. For je 20 and je_yh_total 5 this is 15.
                    var je_ys1 = (item.je - item.je_yh_total).Digit(this.je_digit);

                    // A line fails only when both the amount check and the quantity check
                    // disagree; one matching is enough to pass.
                    if (Math.Abs(je) != Math.Abs(je1) && Math.Abs(sl) != Math.Abs(sl1))
                    {
                        Log.Info(string.Format("     商品明细计算不正确：单价({0}) x 数量({1}) = 金额({2})  金额({3})÷单价({4}) = 数量({5})", item.dj, item.sl, item.je, item.je, item.dj, item.sl));
                        br.Message.Add(string.Format("第{0}行商品明细的运算规则不正确1", item.xh));
                        br.Success = false;
                        return br;
                    }
                    // The discount check is tried three ways before it fails. The first uses the
                    // price rounded before multiplying, the second uses no intermediate rounding,
                    // and the third recomputes the implied quantity against a rounded dj×zk.
                    // Because of the else-if chain, when the first comparison here disagrees, the
                    // total-discount and receivable checks below are skipped for that line, even
                    // if a retry then passes.
                    if (Math.Abs(je_zk) != Math.Abs(je_zk1) && Math.Abs(zk) != Math.Abs(sl1))
                    {
                        je_zk = (item.dj * item.zk * item.sl).Digit(this.je_digit);
                        if (Math.Abs(je_zk) != Math.Abs(je_zk1) && Math.Abs(zk) != Math.Abs(sl1))
                        {
                            zk = ((item.je_zk == 0 ? item.dj : item.je_zk) / ((item.dj == 0 ? 1 : item.dj) * (item.zk == 0 ? 1 : item.zk)).Digit(this.dj_digit)).Digit(this.sl_digit);
                            if (Math.Abs(je_zk) != Math.Abs(je_zk1) && Math.Abs(zk) != Math.Abs(sl1))
                            {
                                Log.Info(string.Format("     商品明细计算不正确：数量({0}) x 单价({1}) x 折扣({2}) = 折扣金额({3})  金额({4})÷单价({5}) ÷ 折扣({6}) = 数量({7})", item.sl, item.dj, item.zk, item.je_zk, item.je_zk, item.dj, item.zk, item.sl));
                                br.Message.Add(string.Format("第{0}行商品明细的运算规则不正确2", item.xh));
                                br.Success = false;
                                return br;
                            }
                        }
                    }
                    else if (Math.Abs(je_yh_total) != Math.Abs(je_yh_total1))
                    {
                        // The log repeats the values that went into the failed total-discount
                        // comparison.
                        Log.Info(string.Format("     商品明细计算不正确：优惠总金额({0}) = 手工优惠金额({1}) + 促销优惠金额({2}) + 促销折上折优惠金额({3}) + 折扣金额(金额({4}) - 折扣金额({5}))", je_yh_total, item.je_yh, item.je_yh_cx, item.je_yh_cx_zsz, je1, je_zk1));
                        br.Message.Add(string.Format("第{0}行商品明细的运算规则不正确3", item.xh));
                        br.Success = false;
                        return br;
                    }
                    else if (Math.Abs(je_ys) != Math.Abs(je_ys1))
                    {
                        Log.Info(string.Format("     商品明细计算不正确：应收金额({0}) = 金额({1}) - 金额总优惠({2})", item.je_ys, item.je, item.je_yh_total));
                        br.Message.Add(string.Format("第{0}行商品明细的运算规则不正确", item.xh));
                        br.Success = false;
                        return br;
                    }

                    // sl and dj are rounded only after the checks, so the checks above see the
                    // client's unrounded values.
                    if (issl_digit)
                    {
                        item.sl = item.sl.Digit(this.sl_digit);
                        item.dj = item.dj.Digit(this.dj_digit);
                    }
                }


                //表头body金额和表体明细总金额比较
                var je_mxtotal_body = head.je_mxtotal.Digit(this.je_digit);
                // The head's line total must match the sum of the line amounts.
                var je_mxtotal = body.Sum(t => t.je).Digit(this.je_digit);
                if (Math.Abs(je_mxtotal_body) != Math.Abs(je_mxtotal))
                {
                    var temp = string.Format("明细总金额：{0}\r不等于表头商品总金额：{1}", je_mxtotal, je_mxtotal_body);
                    Log.Info(temp);
                    br.Message.Add(temp);
                    br.Success = false;
                    return br;
                }

                //商品优惠总金额
                var je_yh_mxtotal_body = head.je_yh_mxtotal.Digit(this.je_digit);
                // The head's line-discount total must match the sum of the lines' je_yh_total.
                var je_yh_mxtotal = body.Sum(t => t.je_yh_total).Digit(this.je_digit);
                if (Math.Abs(je_yh_mxtotal_body) != Math.Abs(je_yh_mxtotal))
                {
                    var temp = string.Format("明细总优惠：{0}\r不等于表头商品总优惠：{1}", je_yh_mxtotal, je_yh_mxtotal_body);
                    Log.Info(temp);
                    br.Message.Add(temp);
                    br.Success = false;
                    return br;
                }

                //表头折扣共计金额 跟明细总金额 进行比较
                var je_ys_mxtotal_body = head.je_ys_mxtotal.Digit(this.je_digit);
                // The head's line receivable total must match the sum of the lines' je_ys.
                var je_ys_mxtotal = body.Sum(t => t.je_ys).Digit(this.je_digit);
                if (Math.Abs(je_ys_mxtotal_body) != Math.Abs(je_ys_mxtotal))
                {
                    var temp = string.Format("明细总应收：{0}\r不等于表头商品应收：{1}", je_ys_mxtotal, je_ys_mxtotal_body);
                    Log.Info(temp);
                    br.Message.Add(temp);
                    br.Success = false;
                    return br;
                }

                //商品整单优惠总金额
                var je_yh_total_body = head.je_yh_total.Digit(this.je_digit);
                // The expected whole-bill discount adds three parts: the head-level zk discount on
                // the receivable of lines whose flag_nozk is 0, the manual whole-bill discount
                // je_yhzd, and the head's line-discount total. For an eligible receivable of 100,
                // zk 0.9, je_yhzd 2 and je_yh_mxtotal 5, this gives 10 + 2 + 5 = 17.
                var je_zdyh = (body.Where(s => s.flag_nozk == 0).Sum(t => t.je_ys) * (1 - head.zk) + head.je_yhzd + je_yh_mxtotal_body).Digit(this.je_digit);
                if (Math.Abs(je_yh_total_body) != Math.Abs(je_zdyh))
                {
                    var temp = string.Format("整单总优惠：{0}\r与其他优惠汇总不相等：{1}", je_yh_total_body, je_zdyh);
                    Log.Info(temp);
                    br.Message.Add(temp);
                    br.Success = false;
                    return br;
                }

                //校验-单据应收
                var je_ys_body = head.je_ys.Digit(this.je_digit);
                // The receivable must equal the line total minus the whole-bill discount. With
                // je_mxtotal 120 and the 17 above, je_ys must be 103.
                var je_ys_total = (je_mxtotal_body - je_yh_total_body).Digit(this.je_digit);
                if (Math.Abs(je_ys_body) != Math.Abs(je_ys_total))
                {
                    var temp = string.Format("应收金额：{0}\r不等于明细总金额减整单总优惠：{1}", je_ys_body, je_ys_total);
                    Log.Info(temp);
                    br.Message.Add(temp);
                    br.Success = false;
                    return br;
                }

                //表足单优惠金额合计额 跟 明细总整单优惠金额 进行比较
                var je_zdyh_body = (je_yh_total_body - je_yh_mxtotal_body).Digit(this.je_digit);
                var je_zdyh1 = body.Sum(t => t.je_yh_fp).Digit(this.je_digit);
                if (Math.Abs(je_zdyh1) != Math.Abs(je_zdyh_body))
                {
                    var temp = string.Format("整单优惠金额：{0}\r不等于明细商品优惠分摊金额：{1}", je_zdyh_body, je_zdyh1);
                    Log.Info(temp);
                    br.Message.Add(temp);
                    br.Success = false;
                    return br;
                }

                //收款方式金额的合计额 对 单据应收进行比较
                var je_sk = sks.Sum(t => t.je).Digit(this.je_digit);
                if (Math.Abs(je_ys_body) != Math.Abs(je_sk))
                {
                    var temp = string.Format("POS收款表金额汇总：{0}\r不等于表头商品应收：{1}", je_sk, je_ys_body);
                    Log.Info(temp);
                    br.Message.Add(temp);
                    br.Success = false;
                    return br;
                }
                #endregion
            }

            // Deleting before inserting means saving again under the same head.id replaces the
            // bill's head, lines, payments and exception record instead of adding duplicates. All
            // the statements share the same transaction object.
            br = Transaction((conn, tran) =>
            {
                StringBuilder sbSql = new StringBuilder();
                sbSql.AppendFormat("delete from td_pos_1 where id='{0}';", EscapeSql(head.id));
                sbSql.AppendFormat("delete from td_pos_2 where id_bill='{0}';", EscapeSql(head.id));
                sbSql.AppendFormat("delete from td_pos_sk where id_bill='{0}';", EscapeSql(head.id));
                sbSql.AppendFormat("delete from ts_exception where id_bill='{0}';", EscapeSql(head.id));
                conn.Execute(sbSql.ToString(), tran);

                Log.Info("开始插入POS表");
                // The head is inserted first, then the lines and the payment rows in one batch
                // each, all as sent after the changes above.
                conn.Insert<Td_Pos_1>(head, tran);
                conn.BatchInsert<Td_Pos_2>(body, tran: tran);
                conn.BatchInsert<Td_Pos_Sk>(sks, tran: tran);

                Log.Info("开始保存单据到异常表");

                // The exception row marks the bill as not yet resolved (flag_solved 0) until
                // Transfer removes it through Ts_ExceptionBLL.Delete. dh_trade_no takes the last
                // payment row's dh_pay, or null when sks is empty.
                Ts_Exception ts_exception = new Ts_Exception() { bz = "异常单据记录", dh = head.dh, dh_trade_no = sks.LastOrDefault()?.dh_pay, flag_solved = 0, is_new_version = 1, flag_type = 0, id = Guid.NewGuid().ToString(), id_bill = head.id, rq_create = DateTime.Now };
                conn.Insert< Ts_Exception>(ts_exception, tran: tran);
                // br is captured by the lambda. Whatever Transaction returns replaces the br built
                // above, and on success Data holds the bill number.
                br.Data = head.dh;

                return br;
            }, FlagDbType.Self_SQLite);

            return br;
        }

        /// <summary>
        /// 保存小计表单据
        /// </summary>
        /// <param name="head"></param>
        /// <param name="sks"></param>
        /// <returns></returns>
        public Model.BaseResult Save_Xj(Model.Td_Pos_1 head, List<Model.Td_Pos_Sk> sks)
        {
            // Stores only a head and its payment rows, with no checks, rounding or sign handling.
            // Any td_pos_2 lines under the same id are left untouched.
            Model.BaseResult br = new Model.BaseResult();
            br.Success = true;

            br = Transaction((conn, tran) =>
            {

                StringBuilder sbSql = new StringBuilder();
                // Removing the existing head and payment rows first means a second save of the
                // same id replaces them.
                sbSql.AppendFormat("delete from td_pos_1 where id='{0}';", EscapeSql(head.id));
                sbSql.AppendFormat("delete from td_pos_sk where id_bill='{0}';", EscapeSql(head.id));
                conn.Execute(sbSql.ToString(), tran);

                Log.Info("开始插入Td_Pos_1");
                conn.Insert(head, tran);

                Log.Info("开始插入Td_Pos_3");
                conn.BatchInsert(sks, tran: tran);

                br.Data = head.dh;

                return br;
            }, FlagDbType.Self_SQLite);

            return br;
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="id_bill">单号</param>
        /// <returns></returns>
        public Model.BaseResult Transfer(string id_bill,Model.Td_Pos_1 pos_1=null, List<Model.Td_Pos_2> pos_2 = null, List<Model.Td_Pos_Sk> pos_sk = null)
        {
           
            // Starts as failed; it becomes successful only after all three copies run inside the
            // transaction.
            Model.BaseResult br = new Model.BaseResult();
            br.Success = false;
            try
            {

                Transaction((conn, tran) =>
                {
                    Log.Info("从POS表转移到LS表开始id_bill=" + id_bill);
                    // An id already present in td_ls_1 or td_ls_1c stops the copy with a message.
                    // The steps after the transaction, including the special-business step and the
                    // deletion of the exception record, still run in that case.
                    if (conn.Count("select COUNT(1) from (select 1 from td_ls_1 where ID ='" + EscapeSql(id_bill) + "' union  select 1 from td_ls_1c where ID ='" + EscapeSql(id_bill) + "')", null,  tran) > 0)
                    {
                        Log.Info("LS1表已存在,id=" + id_bill);
                        br.Success = false;
                        br.Message.Add("该零售单已存在,请确认");
                        return;
                    }

                    // Lines are copied first, then payments, then the head. Each column list must
                    // name the same columns on the td_pos_* side and the td_ls_* side, so a new
                    // column has to be added to both.
                    var sql = "insert into td_ls_2(" +
                   " id_shop, id, id_bill, xh, id_shopsp, id_sp, sl, dj, dj_ls, dj_hy, zk, je, je_zk, je_yh, je_yh_total, je_yh_fp, je_ys, jf_sp, jf_yd, bz, dw, sl_cx, id_billcx, rulename_cx, je_yh_cx, sl_cx_zsz, id_billcx_zsz, je_yh_cx_zsz, rulename_cx_zsz, dj_tj,id_timecard,je_payyh_fp ,rq_create" +
                   " ) select id_shop, id, id_bill, xh, id_shopsp, id_sp, sl, dj, dj_ls, dj_hy, zk, je, je_zk, je_yh, je_yh_total, je_yh_fp, je_ys, jf_sp, jf_yd, bz, dw, sl_cx, id_billcx, rulename_cx, je_yh_cx, sl_cx_zsz, id_billcx_zsz, je_yh_cx_zsz, rulename_cx_zsz, dj_tj,id_timecard,je_payyh_fp,rq_create from td_pos_2 where id_bill = '" + EscapeSql(id_bill) + "'; ";
                    Log.Info("转移POS单据到零售表_2");
                    conn.Execute(sql, tran);
                    sql = "insert into td_ls_sk(" +
                    " id_shop, id, id_bill, xh, id_pay, je, flag_sk, id_hy, membercard, je_ye, dh_pay, id_yhq, bm_yhq,rq_create" +
                    " ) select id_shop, id, id_bill, xh, id_pay, je, flag_sk, id_hy, membercard, je_ye, dh_pay, id_yhq, bm_yhq,rq_create from td_pos_sk where id_bill ='" + EscapeSql(id_bill) + "';";
                    Log.Info("转移POS单据到零售表_sk");
                    conn.Execute(sql, tran);
                    Log.Info("转移POS单据到零售表_1");
                    sql = "insert into td_ls_1(" +
                " dh, id, id_shop, rq, id_bill_origin, zk, id_lszd, id_lsjb, id_hy, je_yhzd, je_ys, je_ss, je_zh, id_user, je_yh_mxtotal, je_yh_total, je_mxtotal, je_ys_mxtotal, bm_djlx, bm_djlx_origin, bz, jf_sp_mxtotal, jf_yd_mxtotal, paihao, flag_type, je_cl, id_jbr, softversion ,rq_create,je_fy_ps" +
                ") select dh, id, id_shop, rq, id_bill_origin, zk, id_lszd, id_lsjb, id_hy, je_yhzd, je_ys, je_ss, je_zh, id_user, je_yh_mxtotal, je_yh_total, je_mxtotal, je_ys_mxtotal, bm_djlx, bm_djlx_origin, bz, jf_sp_mxtotal, jf_yd_mxtotal, paihao, flag_type, je_cl, id_jbr, softversion,rq_create ,je_fy_ps from td_pos_1 where id ='" + EscapeSql(id_bill) + "';";
                    conn.Execute(sql, tran);
                    Log.Info("保存零售单据结束");
                    br.Success = true;

                    return;
                }, FlagDbType.Self_SQLite);



                // Runs only when the shop's flag_special_business is "1", after the copy. The
                // optional pos_1, pos_2 and pos_sk arguments are passed on as given and may be
                // null.
                if (BaseBLL.flag_special_business == "1")   //特殊业务：出租组有租金的转移成陪座单，除去租金后单头金额不需要再付款
                {
                    var donotload = new Td_Noload_LsBLL();
                    donotload.check_isload(id_bill, pos_1, pos_2, pos_sk);
                }

                Log.Info("开始移除异常单据");
                // Deleting the exception record marks the bill as moved; Save created that record.
                new Ts_ExceptionBLL().Delete(id_bill);
                return br;
            }
            catch (Exception ex)
            {
                // Any exception thrown by the transaction or the later steps is caught, logged and
                // returned as the message, with Success false.
                br.Success = false;
                Log.Info("保存单据失败"+ex.Message);
                br.Message.Add(ex.Message);

            }
            return br;

        }

        public Model.BaseResult Test(string id_bill, string dh)
        {
            Model.BaseResult br = new Model.BaseResult();
            br.Success = false;
            Transaction((conn, tran) =>
            {
                Log.Info("从POS表转移到LS表开始id_bill=" + id_bill);
                if (conn.Count("select COUNT(1) from (select 1 from td_ls_1 where ID ='" + EscapeSql(id_bill) + "' union  select 1 from td_ls_1c where ID ='" + EscapeSql(id_bill) + "')", null,  tran) > 0)
                {

                    Log.Info("LS1表已存在,id=" + id_bill);
                    br.Success = false;
                    return;
                }

                var sql = "INSERT INTO main.td_pos_1(id_shop, id, dh, rq, id_bill_origin, id_lszd, id_lsjb, id_hy, zk, je_yhzd, je_yh_mxtotal, je_yh_total, je_ys_mxtotal, je_mxtotal, je_ys, je_ss, je_zh, jf_sp_mxtotal, jf_yd_mxtotal, id_user, bz, rq_create, bm_djlx, bm_djlx_origin, flag_type, paihao, je_cl, id_jbr, softversion, flag_channel, rs_table, id_table) VALUES ('7bacf412-9420-4f3b-9b8e-cd6cb99b67fd', '" + EscapeSql(id_bill) + "', '" + EscapeSql(dh) + "', '2023-04-13 09:39:22', NULL, '2204023400375021', '6bceab82-7f3b-43e2-a106-2ce9dadd624d', NULL, 1, 0, 43.3, 43.3, 542.7, 586, 542.7, 542.7, 0, 0, 0, 'b9e9bfc3-f0f1-4969-a4eb-69ec3842b585', '', NULL, 'LS010', '', 0, '', 0, NULL, 'C2023041309', NULL, NULL, NULL); ";
                conn.Execute(sql, tran);
                while (true)
                {

                }
            }, FlagDbType.Self_SQLite);
            Log.Info("开始移除异常单据");
            new Ts_ExceptionBLL().Delete(id_bill);
            return br;

        }



        /// <summary>
        /// 支付
        /// </summary>
        /// <param name="lines">商品明细列表</param>
        /// <param name="je_pay">付款总额</param>
        /// <param name="pay_type">支付方式类型&lt;br&gt;''0'现金支付''1'聚合支付''2'支付宝''3'微信支付''9'会员储值支付''4'银联''5'翼支付''6'财付通''8'会员扣次''7'微信小程序 -1 离线''98'线上''66'聚合支付异常''88 线上支付''99'会员积分 &lt;/br&gt;</param>
        /// <param name="auth_code">授权码</param>
        /// <param name="dh_pay">支付交易号：&lt;br&gt;需要验证唯一性&lt;/br&gt;</param>
        /// <param name="flag_notcheck_hypwd">true:不检查会员密码 false:检查会员密码</param>
        /// <param name="member">会员信息</param>
        /// <returns></returns>
        public Model.BaseResult Pay(
            Model.Td_Pos_1 head,
            List<Model.Td_Pos_2> body,
            List<Model.Line> lines,
            decimal je_pay,
            PayType pay_type,
            string auth_code,
            string dh_pay,
            bool flag_notcheck_hypwd = false,
            Model.Member member = null,
            ThirdPartyHy _thirdPartyHy = null,
            string openid = "")
        {
            // Starts as successful; the returned result is the payment class's own result.
            Model.BaseResult br = new Model.BaseResult();
            br.Success = true;

            // The payment method id is the first Tb_Pay entry whose flag_type equals the pay
            // type's numeric value. If there is none, the method returns before building the
            // parameters or creating a payment class.
            var id_pay = new Tb_PayDAL(dbType).GetList().FirstOrDefault(t => t.flag_type == (int)pay_type)?.id;
            Ts_LocalBLL ts_localBLL = new Ts_LocalBLL();
            // The local setting pos_pay_cssptm decides whether goods details are sent with the
            // payment; only the value "1" turns it on.
            var pos_pay_cssptm = ts_localBLL.Get().FirstOrDefault(t => t.bm == "pos_pay_cssptm")?.value;

            if (string.IsNullOrEmpty(id_pay))
            {
                br.Success = false;
                br.Message.Add("商家暂未启用此支付方式，请使用其他支付方式！");
                return br;
            }

            // The payment amount is always rounded to 2 decimals, separately from je_digit.
            var je = je_pay.Digit(2);
            // auth_code is sent both as auth_code and as pay_pwd. op_device_id is the terminal id
            // cut to its first 32 characters.
            Hashtable hs = new Hashtable {
                { "je_pay", je },
                { "auth_code", auth_code},
                { "pay_type", (int)pay_type},
                { "dh", dh_pay },
                { "id_bill", head.id},
                { "flag_type",head.flag_type},
                { "id_hy",head.id_hy},
                { "bm_djlx",head.bm_djlx},
                { "pay_pwd",auth_code},
                {"flag_notcheck_hypwd",flag_notcheck_hypwd?1:0},
                {"op_device_id",id_lszd.Length>32?id_lszd.Substring(0,32):id_lszd},
                {"openid",openid},
            };


            // 特殊业务需要减去优惠给商户，只有开启时才传会员信息，否则不要传！
            if (flag_payment_use_hyid == "1")
            {
                // The member fields are added only when flag_payment_use_hyid is "1". A missing
                // third-party member, or an empty field on it, is sent as an empty string.
                hs.Add("member_user_code_en", _thirdPartyHy == null || string.IsNullOrEmpty(_thirdPartyHy.id) ? "" : _thirdPartyHy.id);
                hs.Add("member_openid", _thirdPartyHy == null || string.IsNullOrEmpty(_thirdPartyHy.alipayUid) ? "" : _thirdPartyHy.alipayUid);
            }

            string json_data = string.Empty;
            if (lines != null && pos_pay_cssptm == "1")
            {
                // Only lines with a positive quantity are sent, and at most the first 50. A
                // quantity below 1 is sent as 1; any other is converted with Convert.ToInt32,
                // which rounds half to even, so 2.5 becomes 2. The price is the line's receivable
                // in cents, so 12.34 becomes 1234.
                json_data = JsonConvert.SerializeObject(lines.Where(t => t.sl > 0).Take(50).Select(t => new PayGoods
                {
                    goods_id = t.barcode,
                    quantity = Convert.ToInt32((t.sl < 1 ? 1 : t.sl)),
                    price = Convert.ToInt32(t.je_ys * 100)
                }), "");

                hs.Add("json_data", json_data);

            }

            // The payment class is created from the enum member's name, so each PayType used here
            // needs a BasePayBLL subclass that ReflectUtil can create under that name.
            var paybll = ReflectUtil.Create<BasePayBLL>(pay_type.ToString());
            br = paybll.Pay(hs);
            return br;
        }



        /// <summary>
        /// 接收线上订单
        /// </summary>
        /// <param name="td_1">接收的单头</param>
        /// <param name="td_2"></param>
        /// <param name="_id">POS单头的Id</param>
        /// <param name="isinsert">是否需要立即保存到POS的SQLite 若网上接单开启了打印小票模式则设置为false传递给前端 </param>
        /// <returns></returns>
        public Model.BaseResult SaveOnline(Model.Td_Ls_Dd_1 td_1, List<Model.Td_Ls_Dd_2> td_2, string _id, bool isinsert = true)
        {

            // Starts as successful. It is replaced by the duplicate check, the Save result or the
            // print wrapper at the end.
            Model.BaseResult br = new Model.BaseResult();
            br.Success = true;

            // The head keeps at most 200 characters of the remark; the full remark is put back on
            // the returned head after saving.
            var bz = td_1.bz?.Length > 200 ? td_1.bz.Substring(0, 200) : td_1.bz;
            if (isinsert)
            {
                // The duplicate check goes by bill number dh across td_ls_1 and td_ls_1c, and runs
                // only when isinsert is true. With isinsert false, both this check and Save are
                // skipped, and the built bill is only returned.
                br = Transaction((conn, tran) =>
                {
                    if (conn.Count("select COUNT(1) from (select 1 from td_ls_1 where dh ='" + EscapeSql(td_1.dh) + "' UNION ALL select 1 from td_ls_1c where dh ='" + EscapeSql(td_1.dh) + "')", null,  tran) > 0)
                    {
                        Log.Info("网上接单 检测单号是否重复,反正重复接单" + td_1.dh);
                        Log.Info("LS1表已存在,dh=" + td_1.dh);
                        br.Message.Add("请勿重复接单");
                        br.Success = false;

                    }

                    return br;
                }, FlagDbType.Self_SQLite);
                if (!br.Success)
                {
                    return br;
                }
            }

           


            // The type follows the sign of je_pay. je_ss is je_ys plus je_yh. Both discount totals
            // are the sum of the lines' je_yh_fp, with zk fixed at 1 and je_yhzd at 0. flag_type,
            // je_mxtotal, je_ys and the je_ys + je_yh sum use .Value, which throws
            // InvalidOperationException when null.
            Td_Pos_1 head = new Td_Pos_1
            {
                bm_djlx = td_1.je_pay >= 0 ? FlagDjlx.零售单.ToString() : FlagDjlx.退单.ToString(),
                bm_djlx_origin = td_1.bm_djlx,
                bz = bz,
                dh = td_1.dh,
                flag_type = td_1.flag_type.Value,
                id = _id,
                id_bill_origin = td_1.id,
                id_hy = td_1.id_hy,
                id_jbr = td_1.id_jbr,
                id_lsjb = this.id_lsjb,
                id_lszd = this.id_lszd,
                id_shop = this.id_shop,
                id_user = this.id_user,
                je_cl = 0,
                je_mxtotal = td_1.je_mxtotal.Value,
                je_ss = (td_1.je_ys + td_1.je_yh).Value,
                je_yhzd = 0,
                je_yh_mxtotal = td_2.Sum(a => a.je_yh_fp),
                je_yh_total = td_2.Sum(a => a.je_yh_fp),
                je_ys = td_1.je_ys.Value,
                je_ys_mxtotal = td_2.Sum(t => t.je - t.je_yh_fp),
                je_zh = 0,
                jf_sp_mxtotal = 0,
                jf_yd_mxtotal = 0,
                paihao = "",
                rq = td_1.rq.ToString("yyyy-MM-dd HH:mm:ss"),
                rq_create = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                softversion = VersionUtil.APIVERSION,
                zk = 1,
                // 配送表的配送费 每个字段都需要，前端开单时进行计算，传给 poss，方便对账
                 je_fy_ps = td_1.je_fy_ps               
            };

            List<Td_Pos_2> body = new List<Td_Pos_2>();
            int xh = 1;
            foreach (var item in td_2)
            {

                // A zero zk counts as 1. je_zdyh is the shared-out discount minus the promotion
                // discount plus the stacked-promotion discount. For je_yh_fp 5, je_yh_cx 2 and
                // je_yh_cx_zsz 1 it is 4.
                decimal zk = item.zk == 0 ? 1 : (decimal)item.zk;
                decimal je_zdyh = item.je_yh_fp - (item.je_yh_cx ?? 0) + (item.je_yh_cx_zsz ?? 0);

                // Here je_zk is the discount dj×sl×(1−zk), but the stored line je_zk below is the
                // discounted amount zk×dj×sl. If either promotion field is null, je_yh_total is
                // null and Convert.ToDecimal turns it into 0. For dj 10, sl 2, zk 0.9 and
                // promotions of 2 and 1: 2 + 2 + 1 + 4 = 9, so je_ys is je − 9.
                var je_zk = item.dj * item.sl * (1 - zk);
                var je_yh_total = item.je_yh_cx == null ? null : je_zk + item.je_yh_cx + item.je_yh_cx_zsz;
                var je_yh_total1 = Convert.ToDecimal(je_yh_total) + je_zdyh;
                // An empty id_shopsp falls back to id_sp, while a null one is kept. Every line
                // gets a new id, and xh counts up from 1.
                body.Add(new Td_Pos_2
                {
                    zk = zk,
                    bz = item.bz,
                    dj = item.dj,
                    dj_hy = item.dj,
                    dj_ls = item.dj,
                    dj_tj = item.dj,
                    dw = item.dw,
                    id = Guid.NewGuid().ToString(),
                    id_bill = head.id,
                    id_billcx = item.id_billcx,
                    id_billcx_zsz = item.id_billcx_zsz,
                    id_shop = head.id_shop,
                    id_shopsp = item.id_shopsp == "" ? item.id_sp : item.id_shopsp,
                    id_sp = item.id_sp,
                    id_timecard = "",
                    je = item.je,
                    je_yh = je_zdyh,
                    je_yh_cx = item.je_yh_cx ?? 0,
                    je_yh_cx_zsz = item.je_yh_cx_zsz ?? 0,
                    je_yh_fp = 0,
                    je_yh_total = je_yh_total1,
                    je_ys = item.je - je_yh_total1,
                    je_zk = zk * item.dj * item.sl,
                    jf_sp = 0,
                    jf_yd = 0,
                    rq_create = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    rulename_cx = item.rulename_cx,
                    rulename_cx_zsz = item.rulename_cx_zsz,
                    sl = item.sl,
                    sl_cx = item.sl_cx ?? 0,
                    sl_cx_zsz = item.sl_cx_zsz ?? 0,
                    xh = xh++
                });
            }
            //有称的商品生成订单就会导致金额计算错误  
            if (body.Sum(t => t.je) != head.je_mxtotal)
            {
                // When the line amounts don't add up to the head total, the head total is raised
                // by the sum of je_yh_fp. It is not checked again here; when isinsert is true,
                // Save checks it.
                head.je_mxtotal += td_2.Sum(t => t.je_yh_fp);
            }



            // The bill is paid by a single payment row using the method whose flag_type is 88, for
            // the whole receivable. Without that method the order is refused.
            var id_pay = new Tb_PayDAL(dbType).GetList().FirstOrDefault(t => t.flag_type == 88)?.id;  //系统中找到线上支付后进行一系列处理

            if (string.IsNullOrEmpty(id_pay))
            {
                br.Success = false;
                br.Message.Add("请登录后台开启线上支付方式再接单");
                return br;
            }
            List<Td_Pos_Sk> sks = new List<Td_Pos_Sk> {
                new Td_Pos_Sk{
                     bm_yhq="",
                     dh_pay="",
                     flag_sk=(byte)1,
                     id=Guid.NewGuid().ToString(),
                     id_bill=head.id,
                     id_hy=head.id_hy,
                     id_pay=id_pay,
                     id_shop=this.id_shop,
                     id_yhq="",
                     je=head.je_ys,
                     je_ye=0,
                     membercard="",
                     rq_create=DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                     xh=1
                }
            };


            //计算会员积分代码
            var hybll = new MemberBLL();
            // Points are worked out only when the order's member is found.
            var hy = hybll.GetItem(td_1.id_hy);
            if (hy != null)
            {
                Model.Member member = new Member();
                member.baseinfo = hy;
                decimal jf_yd = 0;
                // Lines are mapped from body, and missing id_spfl values are filled from the shop
                // goods that have the same id_sp.
                List<Line> lines = EntityUtil.Mapper<Line, Td_Pos_2>(body);
                var allShopsp = new Tb_ShopspBLL().GetList(null);
                foreach (var item in lines)
                {
                    if (item.id_spfl == null || item.id_spfl == "")
                    {
                        item.id_spfl = allShopsp.FirstOrDefault(a => a.id_sp == item.id_sp)?.id_spfl;
                    }
                }
                var _allpays = new Tb_PayBLL().Get();
                // sks_jiesuan holds the payment rows whose method has flag_nojf 1. sks_exclusive
                // is filled only when such rows sit alongside other methods, and otherwise stays
                // null.
                var sks_jiesuan = sks.Where(a => _allpays.Any(t => t.id.Equals(a.id_pay) && t.flag_nojf == 1)).ToList();
                var sks_exclusive = default(List<Td_Pos_Sk>);
                if (sks_jiesuan.Count > 0 && sks.Count() > sks_jiesuan.Count())  //有指定支付方式并且收款方式中还包括其他方式
                {
                    sks_exclusive = sks.Where(a => _allpays.Any(t => t.id.Equals(a.id_pay) && t.flag_nojf == 0)).ToList();

                }
                //结算积分只能是线上支付现金金额
                if (sks.Count() > sks_jiesuan.Count())
                {
                    // CalculationIntegral fills the line points and jf_yd through its ref
                    // arguments; the line jf_yd values are then copied onto body by id.
                    hybll.CalculationIntegral(member, sks_exclusive, sks_jiesuan, ref lines, ref jf_yd);
                    head.jf_yd_mxtotal = lines.Sum(t => t.jf_sp) + jf_yd;
                    foreach (var line in lines)
                    {
                        var body_item = body.Where(a => a.id == line.id).FirstOrDefault();
                        if (body_item != null)
                        {
                            body_item.jf_yd = line.jf_yd;
                        }
                    }
                }
                else if (sks.Count() == sks_jiesuan.Count())
                {
                    // When every payment row belongs to sks_jiesuan, the head totals are zeroed
                    // and the line points are copied from the mapped lines.
                    head.jf_sp_mxtotal = 0;
                    head.jf_yd_mxtotal = 0;
                    foreach (var item in body)
                    {
                        item.jf_sp = lines.Where(a => a.id == item.id).FirstOrDefault().jf_sp;
                        item.jf_yd = lines.Where(a => a.id == item.id).FirstOrDefault().jf_yd;
                    }
                }
                if (head.bm_djlx == "LS020" && jf_yd > 0)   //会员负交易减积分
                {
                    // When bm_djlx equals LS020 and the earned points are positive, the sign of
                    // jf_yd is reversed.
                    jf_yd = -jf_yd;
                }

                if (!string.IsNullOrEmpty(member?.baseinfo?.id))
                {
                    Log.Info(string.Format("网上订单 会员id:{0} 应得积分:{1}", member?.baseinfo?.id, lines.Sum(t => t.jf_sp) + jf_yd));
                }
               
                // These totals and the line copy below are applied in every branch where a member
                // was found. They overwrite the values set above, so the head always ends with
                // jf_sp_mxtotal equal to the sum of the lines' jf_sp, and jf_yd_mxtotal equal to
                // that sum plus jf_yd.
                head.jf_sp_mxtotal = lines.Sum(t => t.jf_sp);
                head.jf_yd_mxtotal = lines.Sum(t => t.jf_sp) + jf_yd;
                foreach (var item in body)
                {
                    item.jf_sp = lines.Where(a => a.id == item.id).FirstOrDefault().jf_sp;
                    item.jf_yd = lines.Where(a => a.id == item.id).FirstOrDefault().jf_yd;
                }
            }


            if (isinsert)
            {
                // Save runs with its defaults: positive trade, quantity rounding and full checks.
                // A failure returns Save's result unchanged.
                br = Save(head, body, sks);
                if (!br.Success)
                {
                    return br;
                }
            }



            head.bz = td_1.bz;
            // On success, Save's Data (the bill number) is replaced by the head, body and payment
            // rows for printing.
            br.Data = new Td_Ls_Dd_1_Print { head = head, body = body, sks = sks };
            return br;
        }

        public Model.BaseResult UpdatePayyhFp(string id_bill, decimal je, List<Td_Pos_2> list)
        {
            // Shares je out over the lines in proportion to their je, then adds the rounding
            // remainder to the line with the largest share. For je 10 over lines of 30 and 70 the
            // shares are 3 and 7. If the rounded shares total 0.99 against 1.00, the largest gets
            // 0.01 more.
            je = je.Digit(je_digit);
            Model.BaseResult br = new Model.BaseResult();
            br.Success = true;
            Td_Pos_2DAL dal = new Td_Pos_2DAL(FlagDbType.Self_SQLite);

            // The lines are written to the database only when je is not zero and their existing
            // je_payyh_fp values add up to zero. Otherwise the shares are changed only on the
            // objects passed in.
            var flag = false;
            if (je != 0)
            {
                if (list.Sum(a => a.je_payyh_fp) == 0)
                {
                    flag = true;
                }

            }
            foreach (var item in list)
            {
                if (list.Count() == 1)
                {
                    // A single line takes the whole amount. With several lines, a zero total je
                    // throws DivideByZeroException.
                    item.je_payyh_fp = je.Digit(je_digit);
                }
                else
                {
                    item.je_payyh_fp = (item.je * (je / (list.Sum(t => t.je)))).Digit(je_digit);

                }
            }

            var je1 = list.Sum(t => t.je_payyh_fp);


            var entity = list.OrderByDescending(t => t.je_payyh_fp).FirstOrDefault();
            if (entity != null)
            {
                entity.je_payyh_fp += je - je1;
            }
            if (flag)
            {
                dal.Update(list);
            }



            return br;
        }

        public Model.BaseResult jsPayyhFp(decimal je, List<Td_Ls_2c> list)
        {
            je = je.Digit(je_digit);
            // Starts as successful and stays so.
            Model.BaseResult br = new Model.BaseResult();
            br.Success = true;
            // Uses the same proportional share and remainder rule as UpdatePayyhFp, but only on
            // the Td_Ls_2c objects passed in; nothing is stored.
            foreach (var item in list)
            {
                if (list.Count() == 1)
                {
                    item.je_payyh_fp = je.Digit(je_digit);
                }
                else
                {
                    item.je_payyh_fp = (item.je * (je / (list.Sum(t => t.je)))).Digit(je_digit);

                }
            }

            var je1 = list.Sum(t => t.je_payyh_fp);


            var entity = list.OrderByDescending(t => t.je_payyh_fp).FirstOrDefault();
            if (entity != null)
            {
                entity.je_payyh_fp += je - je1;
            }



            return br;
        }



        /// <summary>
        /// 保存退款单
        /// </summary>
        /// <param name="head"></param>
        /// <param name="body"></param>
        /// <param name="sks"></param>
        /// <returns></returns>
        public Model.BaseResult SaveRefund(Td_Ls_1 head, List<Td_Ls_2> body, List<Td_Ls_Sk> sks)
        {

            // Starts as successful; it is replaced by whatever Transaction returns.
            Model.BaseResult br = new Model.BaseResult();
            br.Success = true;


            // Unlike Save, this inserts the head, lines and payment rows of the td_ls tables
            // directly, with no deletion first and no checks or sign handling.
            br = Transaction((conn, tran) =>
            {

                Log.Info("开始插入退单单头Td_Ls_1");
                conn.Insert(head, tran);

                Log.Info("开始插入退单单体Td_Ls_2");
                conn.BatchInsert(body, tran: tran);

                Log.Info("开始插入退单收款表Td_Ls_Sk");
                conn.BatchInsert(sks, tran: tran);

                br.Data = head.dh;

                return br;
            }, FlagDbType.Self_SQLite);

            return br;
        }

        public Model.BaseResult CheckData(string id_bill)
        {
            // Compares the receivable stored in td_pos_1 with the sum of the td_ls_sk payment rows
            // for the same id.
            return Transaction((conn, tran) =>
            {
                Model.BaseResult br = new Model.BaseResult();
                br.Success = true;
                Log.Info("     开始检查LS单据");


                var sql = "select ifnull(je_ys,0) from td_pos_1 where id ='" + EscapeSql(id_bill) + "';";
                var je_ys = conn.ExecuteScalar<Td_Pos_1>(sql, tran);


                var sql2 = "select sum(je) from td_ls_sk where id_bill ='" + EscapeSql(id_bill) + "';";
                var je = conn.ExecuteScalar<Td_Ls_Sk>(sql2, tran);

                decimal je_ys1 = 0;
                decimal je1 = 0;

                // Both results are turned into text and parsed, so a value that fails to parse
                // counts as 0. They are then rounded to je_digit and compared with their signs,
                // unlike Save's size-only comparisons.
                decimal.TryParse(je_ys + "", out je_ys1);
                decimal.TryParse(je + "", out je1);
                je_ys1 = je_ys1.Digit(this.je_digit);
                je1 = je1.Digit(this.je_digit);

                if (je_ys1 != je1)
                {
                    br.Success = false;
                    br.Message.Add(string.Format("收款表金额汇总：{0}不等于表头应收：{1}", je_ys1, je1));
                    return br;
                }


                Log.Info("     检查LS单据结束");
                return br;
            }, FlagDbType.Self_SQLite);
        }

        /// <summary>
        /// Doubles each single quote so that the value can be placed inside a quoted SQL literal; a
        /// null input returns null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }
    }
}
