/*
 * Connects the retail ticket panel's controls to the member, salesperson, checkout and scan-pay
 * actions of the sale form. BindEvent looks up the named controls and attaches the click handlers.
 * Those handlers read and change the form's basket lines, member and salesperson, and open modal
 * dialogs. After each dialog they use the result either to start a new order or to clear promotion
 * data and refresh the member display. The panel and form are held in static properties, so every
 * Retail instance works on whichever pair was passed to the latest constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Model;
using System.Data;
using log4net;

namespace UI
{
    public class Retail
    {
        /// <summary>
        /// Static, so creating another Retail replaces the panel that handlers bound through
        /// earlier instances use.
        /// </summary>
        private static Panel _ticket_area { get; set; }
        /// <summary>
        /// Static sale form whose _lines, _member and _user fields every handler reads and writes.
        /// </summary>
        private static FrmLs _frmLs { get; set; }
        public Retail(Panel ticket_area, FrmLs frmLs)
        {
            _frmLs = frmLs;
            _ticket_area = ticket_area;
        }
        /// <summary>
        /// Controls.Find with true searches all nested children of the ticket panel. Only the
        /// member and salesperson labels are checked for null. Three controls route to
        /// btnPayment_Click and three to btnScanPay_Click. MouseDown fires on the press, not on
        /// release.
        /// </summary>
        public void BindEvent()
        {
            Label btnMember = _ticket_area.Controls.Find("btnMember", true).FirstOrDefault() as Label;
            if (btnMember != null) //绑定会员
            {
                btnMember.MouseDown += new MouseEventHandler(btnMember_Click);
            }
            Label btnyyy = _ticket_area.Controls.Find("btnyyy", true).FirstOrDefault() as Label;
            if (btnyyy != null) //绑定营业员
            {
                btnyyy.MouseDown += new MouseEventHandler(btnyyy_Click);
            }
            Control btnPayment = _ticket_area.Controls.Find("btnPayment", true).FirstOrDefault();//结账
            Control lblAmountTotal = _ticket_area.Controls.Find("lblAmountTotal", true).FirstOrDefault();//合计
            Control btnPayment_JZ = _ticket_area.Controls.Find("btnPayment_JZ", true).FirstOrDefault();//精准零售结账
            btnPayment.MouseDown += new MouseEventHandler(btnPayment_Click);
            lblAmountTotal.MouseDown += new MouseEventHandler(btnPayment_Click);
            btnPayment_JZ.MouseDown += new MouseEventHandler(btnPayment_Click);

            Control btnScanPay = _ticket_area.Controls.Find("btnScanPay", true).FirstOrDefault();//扫码结账
            Control lblScanIcon = _ticket_area.Controls.Find("lblScanIcon", true).FirstOrDefault();//扫码结账图标
            Control lblScanText = _ticket_area.Controls.Find("lblScanText", true).FirstOrDefault();//扫码结账文字
            btnScanPay.MouseDown += new MouseEventHandler(btnScanPay_Click);
            lblScanIcon.MouseDown += new MouseEventHandler(btnScanPay_Click);
            lblScanText.MouseDown += new MouseEventHandler(btnScanPay_Click);
        }

        /// <summary>
        /// 会员点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void btnMember_Click(object sender, EventArgs e)
        {
            //语音开始
            Utility.VoiceUtil.Send();
            // The dialog starts with the current member, possibly null. The callback below
            // re-checks member prices before storing the chosen member.
            using (FrmMember frm = new FrmMember(_frmLs._member, "0"))
            {
                frm.TransfEvent += new FrmMember.TransfDelegate(delegate (Model.Member member)
                {
                    
                    if (member != null)
                    {
                        if(_frmLs._lines != null)
                        {
                            // Prices are re-checked only when the chosen member differs from the
                            // current one; a null current member counts as different.
                            if (_frmLs._member?.baseinfo?.id != member.baseinfo.id)
                            {
                                foreach (var line in _frmLs._lines)
                                {
                                    // A 批发 member loses the fixed-discount flag on every line. For
                                    // other types, only lines flagged for member price with a
                                    // nonzero dj_ls are checked.
                                    if (member.baseinfo.flag_yhlx == (int)YHLX.批发)
                                    {
                                        line.flag_zk = 0; //会员 优惠类型  1:永久固定折扣
                                    }
                                    else if (line.flag_dj == 1 && line.dj_ls != 0)
                                    {
                                        decimal dj_hy = 0;
                                        if (member.baseinfo.flag_yhlx == (int)YHLX.批发)
                                        {
                                            dj_hy = line.dj_ls;
                                        }
                                        else if (member.baseinfo.flag_yhlx == (int)YHLX.批发2)
                                        {
                                            dj_hy = line.dj_hy;
                                        }
                                        else
                                        {
                                            // 批发3 takes dj_hy2; any type not matched above takes
                                            // dj_hy3.
                                            dj_hy = member.baseinfo.flag_yhlx == (int)YHLX.批发3 ? line.dj_hy2 : line.dj_hy3; // 0非会员价 会员优惠类型  1:会员优惠价 2:拓展会员价1 3:拓展会员价2,
                                        }
                                        // A line keeps its member-price flag only while its price
                                        // does not exceed the new member price. Example: dj 10 and
                                        // dj_hy 8 gives 10 > 8, so flag_dj becomes 0. A zero dj_hy
                                        // never clears the flag.
                                        if (dj_hy != 0 && line.dj > dj_hy)
                                        {
                                            line.flag_dj = 0; //单据会员优惠价类型
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Runs even when member is null, so clearing the member in the dialog also
                    // clears it on the form.
                    _frmLs._member = member;
                    _frmLs.BindMember(true);
                });
                frm.ShowDialog(_ticket_area);
                frm.Dispose();
            }
        }

        /// <summary>
        /// 营业员点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void btnyyy_Click(object sender, EventArgs e)
        {
            //语音开始
            Utility.VoiceUtil.Send();
            // The sender must be a Control, because its Text and Tag show the chosen salesperson;
            // btnPayment_Click and btnScanPay_Click pass the label directly.
            Control labelyyy = (Control)sender;
            using (FrmWaiter frm = new FrmWaiter(_frmLs._user))
            {
                frm.TransfEvent += new FrmWaiter.TransfDelegate(delegate (Tb_User user)
                {
                    if (user != null)
                    {
                        labelyyy.Text = user.name;
                        labelyyy.Tag = user;
                        _frmLs._user = user;
                    }
                    else
                    {
                        // A null pick resets the label to the localized prompt and removes the
                        // salesperson from the form.
                        labelyyy.Text = Utility.LangUtil.GetLanguageText("选择营业员");
                        labelyyy.Tag = null;
                        _frmLs._user = null;
                    }
                });
                frm.ShowDialog(_frmLs);
            }
        }

        /// <summary>
        /// 结账
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void btnPayment_Click(object sender, EventArgs e)
        {
            //语音开始
            Utility.VoiceUtil.Send();
            //验证
            if (_frmLs._lines == null || _frmLs._lines.Count == 0)
            {
                // Checks run in order: basket not empty, discount limit, gift minimum, forced
                // salesperson, stock. The first one that fails ends the checkout.
                using (Utility.Messages mes = new Utility.Messages("未选商品不允许结账", false))
                {
                    mes.ShowDialog();
                }
                return;
            }
            //验证折扣
            if (!_frmLs.MaxLimit())
            {
                return;
            }
            //验证赠品最低金额消费
            if (!_frmLs.MinLimit())
            {
                return;
            }
            //是否强制营业员
            int flag = 0;
            // The need_yyy local setting turns on the forced salesperson. A missing row or a value
            // that won't parse leaves flag at 0, so none is required.
            int.TryParse(new BLL.Ts_LocalBLL().Get().Where(a => a.bm == "need_yyy")?.FirstOrDefault()?.value, out flag);
            if (flag == 1 && _frmLs._user == null)
            {
                Label labelyyy = _ticket_area.Controls.Find("btnyyy", true).FirstOrDefault() as Label;
                if (labelyyy != null)
                {
                    // Opens the salesperson picker in place. Checkout continues only if a
                    // salesperson was chosen there.
                    btnyyy_Click(labelyyy, null);
                }
                if (_frmLs._user == null)
                {
                    return;
                }
            }
            //验证非库存销售
            try
            {
                // Checks lines that may not be sold without stock. A failure shows the first
                // message and stops checkout.
                BaseResult result_kc = new BLL.KcBLL().shopsp_no_fkc_xs_check(_frmLs._lines);
                if (!result_kc.Success)
                {
                    using (Utility.Messages mes = new Utility.Messages(result_kc.Message.FirstOrDefault(), true))
                    {
                        mes.ShowDialog(_frmLs);  //以模态的方式打开
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception from the stock check is only logged, and checkout goes on as if it
                // had passed.
                Log.Info(ex.Message);
            }
            // payment_ui_type "1" selects the simple payment form; any other value uses the full
            // one. Both get the same lines, member, salesperson, pay key, bill id and dh, and both
            // report a member change through refreshMember.
            if (ParamController.payment_ui_type == "1") {
                using (FrmPaymentSimple frm = new FrmPaymentSimple()) //付款
                {
                    frm._lines = _frmLs._lines;
                    frm._member = _frmLs._member;
                    frm._user = _frmLs._user;
                    frm._isPay = true;
                    frm._id_bill_origin = "";
                    frm._pay_key = _frmLs.pay_key;
                    frm._dh = BillController.dh;
                    frm._id_bill = _frmLs._id_bill;
                    frm.TransfEvent += new FrmPaymentSimple.TransfDelegate(delegate (Model.Member o)
                    {
                        refreshMember(o);
                    });
                    frm.ShowDialog(_frmLs);
                    result_fun(frm.DialogResult, frm._head);
                }
            }
            else
            {
                using (FrmPayment frm = new FrmPayment(_frmLs._lines, _frmLs._member, _frmLs._user, "", "", true, _frmLs.pay_key, id_bill: _frmLs._id_bill, dh: BillController.dh)) //付款
                {
                    frm.TransfEvent += new FrmPayment.TransfDelegate(refreshMember);
                    frm.ShowDialog(_frmLs);
                    // The handler is detached before the result is processed, so refreshMember
                    // can't run during result_fun.
                    frm.TransfEvent -= new FrmPayment.TransfDelegate(refreshMember);
                    result_fun(frm.DialogResult, frm._head);
                }
            }
        }
        /// <summary>
        /// 扫码支付
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void btnScanPay_Click(object sender, EventArgs e)
        {
            //语音开始
            Utility.VoiceUtil.Send();
            //精准零售不允许扫码支付
            if (!_frmLs.CheckJZ())
            {
                // CheckJZ returning false stops scan payment, which the comment above says is not
                // allowed for 精准零售.
                return;
            }

            //使用次卡暂不支持扫码付款
            if (_frmLs._lines.Where(a => a.id_timecard != "").Count() > 0)
            {
                // Any line whose id_timecard is not the empty string sends the cashier to the
                // normal checkout button.
                using (Utility.Messages mes = new Utility.Messages("使用次卡消费,请点击结账按钮进行结算", true))
                {
                    mes.ShowDialog();
                }
                return;
            }

            //是否强制营业员
            int flag = 0;
            int.TryParse(new BLL.Ts_LocalBLL().Get().Where(a => a.bm == "need_yyy")?.FirstOrDefault()?.value, out flag);
            if (flag == 1 && _frmLs._user == null)
            {
                Label labelyyy = _ticket_area.Controls.Find("btnyyy", true).FirstOrDefault() as Label;
                if (labelyyy != null)
                {
                    btnyyy_Click(labelyyy, null);
                }
                if (_frmLs._user == null)
                {
                    return;
                }
            }

            //验证非库存销售
            BaseResult result = new BLL.KcBLL().shopsp_no_fkc_xs_check(_frmLs._lines);
            if (!result.Success)
            {
                using (Utility.Messages mes = new Utility.Messages(result.Message.FirstOrDefault(), true))
                {
                    mes.ShowDialog(_frmLs);  //以模态的方式打开
                }
            }
            else
            {
                using (FrmPaymentScan frm = new FrmPaymentScan(_frmLs._lines, _frmLs._member, null, _frmLs._user, "", "", _frmLs._id_bill, BillController.dh))
                {
                    frm._dh = BillController.dh;
                    // Only OK completes the order. Every other result, Abort included, takes the
                    // reset path below.
                    if (frm.ShowDialog(_frmLs) == DialogResult.OK)
                    {
                        //重置
                        Log.Info("扫码结账完成");
                        _frmLs.UpdateInfo();
                        _frmLs.BeforeOrder(frm._head);
                    }
                    else
                    {

                        // Lines tied to a promotion through id_billcx or id_billcx_zsz have all
                        // promotion fields cleared, so promotions are worked out again from
                        // scratch on the next checkout attempt.
                        List<Line> lines_cx = _frmLs._lines.Where(a => a.id_billcx != "" || a.id_billcx_zsz != "").ToList();
                        if (lines_cx.Count > 0)
                        {
                            foreach (Model.Line line in lines_cx)
                            {
                                //使用促销后支付取消需要重新刷新
                                line.id_billcx = "";
                                line.id_billcx_zsz = "";
                                line.sl_cx = 0;
                                line.rulename_cx = "";
                                line.rulename_cx_zsz = "";
                                line.cx_examine = "";
                                line.cx_style_name = "";
                                line.cx_zh_group = "";
                                line.preferential = "";
                                line.style = "";
                                line.sl_cx_zsz = 0;
                                line.exec_zs_cx = false;
                            }
                        }

                        // Rebinding refreshes the display after the promotion fields are cleared.
                        _frmLs.BindMember(true);
                    }
                }

            }
        }

        /// <summary>
        /// Handles the dialog result for both payment forms. OK resets the form for a new order
        /// with the saved head. Abort only refreshes the display and keeps the lines and their
        /// promotions. Any other result clears the promotion fields as in btnScanPay_Click.
        /// </summary>
        private void result_fun(DialogResult result,Model.Td_Pos_1 head)
        {
            if (result == DialogResult.OK)
            {
                Log.Info("付款完成重置界面");
                _frmLs.UpdateInfo();
                _frmLs.BeforeOrder(head);
            }
            else if (result == DialogResult.Abort)
            {
                _frmLs.UpdateInfo();
            }
            else
            {
                List<Line> lines_cx = _frmLs._lines.Where(a => a.id_billcx != "" || a.id_billcx_zsz != "").ToList();
                if (lines_cx.Count > 0)
                {
                    foreach (Model.Line line in lines_cx)
                    {
                        //使用促销后支付取消需要重新刷新
                        line.id_billcx = "";
                        line.id_billcx_zsz = "";
                        line.sl_cx = 0;
                        line.rulename_cx = "";
                        line.rulename_cx_zsz = "";
                        line.cx_examine = "";
                        line.cx_style_name = "";
                        line.cx_zh_group = "";
                        line.preferential = "";
                        line.style = "";
                        line.sl_cx_zsz = 0;
                        line.exec_zs_cx = false;
                    }
                }
                _frmLs.BindMember(true);
            }
        }

        /// <summary>
        /// Called from the payment forms when a member is chosen there. It may run after the sale
        /// form's handle is gone or the form is disposed, and these guards skip the update then.
        /// </summary>
        private void refreshMember(Model.Member o)
        {
            try
            {
                if (!_frmLs.IsHandleCreated)
                    return;
                if (_frmLs.IsDisposed)
                    return;
                // Switching from one member to a different member clears both the discount flag
                // and the member-price flag on every line.
                if (o != null && _frmLs._member != null && _frmLs._lines != null && _frmLs._member.baseinfo.id != o.baseinfo.id)
                {
                    foreach (var line in _frmLs._lines)
                    {
                        line.flag_zk = 0; //会员 优惠类型  1:永久固定折扣
                        line.flag_dj = 0; //单据会员优惠价类型
                    }
                }
                else if (o != null && _frmLs._lines != null)
                {
                    // This branch handles a new member when no member was set before, or the same
                    // member again. With no previous member the ids differ and prices are
                    // re-checked as in btnMember_Click. With the same member nothing changes.
                    if (_frmLs._member?.baseinfo?.id != o.baseinfo.id) {
                    foreach (var line in _frmLs._lines)
                    {
                        if (o.baseinfo.flag_yhlx == (int)YHLX.批发)
                        {
                                line.flag_zk = 0; //会员 优惠类型  1:永久固定折扣
                        }
                        else if (line.flag_dj == 1 && line.dj_ls != 0)
                        {
                            decimal dj_hy = 0;
                            if (o.baseinfo.flag_yhlx == (int)YHLX.批发)
                            {
                                dj_hy = line.dj_ls;
                            }
                            else if (o.baseinfo.flag_yhlx == (int)YHLX.批发2)
                            {
                                dj_hy = line.dj_hy;
                            }
                            else
                            {
                                dj_hy = o.baseinfo.flag_yhlx == (int)YHLX.批发3 ? line.dj_hy2 : line.dj_hy3; // 0非会员价 会员优惠类型  1:会员优惠价 2:拓展会员价1 3:拓展会员价2,
                            }

                            if (dj_hy != 0 && line.dj > dj_hy)
                            {
                                line.flag_dj = 0; //单据会员优惠价类型
                            }
                        }
                    }
                    }
                }
                // Stored even when o is null, which removes the member from the form.
                _frmLs._member = o;
                _frmLs.BindMember(true);
                Log.Info("付款界面选择会员异步回调");
            }
            catch (Exception ex)
            {
                // Errors are logged with their stack trace and not rethrown, so the payment form's
                // callback does not fail.
                Log.Error("关闭支付页面，回调刷新绑定:" + ex.Message + ex.StackTrace);
            }


        }

        #region 日志
        /// <summary>
        /// Static logger shared by all instances under the SYSLOG name.
        /// </summary>
        protected static ILog Log = LogManager.GetLogger("SYSLOG");
        #endregion
    }
}
