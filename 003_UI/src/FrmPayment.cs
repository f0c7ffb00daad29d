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
        /// Settles the member-side payments for the current bill in a fixed order: stored-value
        /// card (with or without points-for-cash), time card, coupon issue or redeem, platform
        /// vouchers, then cost lines. Each step overwrites this.br, so the returned result belongs
        /// to the last step that ran. A card failure returns at once and queues _id_pay_czk in
        /// rollback_sks. A coupon failure is only logged and later steps still run.
        /// </summary>
        private BaseResult hy_pay()
        {
            try
            {
                // In test mode nothing is charged and the current result is returned unchanged.
                if (ParamController.test_model)
                {
                    return this.br;
                }
                List<Td_Pos_Sk> list = this._sks.Where<Td_Pos_Sk>(this.is_czk_sk).ToList<Td_Pos_Sk>();
                if (this.select_jfdx && ((YmYkt.param.ykt_enable != "1") && ((list != null) && (list.Count > 0))))
                {
                    Tb_Pay jedx_pay = this._allpays.FirstOrDefault<Tb_Pay>(x => x.bm.ToUpper() == "99");
                    List<Td_Pos_Sk> list3 = this._sks.Where<Td_Pos_Sk>(delegate (Td_Pos_Sk x) {
                        if (jedx_pay != null)
                        {
                            return x.bm_pay == jedx_pay.bm;
                        }
                        return false;
                    }).ToList<Td_Pos_Sk>();
                    decimal num = 0M;
                    if ((list3 != null) && (list3.Count > 0))
                    {
                        // Signed amount of each points-for-cash ("99") line. A line flagged
                        // flag_kc == 1, or one whose je_pay - je_rebate is negative, counts as
                        // -je_pay; any other line counts as je_pay - je_rebate. Example: je_pay
                        // 100 with je_rebate 10 gives 90, while je_pay 30 with flag_kc 1 gives
                        // -30.
                        num = list3.Sum<Td_Pos_Sk>(x => ((x.flag_kc == 1) || ((x.je_pay - x.je_rebate) < 0M)) ? (0M - x.je_pay) : (x.je_pay - x.je_rebate));
                    }
                    // Unlike the signed sum, this keeps the gross je_pay of positive, non-flagged
                    // card lines and ignores je_rebate. Flagged or negative lines add 0. The total
                    // is rounded to _je_digit so it can be compared exactly with the card split
                    // below.
                    decimal num2 = list.Sum<Td_Pos_Sk>(delegate (Td_Pos_Sk x) {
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
                    List<Model.hy_data> list4 = new List<Model.hy_data>();
                    foreach (Member_More more in this._member_mores)
                    {
                        list4.Add(new Model.hy_data { id_hy = more.id_hy, password = more.pwd, je = more.je });
                    }
                    // Only cards with jf <= 0 carry stored-value money here. Their total must be
                    // above zero and must not exceed the bill's je_ys, or the charge is refused
                    // before any remote call.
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
                    // The card split entered by the user must equal the rounded card amount on the
                    // bill to the cent. Example: card lines of 50 and 30 need Member_More amounts
                    // that add to exactly 80.
                    if (num2 != this._member_mores.Sum<Member_More>(delegate (Member_More x) {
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
                    Hashtable hashtable = new Hashtable {
                        { "je_pay", num2 },
                        { "auth_code", this._pay_pwd_czk },
                        { "pay_type", 3 },
                        { "dh", this._head.dh },
                        { "id_bill", this._head.id },
                        { "flag_type", this._head.flag_type },
                        { "id_hy", this._head.id_hy },
                        { "bm_djlx", this._head.bm_djlx },
                        { "pwd_czk", this._pay_pwd_czk },
                        { "je_dx", num },
                        { "je_ys", this._head.je_ys },
                        { "data", JsonConvert.SerializeObject(list4, "") },
                        { "flag_notcheck_hypwd", this.hy_isallow_freepay ? 1 : 0 }
                    };
                    // Card deduction and points-for-cash go in one request. je_pay is the gross
                    // card amount and je_dx is the signed points amount. flag_notcheck_hypwd 1
                    // lets the request skip the member password.
                    this.br = new CzkPayBLL().PayandJfdx(hashtable);
                    if (this.br.Success)
                    {
                        hyPay_Jf_Result result = JsonConvert.DeserializeObject<hyPay_Jf_Result>(this.br.Data.ToString());
                        // Only the points balance is refreshed from the reply. The stored-value
                        // balance is refreshed further down, from the BatchConsume entry of the
                        // member's default card when there is one.
                        this._member.jf.jf_qm = new decimal?(result.jf_qm);
                        if (result.BatchConsume != null)
                        {
                            hyPayResult result2 = result.BatchConsume.FirstOrDefault<hyPayResult>(delegate (hyPayResult x) {
                                Member_More member_more = this._member_mores.FirstOrDefault<Member_More>(p => (p.id_hy == x.id_hy) && (p.isdefault == "1"));
                                return member_more != null;
                            });
                            if (result2 != null)
                            {
                                this._member.je.je_qm = new decimal?(result2.je_qm);
                                this._member.je.je_qm_zs = new decimal?(result2.je_qm_zs);
                            }
                        }
                    }
                    if (!this.br.Success)
                    {
                        string text1 = "储值卡扣款,扣积分失败";
                        if (string.IsNullOrEmpty(this.br.Message.FirstOrDefault<string>()))
                        {
                            this.br.Message.Add(text1);
                        }
                        // Marks the card payment id for rollback so the caller can undo the card
                        // tender after a failed deduction.
                        this.rollback_sks.Add(this._id_pay_czk);
                        return this.br;
                    }
                }
                else if (this.select_jfdx)
                {
                    Tb_Pay jedx_pay = this._allpays.FirstOrDefault<Tb_Pay>(x => x.bm.ToUpper() == "99");
                    List<Td_Pos_Sk> list5 = this._sks.Where<Td_Pos_Sk>(delegate (Td_Pos_Sk x) {
                        if (jedx_pay != null)
                        {
                            return x.bm_pay == jedx_pay.bm;
                        }
                        return false;
                    }).ToList<Td_Pos_Sk>();
                    if ((list5 != null) && (list5.Count > 0))
                    {
                        Hashtable hashtable2 = new Hashtable {
                            { "bm_djlx", this._head.bm_djlx },
                            { "dh", this._head.dh },
                            { "id_bill", this._head.id },
                            { "id_hy", this._member.baseinfo.id },
                            { "je_dx", list5.Sum<Td_Pos_Sk>(x => ((x.flag_kc == 1) || ((x.je_pay - x.je_rebate) < 0M)) ? (0M - x.je_pay) : (x.je_pay - x.je_rebate)) },
                            { "je_ys", this._head.je_ys },
                            { "password", this._pay_pwd_czk },
                            { "flag_notcheck_hypwd", this.hy_isallow_freepay ? 1 : 0 }
                        };
                        this.br = new MemberBLL().MemberJfdx(hashtable2);
                        if (!this.br.Success)
                        {
                            string text2 = "积分抵现支付失败";
                            if (string.IsNullOrEmpty(this.br.Message.FirstOrDefault<string>()))
                            {
                                this.br.Message.Add(text2);
                            }
                            return this.br;
                        }
                        hyPay_Jf_dx dx = JsonConvert.DeserializeObject<hyPay_Jf_dx>(this.br.Data.ToString());
                        this._member.jf.jf_qm = new decimal?(Convert.ToDecimal(dx.jf_qm));
                    }
                }
                else if (((YmYkt.param.ykt_enable != "1") && ((list != null) && (list.Count > 0))) && (list.Sum<Td_Pos_Sk>(x => ((x.flag_kc == 1) || ((x.je_pay - x.je_rebate) < 0M)) ? (0M - x.je_pay) : (x.je_pay - x.je_rebate)) != 0M))
                {
                    if (this._use_morecardxf == "1")
                    {
                        decimal num3 = list.Sum<Td_Pos_Sk>(delegate (Td_Pos_Sk x) {
                            if ((x.flag_kc == 1) || ((x.je_pay - x.je_rebate) < 0M))
                            {
                                return -x.je_pay;
                            }
                            return (x.je_pay - x.je_rebate);
                        }).Digit(this._je_digit);
                        // Unlike the points path, this uses the signed, rounded card total and
                        // every card's je regardless of jf. The same upper limit of je_ys and the
                        // non-zero rule apply.
                        if ((num3 > this._head.je_ys) || (this._member_mores.Sum<Member_More>(x => x.je) == 0M))
                        {
                            this.Log.Info("收款异常,请退出收款界面重新操作2");
                            this.br.Success = false;
                            this.br.Message.Add("收款异常,请退出收款界面重新操作2");
                            return this.br;
                        }
                        // The log text differs from the message shown to the user; the user sees
                        // the generic "操作3" message.
                        if (num3 != this._member_mores.Sum<Member_More>(x => x.je))
                        {
                            this.Log.Info("收款异常,储值卡消费金额与收款金额一致");
                            this.br.Success = false;
                            this.br.Message.Add("收款异常,请退出收款界面重新操作3");
                            return this.br;
                        }
                        List<Model.hy_data> list6 = new List<Model.hy_data>();
                        foreach (Member_More more2 in this._member_mores)
                        {
                            list6.Add(new Model.hy_data { id_hy = more2.id_hy, password = more2.pwd, je = more2.je });
                        }
                        if ((this._member_mores.Sum<Member_More>(x => x.je) > this._head.je_ys) || (this._member_mores.Sum<Member_More>(x => x.je) == 0M))
                        {
                            this.Log.Info("收款异常,请退出收款界面重新操作3");
                            this.br.Success = false;
                            this.br.Message.Add("收款异常,请退出收款界面重新操作3");
                            return this.br;
                        }
                        Hashtable hashtable3 = new Hashtable {
                            { "bm_djlx", this._head.bm_djlx },
                            { "dh", this._head.dh },
                            { "flag_type", this._head.flag_type },
                            { "id_bill", this._head.id },
                            { "data", JsonConvert.SerializeObject(list6, "") }
                        };
                        this.br = new CzkPayBLL().MoreCardsConsume(hashtable3);
                        if (this.br.Success)
                        {
                            List<hyPayResult> list7 = JsonConvert.DeserializeObject<List<hyPayResult>>(this.br.Data.ToString());
                            // The displayed balance is taken from the default card of this member,
                            // and only if that card was actually charged (xf_je > 0).
                            hyPayResult result3 = list7.FirstOrDefault<hyPayResult>(x => this._member_mores.Any<Member_More>(delegate (Member_More p) {
                                if ((p.id_hy == x.id_hy) && (p.isdefault == "1"))
                                {
                                    return x.xf_je > 0M;
                                }
                                return false;
                            }));
                            if (result3 != null)
                            {
                                this._member.je.je_qm = new decimal?(result3.je_qm);
                                this._member.je.je_qm_zs = new decimal?(result3.je_qm_zs);
                            }
                        }
                        if (!this.br.Success)
                        {
                            string text3 = "多储值卡扣款";
                            if (string.IsNullOrEmpty(this.br.Message.FirstOrDefault<string>()))
                            {
                                this.br.Message.Add(text3);
                            }
                            this.rollback_sks.Add(this._id_pay_czk);
                            return this.br;
                        }
                    }
                    else
                    {
                        // Single-card path. It needs at least one entry in _member_mores, because
                        // the password of entry 0 is sent; an empty list throws and ends in the
                        // generic failure below.
                        this.br = new SaveBillBLL().Pay(this._head, this._body, this._lines, list.Sum<Td_Pos_Sk>(x => ((x.flag_kc == 1) || ((x.je_pay - x.je_rebate) < 0M)) ? (0M - x.je_pay) : (x.je_pay - x.je_rebate)), PayType.Coupon, this._member_mores[0].pwd, this._head.dh, this.hy_isallow_freepay, this._member, null, "");
                        if (this.br.Success)
                        {
                            hyPayResult result5 = JsonConvert.DeserializeObject<hyPayResult>(this.br.Data.ToString());
                            // The on-screen balance belongs to the current member, so it is
                            // updated only when the charged card is that member's own.
                            if (this._member_mores[0].id_hy == this._member.baseinfo.id)
                            {
                                this._member.je.je_qm = new decimal?(result5.je_qm);
                                this._member.je.je_qm_zs = new decimal?(result5.je_qm_zs);
                            }
                        }
                    }
                    if (!this.br.Success)
                    {
                        string text5 = "储值卡扣款失败";
                        if (string.IsNullOrEmpty(this.br.Message.FirstOrDefault<string>()))
                        {
                            this.br.Message.Add(text5);
                        }
                        this.rollback_sks.Add(this._id_pay_czk);
                        return this.br;
                    }
                }
                if (this._ckPay != null)
                {
                    List<Td_Pos_Sk> list8 = this._sks.Where<Td_Pos_Sk>(x => x.bm_pay == this._ckPay.bm_pay).ToList<Td_Pos_Sk>();
                    if ((list8 != null) && (list8.Count > 0))
                    {
                        this.br = new Tb_Hy_TimeCardBLL().ckxf(this._member, this._head, this._body, ref this._timescard);
                        if (!this.br.Success)
                        {
                            string text4 = "次卡支付失败";
                            if (string.IsNullOrEmpty(this.br.Message.FirstOrDefault<string>()))
                            {
                                this.br.Message.Add(text4);
                            }
                            return this.br;
                        }
                    }
                }
                // Coupon issue on purchase runs only when the member used no coupons on this bill.
                // Its result goes to result6 rather than this.br, so a failure never fails the
                // payment.
                if (((this._member != null) && (this._coupons_select.Count<CouponModel>() == 0)) && this._isPay)
                {
                    Hashtable hashtable4 = new Hashtable();
                    List<Tb_Shopsp_Coupon> list10 = new List<Tb_Shopsp_Coupon>();
                    List<Tb_Spfl> list11 = new Tb_SpflBLL().GetList();
                    foreach (Line item in this._lines)
                    {
                        Tb_Spfl spfl = list11.FirstOrDefault<Tb_Spfl>(x => x.id == item.id_sp);
                        list10.Add(new Tb_Shopsp_Coupon { barcode = item.barcode, bm_sp = item.bm, dj = item.dj, je = item.je, je_pay = item.je_ys, mc_sp = item.mc, sl = item.sl, sp = item.id_sp, sp_type = (spfl != null) ? spfl.path : null, xh = item.xh });
                    }
                    string str = JsonConvert.SerializeObject(list10, "");
                    hashtable4.Add("couponId", (this._coupon != null) ? this._coupon.couponId : null);
                    hashtable4.Add("dh", this._head.dh);
                    hashtable4.Add("je", this._lines.Sum<Line>(x => x.je));
                    // By default the coupon threshold is the amount due. With parameter
                    // coupon_dxyhje_nomansong set to "1", and any points ("99") or coupon ("97")
                    // lines present, it becomes the signed total of all payment lines minus those
                    // two groups, floored at 0. Example: 100 total, 20 points and 10 coupon gives
                    // 70.
                    decimal num = this._head.je_ys;
                    if (new Ts_ParmBLL().Get("coupon_dxyhje_nomansong") == "1")
                    {
                        Tb_Pay jedx_pay = this._allpays.FirstOrDefault<Tb_Pay>(x => x.bm.ToUpper() == "99");
                        List<Td_Pos_Sk> list12 = this._sks.Where<Td_Pos_Sk>(delegate (Td_Pos_Sk x) {
                            if (jedx_pay != null)
                            {
                                return x.bm_pay == jedx_pay.bm;
                            }
                            return false;
                        }).ToList<Td_Pos_Sk>();
                        Tb_Pay hyq_pay = this._allpays.Where<Tb_Pay>(x => x.bm.ToUpper() == "97").FirstOrDefault<Tb_Pay>();
                        List<Td_Pos_Sk> list13 = this._sks.Where<Td_Pos_Sk>(delegate (Td_Pos_Sk x) {
                            if (hyq_pay != null)
                            {
                                return x.bm_pay == hyq_pay.bm;
                            }
                            return false;
                        }).ToList<Td_Pos_Sk>();
                        if ((list12.Count<Td_Pos_Sk>() > 0) || (list13.Count<Td_Pos_Sk>() > 0))
                        {
                            num = this._sks.Sum<Td_Pos_Sk>(delegate (Td_Pos_Sk x) {
                                if ((x.flag_kc == 1) || ((x.je_pay - x.je_rebate) < 0M))
                                {
                                    return -x.je_pay;
                                }
                                return (x.je_pay - x.je_rebate);
                            }) - list12.Sum<Td_Pos_Sk>(delegate (Td_Pos_Sk x) {
                                if ((x.flag_kc == 1) || ((x.je_pay - x.je_rebate) < 0M))
                                {
                                    return -x.je_pay;
                                }
                                return (x.je_pay - x.je_rebate);
                            }) - list13.Sum<Td_Pos_Sk>(delegate (Td_Pos_Sk x) {
                                if ((x.flag_kc == 1) || ((x.je_pay - x.je_rebate) < 0M))
                                {
                                    return -x.je_pay;
                                }
                                return (x.je_pay - x.je_rebate);
                            });
                            if (num <= 0M)
                            {
                                num = 0M;
                            }
                        }
                    }
                    hashtable4.Add("je_pay", num);
                    if (this._member != null)
                    {
                        hashtable4.Add("member", this._member.baseinfo.id);
                        hashtable4.Add("member_hyfl_interface", this._member.baseinfo.id_hyfl);
                        hashtable4.Add("member_name", this._member.baseinfo.name);
                        hashtable4.Add("member_phone", this._member.baseinfo.phone);
                    }
                    hashtable4.Add("orderItem", str);
                    BaseResult result6 = new CouponBLL().ConsumeById(hashtable4);
                    if (result6.Success)
                    {
                        this.Log.Info("会员消费送券成功");
                    }
                    else
                    {
                        this.Log.Info("会员消费送券失败");
                        // Only errors at level 批明细 are stored in the failed-request table for a
                        // later retry, with the operator id added. Other failures are only logged.
                        if (result6.Level == ErrorLevel.批明细)
                        {
                            hashtable4.Add("id_user", LogonModel.user.id);
                            string jsonStr = JsonConvert.SerializeObject(hashtable4, "");
                            new Tz_Fail_RequestBLL().Add(apitype.CCC.ToString(), this._head.dh, this._member?.baseinfo?.id, ApiUrl.ConsumeById, jsonStr);
                            this.Log.Info("会员消费送券记录异常表,等待重试");
                        }
                    }
                }
                if (((this._coupons_select != null) && (this._coupons_select.Count > 0)) && this._isPay)
                {
                    Hashtable hashtable6 = new Hashtable();
                    List<Tb_Shopsp_Coupon> list14 = new List<Tb_Shopsp_Coupon>();
                    List<Tb_Spfl> list15 = new Tb_SpflBLL().GetList();
                    foreach (Line item in this._lines)
                    {
                        Tb_Spfl spfl2 = list15.FirstOrDefault<Tb_Spfl>(x => x.id == item.id_sp);
                        list14.Add(new Tb_Shopsp_Coupon { barcode = item.barcode, bm_sp = item.bm, dj = item.dj, je = item.je, je_pay = item.je_ys, mc_sp = item.mc, sl = item.sl, sp = item.id_sp, sp_type = (spfl2 != null) ? spfl2.path : null, xh = item.xh });
                    }
                    string str3 = string.Empty;
                    foreach (CouponModel model in this._coupons_select)
                    {
                        str3 = str3 + model.couponId + ",";
                    }
                    // Removes the trailing comma from the joined ids, so "a,b," becomes "a,b".
                    if (str3.Length > 1)
                    {
                        str3 = str3.Substring(0, str3.Length - 1);
                    }
                    this.Log.Info("优惠券消费 优惠券id:" + str3 + "   会员id:" + this._member?.baseinfo?.id);
                    string str2 = JsonConvert.SerializeObject(list14, "");
                    hashtable6.Add("couponId", str3);
                    hashtable6.Add("dh", this._head.dh);
                    hashtable6.Add("je", this._lines.Sum<Line>(x => x.je));
                    decimal num5 = this._head.je_ys;
                    if (new Ts_ParmBLL().Get("coupon_dxyhje_nomansong") == "1")
                    {
                        Tb_Pay jedx_pay = this._allpays.FirstOrDefault<Tb_Pay>(x => x.bm.ToUpper() == "99");
                        List<Td_Pos_Sk> list16 = this._sks.Where<Td_Pos_Sk>(delegate (Td_Pos_Sk x) {
                            if (jedx_pay != null)
                            {
                                return x.bm_pay == jedx_pay.bm;
                            }
                            return false;
                        }).ToList<Td_Pos_Sk>();
                        Tb_Pay hyq_pay = this._allpays.Where<Tb_Pay>(x => x.bm.ToUpper() == "97").FirstOrDefault<Tb_Pay>();
                        List<Td_Pos_Sk> list17 = this._sks.Where<Td_Pos_Sk>(delegate (Td_Pos_Sk x) {
                            if (hyq_pay != null)
                            {
                                return x.bm_pay == hyq_pay.bm;
                            }
                            return false;
                        }).ToList<Td_Pos_Sk>();
                        if ((list16.Count<Td_Pos_Sk>() > 0) || (list17.Count<Td_Pos_Sk>() > 0))
                        {
                            num5 = this._sks.Sum<Td_Pos_Sk>(delegate (Td_Pos_Sk x) {
                                if ((x.flag_kc == 1) || ((x.je_pay - x.je_rebate) < 0M))
                                {
                                    return -x.je_pay;
                                }
                                return (x.je_pay - x.je_rebate);
                            }) - list16.Sum<Td_Pos_Sk>(delegate (Td_Pos_Sk x) {
                                if ((x.flag_kc == 1) || ((x.je_pay - x.je_rebate) < 0M))
                                {
                                    return -x.je_pay;
                                }
                                return (x.je_pay - x.je_rebate);
                            }) - list17.Sum<Td_Pos_Sk>(delegate (Td_Pos_Sk x) {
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
                    hashtable6.Add("orderItem", str2);
                    // this.br now holds the coupon result. A failure here is logged but not
                    // returned, so later steps still run and the method may end by returning this
                    // failure.
                    this.br = new CouponBLL().ConsumeById(hashtable6);
                    // The amount split is updated only when a single selected coupon (_coupon) is
                    // known, using its je_use.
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
                if (((this._douyincoupon != null) && (this._douyincoupon.Count<douyinCoupon>() > 0)) && this._isPay)
                {
                    // Vouchers are verified one by one. The first failure returns immediately, and
                    // vouchers verified before it stay verified.
                    foreach (douyinCoupon coupon in this._douyincoupon)
                    {
                        if (this._douyincoupon != null)
                        {
                            this.Log.Info(string.Format("抖音优惠券消费 优惠券id:{0}  je:{1}   会员id:{2}", coupon.object_id, coupon.market_price, this._member?.baseinfo?.id));
                        }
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
                    Tb_Pay couponPay = null;
                    couponPay = this._allpays.FirstOrDefault<Tb_Pay>(x => x.bm.ToUpper() == "94");
                    IEnumerable<Td_Pos_Sk> enumerable = this._sks.Where<Td_Pos_Sk>(delegate (Td_Pos_Sk x) {
                        if (couponPay != null)
                        {
                            return x.bm_pay == couponPay.bm;
                        }
                        return false;
                    });
                    // this.br holds the result of the last voucher only. Its first verify_id, or
                    // else certificate_id, is written to every "94" payment line that has no
                    // bm_yhq yet, so lines that already have a code keep it.
                    if (this.br.Success && (this._douyincoupon != null) && (this._douyincoupon.Count<douyinCoupon>() > 0))
                    {
                        this.Log.Info("抖音使用优惠券消费成功，开始更新金额分摊");
                        try
                        {
                            douyinCoupon_result result7 = JsonConvert.DeserializeObject<douyinCoupon_result>(this.br.Data.ToString());
                            foreach (Td_Pos_Sk sk in enumerable)
                            {
                                if (string.IsNullOrEmpty(sk.bm_yhq))
                                {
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
                // Cost lines are recorded for items that have id_gj but no id_yyyh and are not
                // gifts (isgiving != 1). The result of AddSPCapCash is not checked.
                IEnumerable<Line> source = this._lines.Where<Line>(delegate (Line x) {
                    if (string.IsNullOrEmpty(x.id_yyyh) && !string.IsNullOrEmpty(x.id_gj))
                    {
                        return x.isgiving != 1;
                    }
                    return false;
                });
                if (source.Count<Line>() > 0)
                {
                    List<sp_cash_info> temp_list = new List<sp_cash_info>();
                    source.Foreach<Line>(delegate (Line item) {
                        temp_list.Add(new sp_cash_info { id_sp = item.id_sp, bm_sp = item.bm, mc_sp = item.mc, bm_ys = item.bm_ys, mc_ys = item.mc_ys, bz = item.bz, gg_price = item.gg_price, spec_price_yj = item.spec_price_yj, id_gj = item.id_gj, isbasegx = item.isbasegx, isgg = item.isgg, isnew = item.isnew, ispack = item.ispack, iszs = item.iszs, je = item.je, je_ys = item.je_ys, pagent_bm_ys = item.pagent_bm_ys, pagent_mc_ys = item.pagent_mc_ys, pagent_px = item.pagent_px, sl = item.sl, spgg_id_ggcap = item.spgg_id_ggcap, spgg_id_unit = item.spgg_id_unit, spgg_xs_unit = item.spgg_xs_unit, spgg_xs_unittop = item.spgg_xs_unittop, xh = item.xh, spxx_cap = item.spxx_cap, spxx_cash = item.spxx_cash });
                    });
                    Hashtable arg = new Hashtable();
                    arg.Add("id", this._head.id);
                    arg.Add("dh", this._head.dh);
                    arg.Add("id_jbr", this._head.id_jbr ?? "");
                    arg.Add("json_param", JsonConvert.SerializeObject(temp_list, ""));
                    arg.Add("bz", this._head.bz);
                    new Tb_ShopspBLL().AddSPCapCash(arg);
                }
            }
            catch (Exception exception)
            {
                this.Log.Info("FrmPayment.hy_pay" + exception.Message + exception.StackTrace);
                this.br.Success = false;
                this.br.Message.Add("支付出现异常");
            }
            return this.br;
        }
    }
}
