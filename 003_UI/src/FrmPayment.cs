/*
 * Settles the member-related parts of a bill after its payment lines in _sks are collected. It
 * covers card deductions with or without jfdx, jfdx alone, time-card use, coupon award or
 * consumption of selected coupons, douyinCoupon audits, and a final AddSPCapCash post. Each step
 * builds a Hashtable from _head, _lines and _member, calls a BLL class, and on success copies
 * returned balances back into _member. Every result flows through the shared field br, so the
 * caller gets either the step that returned early or the last step that assigned br. Card failures
 * add _id_pay_czk to rollback_sks, while a failed coupon award is only logged or stored through
 * Tz_Fail_RequestBLL.
 */
namespace UI
{
    using BLL;
    using JalriMex.CcTool;
    using log4net;
    using Model;
    using Model.Enums;
    using System;
    using System.CodeDom.Compiler;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing.Drawing2D;
    using System.Drawing.Printing;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;
    using Utility;

    public partial class FrmPayment : FormBase
    {
        /// <summary>
        /// The result is the field br, not a new object. Steps that do not assign br leave whatever
        /// it held before, and a failing step returns its own br at once, which skips every later
        /// step.
        /// </summary>
        private BaseResult hy_pay()
        {
            try
            {
                // In test mode no service is called, and br is returned exactly as it stands.
                if (ParamController.test_model)
                {
                    return this.br;
                }
                // The lines picked by is_czk_sk drive the first and third branches below. Neither
                // of those branches runs when YmYkt.param.ykt_enable is "1".
                List<Td_Pos_Sk> czk_sks = this._sks.Where<Td_Pos_Sk>(this.is_czk_sk).ToList<Td_Pos_Sk>();
                // At most one of three branches runs: jfdx together with the is_czk_sk lines, jfdx
                // alone, or the is_czk_sk lines alone when their signed total is non-zero.
                if (this.select_jfdx && ((YmYkt.param.ykt_enable != "1") && ((czk_sks != null) && (czk_sks.Count > 0))))
                {
                    // The payment whose bm is "99" (compared upper-cased) marks the jfdx lines. If
                    // no such payment exists, the filter matches nothing and je_dx stays 0.
                    Tb_Pay jedx_pay = this._allpays.FirstOrDefault<Tb_Pay>(x => x.bm.ToUpper() == "99");
                    List<Td_Pos_Sk> jfdx_sks = this._sks.Where<Td_Pos_Sk>(delegate (Td_Pos_Sk x) {
                        if (jedx_pay != null)
                        {
                            return x.bm_pay == jedx_pay.bm;
                        }
                        return false;
                    }).ToList<Td_Pos_Sk>();
                    decimal je_dx = 0M;
                    if ((jfdx_sks != null) && (jfdx_sks.Count > 0))
                    {
                        // Signed sum: a line with flag_kc 1 or a negative net (je_pay minus
                        // je_rebate) counts as -je_pay, and any other line counts its net. For
                        // example, je_pay 10 with je_rebate 2 gives 8, and je_pay 10 with flag_kc
                        // 1 gives -10.
                        je_dx = jfdx_sks.Sum<Td_Pos_Sk>(x => ((x.flag_kc == 1) || ((x.je_pay - x.je_rebate) < 0M)) ? (0M - x.je_pay) : (x.je_pay - x.je_rebate));
                    }
                    // Unlike the signed sum, this adds the gross je_pay of lines whose flag_kc is
                    // not 1 and whose net is not negative; all other lines add 0. The total is
                    // rounded to _je_digit places. For example, je_pay 50 with je_rebate 5
                    // contributes 50, not 45.
                    decimal je_czk = czk_sks.Sum<Td_Pos_Sk>(delegate (Td_Pos_Sk x) {
                        if (x.flag_kc != 1)
                        {
                            if ((x.je_pay - x.je_rebate) >= 0M)
                            {
                                return x.je_pay;
                            }
                        }
                        else
                        {
                            return 0M;
                        }
                        return 0M;
                    }).Digit(this._je_digit);
                    // Every member entry goes into the request, including entries with jf above 0,
                    // which the totals checked below leave out.
                    List<Model.hy_data> hy_datas = new List<Model.hy_data>();
                    foreach (Member_More more in this._member_mores)
                    {
                        hy_datas.Add(new Model.hy_data { id_hy = more.id_hy, password = more.pwd, je = more.je });
                    }
                    // The je total of entries with jf <= 0 must be positive and must not exceed
                    // je_ys. For example, entries of 30 and 20 against a je_ys of 45 are rejected
                    // because 50 > 45.
                    if ((this._member_mores.Sum<Member_More>(delegate (Member_More x) {
                        if (x.jf <= 0)
                        {
                            return x.je;
                        }
                        return 0M;
                    }) > this._head.je_ys) || (this._member_mores.Sum<Member_More>(delegate (Member_More x) {
                        if (x.jf <= 0)
                        {
                            return x.je;
                        }
                        return 0M;
                    }) == 0M))
                    {
                        this.Log.Info("收款异常,请退出收款界面重新操作1");
                        this.br.Success = false;
                        this.br.Message.Add("收款异常,请退出收款界面重新操作1");
                        return this.br;
                    }
                    // The rounded je_czk must match that same total exactly. Since decimals are
                    // compared, 50.00 against 49.99 is rejected.
                    if (je_czk != this._member_mores.Sum<Member_More>(delegate (Member_More x) {
                        if (x.jf <= 0)
                        {
                            return x.je;
                        }
                        return 0M;
                    }))
                    {
                        this.Log.Info("收款异常,请退出收款界面重新操作3");
                        this.br.Success = false;
                        this.br.Message.Add("收款异常,请退出收款界面重新操作3");
                        return this.br;
                    }
                    // _pay_pwd_czk fills both auth_code and pwd_czk. flag_notcheck_hypwd is 1 when
                    // hy_isallow_freepay is set, and the member entries travel as a JSON string
                    // under "data".
                    Hashtable hashtable = new Hashtable {
                        { "je_pay", je_czk },
                        { "auth_code", this._pay_pwd_czk },
                        { "pay_type", 3 },
                        { "dh", this._head.dh },
                        { "id_bill", this._head.id },
                        { "flag_type", this._head.flag_type },
                        { "id_hy", this._head.id_hy },
                        { "bm_djlx", this._head.bm_djlx },
                        { "pwd_czk", this._pay_pwd_czk },
                        { "je_dx", je_dx },
                        { "je_ys", this._head.je_ys },
                        { "data", JsonConvert.SerializeObject(hy_datas, "") },
                        { "flag_notcheck_hypwd", this.hy_isallow_freepay ? 1 : 0 }
                    };
                    // Replaces br with the service reply, which becomes the method's result unless
                    // a later step reassigns it.
                    this.br = new CzkPayBLL().PayandJfdx(hashtable);
                    if (this.br.Success)
                    {
                        // br.Data is read as a JSON string carrying jf_qm and an optional
                        // BatchConsume list.
                        hyPay_Jf_Result result = JsonConvert.DeserializeObject<hyPay_Jf_Result>(this.br.Data.ToString());
                        // Only the points balance is refreshed from the reply. The stored-value
                        // balance is refreshed further down, from the BatchConsume entry of the
                        // member's default card when there is one.
                        this._member.jf.jf_qm = result.jf_qm;
                        if (result.BatchConsume != null)
                        {
                            // Picks the first BatchConsume entry whose id_hy belongs to a member
                            // entry with isdefault "1". When there is none, je_qm and je_qm_zs on
                            // _member stay unchanged.
                            hyPayResult default_result = result.BatchConsume.FirstOrDefault<hyPayResult>(delegate (hyPayResult x) {
                                Member_More member_more = this._member_mores.FirstOrDefault<Member_More>(p => (p.id_hy == x.id_hy) && (p.isdefault == "1"));
                                return member_more != null;
                            });
                            if (default_result != null)
                            {
                                this._member.je.je_qm = default_result.je_qm;
                                this._member.je.je_qm_zs = default_result.je_qm_zs;
                            }
                        }
                    }
                    // A default message is added only when the first message is empty or missing.
                    // _id_pay_czk is added to rollback_sks before returning.
                    if (!this.br.Success)
                    {
                        if (string.IsNullOrEmpty(this.br.Message.FirstOrDefault<string>()))
                        {
                            this.br.Message.Add("储值卡扣款,扣积分失败");
                        }
                        this.rollback_sks.Add(this._id_pay_czk);
                        return this.br;
                    }
                }
                else if (this.select_jfdx)
                {
                    // Reached when jfdx is selected but ykt is enabled or there are no is_czk_sk
                    // lines. Only the "99" lines are sent, and if there are none, no call is made.
                    Tb_Pay jedx_pay = this._allpays.FirstOrDefault<Tb_Pay>(x => x.bm.ToUpper() == "99");
                    List<Td_Pos_Sk> jfdx_sks = this._sks.Where<Td_Pos_Sk>(delegate (Td_Pos_Sk x) {
                        if (jedx_pay != null)
                        {
                            return x.bm_pay == jedx_pay.bm;
                        }
                        return false;
                    }).ToList<Td_Pos_Sk>();
                    if ((jfdx_sks != null) && (jfdx_sks.Count > 0))
                    {
                        // id_hy here is the current member's baseinfo id rather than the member
                        // entries, and je_dx uses the same signed sum as the first branch.
                        Hashtable hashtable2 = new Hashtable {
                            { "bm_djlx", this._head.bm_djlx },
                            { "dh", this._head.dh },
                            { "id_bill", this._head.id },
                            { "id_hy", this._member.baseinfo.id },
                            { "je_dx", jfdx_sks.Sum<Td_Pos_Sk>(x => ((x.flag_kc == 1) || ((x.je_pay - x.je_rebate) < 0M)) ? (0M - x.je_pay) : (x.je_pay - x.je_rebate)) },
                            { "je_ys", this._head.je_ys },
                            { "password", this._pay_pwd_czk },
                            { "flag_notcheck_hypwd", this.hy_isallow_freepay ? 1 : 0 }
                        };
                        this.br = new MemberBLL().MemberJfdx(hashtable2);
                        if (!this.br.Success)
                        {
                            if (string.IsNullOrEmpty(this.br.Message.FirstOrDefault<string>()))
                            {
                                this.br.Message.Add("积分抵现支付失败");
                            }
                            return this.br;
                        }
                        // jf_qm in this reply goes through Convert.ToDecimal before it is stored
                        // on _member.
                        hyPay_Jf_dx dx = JsonConvert.DeserializeObject<hyPay_Jf_dx>(this.br.Data.ToString());
                        this._member.jf.jf_qm = Convert.ToDecimal(dx.jf_qm);
                    }
                }
                else if (((YmYkt.param.ykt_enable != "1") && ((czk_sks != null) && (czk_sks.Count > 0))) && (czk_sks.Sum<Td_Pos_Sk>(x => ((x.flag_kc == 1) || ((x.je_pay - x.je_rebate) < 0M)) ? (0M - x.je_pay) : (x.je_pay - x.je_rebate)) != 0M))
                {
                    // This branch is reached without jfdx when ykt is not enabled and the signed
                    // total is non-zero; for example, a line of 20 plus a flag_kc 1 line of 20
                    // totals 0 and skips it. A _use_morecardxf of "1" sends every member entry
                    // through MoreCardsConsume, and any other value uses a single SaveBillBLL.Pay
                    // call.
                    if (this._use_morecardxf == "1")
                    {
                        // Unlike je_czk in the first branch, this is the rounded signed sum, so
                        // rebates and flag_kc lines lower it.
                        decimal je_czk = czk_sks.Sum<Td_Pos_Sk>(delegate (Td_Pos_Sk x) {
                            if ((x.flag_kc == 1) || ((x.je_pay - x.je_rebate) < 0M))
                            {
                                return -x.je_pay;
                            }
                            return (x.je_pay - x.je_rebate);
                        }).Digit(this._je_digit);
                        // Here the bounds use the je of every member entry, whatever their jf.
                        if ((je_czk > this._head.je_ys) || (this._member_mores.Sum<Member_More>(x => x.je) == 0M))
                        {
                            this.Log.Info("收款异常,请退出收款界面重新操作2");
                            this.br.Success = false;
                            this.br.Message.Add("收款异常,请退出收款界面重新操作2");
                            return this.br;
                        }
                        // The card amount must equal the member entries' total exactly, or the
                        // call is refused.
                        if (je_czk != this._member_mores.Sum<Member_More>(x => x.je))
                        {
                            this.Log.Info("收款异常,储值卡消费金额与收款金额一致");
                            this.br.Success = false;
                            this.br.Message.Add("收款异常,请退出收款界面重新操作3");
                            return this.br;
                        }
                        List<Model.hy_data> hy_datas = new List<Model.hy_data>();
                        foreach (Member_More more2 in this._member_mores)
                        {
                            hy_datas.Add(new Model.hy_data { id_hy = more2.id_hy, password = more2.pwd, je = more2.je });
                        }
                        // The member total is checked again against je_ys and zero before the
                        // request is built.
                        if ((this._member_mores.Sum<Member_More>(x => x.je) > this._head.je_ys) || (this._member_mores.Sum<Member_More>(x => x.je) == 0M))
                        {
                            this.Log.Info("收款异常,请退出收款界面重新操作3");
                            this.br.Success = false;
                            this.br.Message.Add("收款异常,请退出收款界面重新操作3");
                            return this.br;
                        }
                        // Passwords travel only inside each entry of "data"; the table holds bill
                        // fields alone.
                        Hashtable hashtable3 = new Hashtable {
                            { "bm_djlx", this._head.bm_djlx },
                            { "dh", this._head.dh },
                            { "flag_type", this._head.flag_type },
                            { "id_bill", this._head.id },
                            { "data", JsonConvert.SerializeObject(hy_datas, "") }
                        };
                        this.br = new CzkPayBLL().MoreCardsConsume(hashtable3);
                        if (this.br.Success)
                        {
                            List<hyPayResult> pay_results = JsonConvert.DeserializeObject<List<hyPayResult>>(this.br.Data.ToString());
                            // Takes the first result whose id_hy matches a default member entry
                            // and whose xf_je is above 0. Only that result refreshes the balances
                            // on _member.
                            hyPayResult default_result = pay_results.FirstOrDefault<hyPayResult>(x => this._member_mores.Any<Member_More>(delegate (Member_More p) {
                                if ((p.id_hy == x.id_hy) && (p.isdefault == "1"))
                                {
                                    return x.xf_je > 0M;
                                }
                                return false;
                            }));
                            if (default_result != null)
                            {
                                this._member.je.je_qm = default_result.je_qm;
                                this._member.je.je_qm_zs = default_result.je_qm_zs;
                            }
                        }
                        // A failure in the multi-entry path returns here, so the shared check
                        // further down handles the single SaveBillBLL.Pay path.
                        if (!this.br.Success)
                        {
                            if (string.IsNullOrEmpty(this.br.Message.FirstOrDefault<string>()))
                            {
                                this.br.Message.Add("多储值卡扣款");
                            }
                            this.rollback_sks.Add(this._id_pay_czk);
                            return this.br;
                        }
                    }
                    else
                    {
                        // The single path charges the signed total as PayType.Coupon using the
                        // first member entry's pwd. An empty _member_mores throws at the index and
                        // ends in the catch below.
                        this.br = new SaveBillBLL().Pay(this._head, this._body, this._lines, czk_sks.Sum<Td_Pos_Sk>(x => ((x.flag_kc == 1) || ((x.je_pay - x.je_rebate) < 0M)) ? (0M - x.je_pay) : (x.je_pay - x.je_rebate)), PayType.Coupon, this._member_mores[0].pwd, this._head.dh, this.hy_isallow_freepay, this._member, null, "");
                        if (this.br.Success)
                        {
                            hyPayResult pay_result = JsonConvert.DeserializeObject<hyPayResult>(this.br.Data.ToString());
                            // Balances are copied only when the first member entry is the member
                            // loaded on _member.
                            if (this._member_mores[0].id_hy == this._member.baseinfo.id)
                            {
                                this._member.je.je_qm = pay_result.je_qm;
                                this._member.je.je_qm_zs = pay_result.je_qm_zs;
                            }
                        }
                    }
                    // Same failure handling as above: a default message when none is present, then
                    // _id_pay_czk is added to rollback_sks.
                    if (!this.br.Success)
                    {
                        if (string.IsNullOrEmpty(this.br.Message.FirstOrDefault<string>()))
                        {
                            this.br.Message.Add("储值卡扣款失败");
                        }
                        this.rollback_sks.Add(this._id_pay_czk);
                        return this.br;
                    }
                }
                // ckxf runs only when some line uses _ckPay.bm_pay. _timescard is passed by ref,
                // so the call may replace it.
                if (this._ckPay != null)
                {
                    List<Td_Pos_Sk> ck_sks = this._sks.Where<Td_Pos_Sk>(x => x.bm_pay == this._ckPay.bm_pay).ToList<Td_Pos_Sk>();
                    if ((ck_sks != null) && (ck_sks.Count > 0))
                    {
                        this.br = new Tb_Hy_TimeCardBLL().ckxf(this._member, this._head, this._body, ref this._timescard);
                        if (!this.br.Success)
                        {
                            if (string.IsNullOrEmpty(this.br.Message.FirstOrDefault<string>()))
                            {
                                this.br.Message.Add("次卡支付失败");
                            }
                            return this.br;
                        }
                    }
                }
                // Runs when a member is set, no coupons are selected and _isPay holds. The reply
                // goes to result6, not br, so a failure here neither changes the returned result
                // nor stops later steps.
                if (((this._member != null) && (this._coupons_select.Count<CouponModel>() == 0)) && this._isPay)
                {
                    Hashtable hashtable4 = new Hashtable();
                    List<Tb_Shopsp_Coupon> coupon_sps = new List<Tb_Shopsp_Coupon>();
                    // Categories are loaded once. Each item's sp_type is the path of the Tb_Spfl
                    // whose id equals the line's id_sp, or null when none matches.
                    List<Tb_Spfl> spfls = new Tb_SpflBLL().GetList();
                    foreach (Line item in this._lines)
                    {
                        Tb_Spfl spfl = spfls.FirstOrDefault<Tb_Spfl>(x => x.id == item.id_sp);
                        coupon_sps.Add(new Tb_Shopsp_Coupon { barcode = item.barcode, bm_sp = item.bm, dj = item.dj, je = item.je, je_pay = item.je_ys, mc_sp = item.mc, sl = item.sl, sp = item.id_sp, sp_type = (spfl != null) ? spfl.path : null, xh = item.xh });
                    }
                    string orderItem = JsonConvert.SerializeObject(coupon_sps, "");
                    // couponId comes from _coupon when it is set and is null otherwise.
                    hashtable4.Add("couponId", (this._coupon != null) ? this._coupon.couponId : null);
                    hashtable4.Add("dh", this._head.dh);
                    // je is the sum of line je. je_pay starts as the bill's je_ys and is replaced
                    // only under the parameter rule below.
                    hashtable4.Add("je", this._lines.Sum<Line>(x => x.je));
                    decimal je_pay = this._head.je_ys;
                    // When coupon_dxyhje_nomansong is "1" and there are "99" or "97" lines, je_pay
                    // becomes the signed total of all lines minus both groups. For example, 100 -
                    // 20 - 10 = 70.
                    if (new Ts_ParmBLL().Get("coupon_dxyhje_nomansong") == "1")
                    {
                        Tb_Pay jedx_pay = this._allpays.FirstOrDefault<Tb_Pay>(x => x.bm.ToUpper() == "99");
                        List<Td_Pos_Sk> jfdx_sks = this._sks.Where<Td_Pos_Sk>(delegate (Td_Pos_Sk x) {
                            if (jedx_pay != null)
                            {
                                return x.bm_pay == jedx_pay.bm;
                            }
                            return false;
                        }).ToList<Td_Pos_Sk>();
                        Tb_Pay hyq_pay = this._allpays.Where<Tb_Pay>(x => x.bm.ToUpper() == "97").FirstOrDefault<Tb_Pay>();
                        List<Td_Pos_Sk> hyq_sks = this._sks.Where<Td_Pos_Sk>(delegate (Td_Pos_Sk x) {
                            if (hyq_pay != null)
                            {
                                return x.bm_pay == hyq_pay.bm;
                            }
                            return false;
                        }).ToList<Td_Pos_Sk>();
                        if ((jfdx_sks.Count<Td_Pos_Sk>() > 0) || (hyq_sks.Count<Td_Pos_Sk>() > 0))
                        {
                            je_pay = this._sks.Sum<Td_Pos_Sk>(delegate (Td_Pos_Sk x) {
                                if ((x.flag_kc == 1) || ((x.je_pay - x.je_rebate) < 0M))
                                {
                                    return -x.je_pay;
                                }
                                return (x.je_pay - x.je_rebate);
                            }) - jfdx_sks.Sum<Td_Pos_Sk>(delegate (Td_Pos_Sk x) {
                                if ((x.flag_kc == 1) || ((x.je_pay - x.je_rebate) < 0M))
                                {
                                    return -x.je_pay;
                                }
                                return (x.je_pay - x.je_rebate);
                            }) - hyq_sks.Sum<Td_Pos_Sk>(delegate (Td_Pos_Sk x) {
                                if ((x.flag_kc == 1) || ((x.je_pay - x.je_rebate) < 0M))
                                {
                                    return -x.je_pay;
                                }
                                return (x.je_pay - x.je_rebate);
                            });
                            // A negative result is floored at zero; for example, a total of 15
                            // with groups of 10 and 10 gives -5, which becomes 0.
                            if (je_pay <= 0M)
                            {
                                je_pay = 0M;
                            }
                        }
                    }
                    hashtable4.Add("je_pay", je_pay);
                    if (this._member != null)
                    {
                        hashtable4.Add("member", this._member.baseinfo.id);
                        hashtable4.Add("member_hyfl_interface", this._member.baseinfo.id_hyfl);
                        hashtable4.Add("member_name", this._member.baseinfo.name);
                        hashtable4.Add("member_phone", this._member.baseinfo.phone);
                    }
                    hashtable4.Add("orderItem", orderItem);
                    BaseResult result6 = new CouponBLL().ConsumeById(hashtable4);
                    if (result6.Success)
                    {
                        this.Log.Info("会员消费送券成功");
                    }
                    else
                    {
                        this.Log.Info("会员消费送券失败");
                        // Only a failure at ErrorLevel.批明细 is stored. id_user is added, the whole
                        // table is serialized, and it is saved with apitype.CCC, the bill number,
                        // the member id and ApiUrl.ConsumeById.
                        if (result6.Level == ErrorLevel.批明细)
                        {
                            hashtable4.Add("id_user", LogonModel.user.id);
                            string jsonStr = JsonConvert.SerializeObject(hashtable4, "");
                            new Tz_Fail_RequestBLL().Add(apitype.CCC.ToString(), this._head.dh, this._member?.baseinfo?.id, ApiUrl.ConsumeById, jsonStr);
                            this.Log.Info("会员消费送券记录异常表,等待重试");
                        }
                    }
                }
                // Consumes the selected coupons. Because br is assigned here, a failure becomes
                // the method's result unless the douyinCoupon step reassigns br.
                if (((this._coupons_select != null) && (this._coupons_select.Count > 0)) && this._isPay)
                {
                    Hashtable hashtable6 = new Hashtable();
                    List<Tb_Shopsp_Coupon> coupon_sps = new List<Tb_Shopsp_Coupon>();
                    List<Tb_Spfl> spfls = new Tb_SpflBLL().GetList();
                    foreach (Line item in this._lines)
                    {
                        Tb_Spfl spfl2 = spfls.FirstOrDefault<Tb_Spfl>(x => x.id == item.id_sp);
                        coupon_sps.Add(new Tb_Shopsp_Coupon { barcode = item.barcode, bm_sp = item.bm, dj = item.dj, je = item.je, je_pay = item.je_ys, mc_sp = item.mc, sl = item.sl, sp = item.id_sp, sp_type = (spfl2 != null) ? spfl2.path : null, xh = item.xh });
                    }
                    // Ids are joined with a comma after each one, and the trailing comma is
                    // removed; "A" and "B" become "A,B".
                    string couponIds = string.Empty;
                    foreach (CouponModel model in this._coupons_select)
                    {
                        couponIds = couponIds + model.couponId + ",";
                    }
                    if (couponIds.Length > 1)
                    {
                        couponIds = couponIds.Substring(0, couponIds.Length - 1);
                    }
                    this.Log.Info("优惠券消费 优惠券id:" + couponIds + "   会员id:" + this._member?.baseinfo?.id);
                    string orderItem = JsonConvert.SerializeObject(coupon_sps, "");
                    hashtable6.Add("couponId", couponIds);
                    hashtable6.Add("dh", this._head.dh);
                    hashtable6.Add("je", this._lines.Sum<Line>(x => x.je));
                    // num5 follows the same je_pay rule as the award request above.
                    decimal num5 = this._head.je_ys;
                    if (new Ts_ParmBLL().Get("coupon_dxyhje_nomansong") == "1")
                    {
                        Tb_Pay jedx_pay = this._allpays.FirstOrDefault<Tb_Pay>(x => x.bm.ToUpper() == "99");
                        List<Td_Pos_Sk> jfdx_sks = this._sks.Where<Td_Pos_Sk>(delegate (Td_Pos_Sk x) {
                            if (jedx_pay != null)
                            {
                                return x.bm_pay == jedx_pay.bm;
                            }
                            return false;
                        }).ToList<Td_Pos_Sk>();
                        Tb_Pay hyq_pay = this._allpays.Where<Tb_Pay>(x => x.bm.ToUpper() == "97").FirstOrDefault<Tb_Pay>();
                        List<Td_Pos_Sk> hyq_sks = this._sks.Where<Td_Pos_Sk>(delegate (Td_Pos_Sk x) {
                            if (hyq_pay != null)
                            {
                                return x.bm_pay == hyq_pay.bm;
                            }
                            return false;
                        }).ToList<Td_Pos_Sk>();
                        if ((jfdx_sks.Count<Td_Pos_Sk>() > 0) || (hyq_sks.Count<Td_Pos_Sk>() > 0))
                        {
                            num5 = this._sks.Sum<Td_Pos_Sk>(delegate (Td_Pos_Sk x) {
                                if ((x.flag_kc == 1) || ((x.je_pay - x.je_rebate) < 0M))
                                {
                                    return -x.je_pay;
                                }
                                return (x.je_pay - x.je_rebate);
                            }) - jfdx_sks.Sum<Td_Pos_Sk>(delegate (Td_Pos_Sk x) {
                                if ((x.flag_kc == 1) || ((x.je_pay - x.je_rebate) < 0M))
                                {
                                    return -x.je_pay;
                                }
                                return (x.je_pay - x.je_rebate);
                            }) - hyq_sks.Sum<Td_Pos_Sk>(delegate (Td_Pos_Sk x) {
                                if ((x.flag_kc == 1) || ((x.je_pay - x.je_rebate) < 0M))
                                {
                                    return -x.je_pay;
                                }
                                return (x.je_pay - x.je_rebate);
                            });
                            if (num5 <= 0M)
                            {
                                num5 = 0M;
                            }
                        }
                    }
                    hashtable6.Add("je_pay", num5);
                    if (this._member != null)
                    {
                        hashtable6.Add("member", this._member.baseinfo.id);
                        hashtable6.Add("member_hyfl_interface", this._member.baseinfo.id_hyfl);
                        hashtable6.Add("member_name", this._member.baseinfo.name);
                        hashtable6.Add("member_phone", this._member.baseinfo.phone);
                    }
                    hashtable6.Add("orderItem", orderItem);
                    this.br = new CouponBLL().ConsumeById(hashtable6);
                    // UpdatePayyhFp runs with _coupon.je_use only when the call succeeded and
                    // _coupon is set. Any other outcome only logs.
                    if (this.br.Success && (this._coupon != null))
                    {
                        this.Log.Info("使用优惠券消费成功，开始更新金额分摊");
                        new SaveBillBLL().UpdatePayyhFp(this._head.id, this._coupon.je_use, this._body);
                    }
                    else
                    {
                        this.Log.Info("使用优惠券消费失败");
                    }
                }
                // Each douyinCoupon is audited in turn. The first failure returns at once, and
                // audits that already succeeded are left in place.
                if (((this._douyincoupon != null) && (this._douyincoupon.Count<douyinCoupon>() > 0)) && this._isPay)
                {
                    foreach (douyinCoupon coupon in this._douyincoupon)
                    {
                        if (this._douyincoupon != null)
                        {
                            this.Log.Info(string.Format("抖音优惠券消费 优惠券id:{0}  je:{1}   会员id:{2}", coupon.object_id, coupon.market_price, this._member?.baseinfo?.id));
                        }
                        // open_id is an empty string when there is no member. Each audit sends a
                        // count of "1" and the coupon's market_price as text.
                        Hashtable hashtable7 = new Hashtable {
                            { "app_type", "0" },
                            { "object_id", coupon.object_id },
                            { "order_id", this._head.id },
                            { "order_dh", this._head.dh },
                            { "open_id", (this._member == null) ? "" : this._member?.baseinfo?.id },
                            { "audit_count", "1" },
                            { "audit_amount", coupon.market_price.ToString() }
                        };
                        this.br = new DouyinBLL().AuditCoupon(hashtable7);
                        if (!this.br.Success)
                        {
                            return this.br;
                        }
                    }
                    // The filter on the "94" payment is deferred and runs when the loop below
                    // enumerates it.
                    Tb_Pay couponPay = this._allpays.FirstOrDefault<Tb_Pay>(x => x.bm.ToUpper() == "94");
                    IEnumerable<Td_Pos_Sk> coupon_sks = this._sks.Where<Td_Pos_Sk>(delegate (Td_Pos_Sk x) {
                        if (couponPay != null)
                        {
                            return x.bm_pay == couponPay.bm;
                        }
                        return false;
                    });
                    // br at this point holds the last audit's reply, so its data supplies the
                    // voucher id for every "94" line.
                    if (this.br.Success && (this._douyincoupon != null) && (this._douyincoupon.Count<douyinCoupon>() > 0))
                    {
                        this.Log.Info("抖音使用优惠券消费成功，开始更新金额分摊");
                        // Any exception while parsing or saving is swallowed. Lines already
                        // updated stay saved, and br is not changed.
                        try
                        {
                            douyinCoupon_result result7 = JsonConvert.DeserializeObject<douyinCoupon_result>(this.br.Data.ToString());
                            foreach (Td_Pos_Sk sk in coupon_sks)
                            {
                                if (string.IsNullOrEmpty(sk.bm_yhq))
                                {
                                    // Uses the first verify_Results entry's verify_id (null if
                                    // that entry is null) when the list has items, and
                                    // certificate_id otherwise. Lines that already have a bm_yhq
                                    // are skipped.
                                    sk.bm_yhq = ((result7.verify_Results != null) && (result7.verify_Results.Count > 0)) ? ((result7.verify_Results[0] == null) ? null : result7.verify_Results[0].verify_id) : result7.certificate_id;
                                    new SaveBillBLL().Update(sk);
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else
                    {
                        this.Log.Info("抖音使用优惠券消费失败");
                    }
                }
                // Selects lines with an id_gj, no id_yyyh and isgiving not 1. The query is
                // deferred, so Count and Foreach each evaluate it.
                IEnumerable<Line> gj_lines = this._lines.Where<Line>(delegate (Line x) {
                    if (string.IsNullOrEmpty(x.id_yyyh) && !string.IsNullOrEmpty(x.id_gj))
                    {
                        return x.isgiving != 1;
                    }
                    return false;
                });
                if (gj_lines.Count<Line>() > 0)
                {
                    List<sp_cash_info> cash_infos = new List<sp_cash_info>();
                    gj_lines.Foreach<Line>(delegate (Line item) {
                        cash_infos.Add(new sp_cash_info { id_sp = item.id_sp, bm_sp = item.bm, mc_sp = item.mc, bm_ys = item.bm_ys, mc_ys = item.mc_ys, bz = item.bz, gg_price = item.gg_price, spec_price_yj = item.spec_price_yj, id_gj = item.id_gj, isbasegx = item.isbasegx, isgg = item.isgg, isnew = item.isnew, ispack = item.ispack, iszs = item.iszs, je = item.je, je_ys = item.je_ys, pagent_bm_ys = item.pagent_bm_ys, pagent_mc_ys = item.pagent_mc_ys, pagent_px = item.pagent_px, sl = item.sl, spgg_id_ggcap = item.spgg_id_ggcap, spgg_id_unit = item.spgg_id_unit, spgg_xs_unit = item.spgg_xs_unit, spgg_xs_unittop = item.spgg_xs_unittop, xh = item.xh, spxx_cap = item.spxx_cap, spxx_cash = item.spxx_cash });
                    });
                    Hashtable arg = new Hashtable();
                    arg.Add("id", this._head.id);
                    arg.Add("dh", this._head.dh);
                    arg.Add("id_jbr", this._head.id_jbr ?? "");
                    arg.Add("json_param", JsonConvert.SerializeObject(cash_infos, ""));
                    arg.Add("bz", this._head.bz);
                    // The AddSPCapCash result is ignored and br is not touched, so this post never
                    // changes the method's result.
                    new Tb_ShopspBLL().AddSPCapCash(arg);
                }
            }
            catch (Exception exception)
            {
                // Logs the exception message and stack trace, then marks br failed and appends a
                // message. Messages from earlier steps remain in br.
                this.Log.Info("FrmPayment.hy_pay" + exception.Message + exception.StackTrace);
                this.br.Success = false;
                this.br.Message.Add("支付出现异常");
            }
            // Reached after every step has run; br holds the last assignment made along the way.
            return this.br;
        }
    }
}
