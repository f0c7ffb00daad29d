/*
 * Builds the two checkout buttons on a FrmLsTable's pay panel and runs the checkout flows they
 * start. Builder sizes a scan-pay XPanel and a payment XPanel from the panel width and wires each
 * button's inner labels to the same click handler as the button. The handlers check
 * _frmLsTable._lines, run the KcBLL stock check, may require a user through needyyy, then open a
 * payment dialog modally. On OK the dialog's head, lines and sks go to BeforeOrder; on other
 * results promotion fields are cleared from the lines and the grid is refilled. Member changes
 * raised by the payment dialog pass through refreshMember into BindMember, which reprices the
 * lines.
 */
using BLL;
using log4net;
using Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Utility;

namespace UI
{
    public class PayTableBuild
    {
        /// <summary>
        /// Shared logger named "SYSLOG"; BindMember writes repricing failures to it.
        /// </summary>
        protected static ILog Log = LogManager.GetLogger("SYSLOG");

        /// <summary>
        /// Host panel for the buttons; Builder reads its Width to size them and may shrink it on
        /// small screens.
        /// </summary>
        public Panel _Panle_Pay { get; set; }

        /// <summary>
        /// The table form whose _lines, _member, _user, _id_bill and pay_key every handler reads
        /// and writes.
        /// </summary>
        public FrmLsTable _frmLsTable { get; set; }

        /// <summary>
        /// Only stores the references; Builder must be called afterwards to create and wire the
        /// controls.
        /// </summary>
        public PayTableBuild(FrmLsTable frmLsTable, Panel Panle_Pay)
        {
            this._frmLsTable = frmLsTable;
            this._Panle_Pay = Panle_Pay;

        }
        /// <summary>
        /// Each call adds a new pair of buttons to _Panle_Pay, sized from the panel's current
        /// Width.
        /// </summary>
        public void Builder()
        {
            // The primary screen size is read only for the small-screen check at the end of
            // Builder.
            var fullHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
            var fullWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;

            // Width is the panel width / 2.5 minus 5, so a 500-pixel panel gives a 195-pixel
            // button at x = 11.
            XPanel btnScanPay = new XPanel()
            {
                Anchor = AnchorStyles.Bottom | AnchorStyles.Left,
                Location = new System.Drawing.Point(11, 0),
                Name = "btnScanPay",
                Size = new System.Drawing.Size(Convert.ToInt32(this._Panle_Pay.Width / 2.5) - 5, 54),
                TabIndex = 3,
                _BackColor = System.Drawing.Color.FromArgb(30, 180, 152),
            };
            _Panle_Pay.Controls.Add(btnScanPay);

            Label lblScanIcon = new Label()
            {
                Name = "lblScanIcon",
                Image = Properties.Resources.ScanIcon,
                ImageAlign = System.Drawing.ContentAlignment.MiddleCenter,
                Location = new System.Drawing.Point(3, 11),
                Size = new System.Drawing.Size(32, 32),
            };
            btnScanPay.Controls.Add(lblScanIcon);

            Label lblScanText = new Label()
            {
                Name = "lblScanText",
                AutoSize = true,
                Font = new System.Drawing.Font(Utility.PublicUtil.DefaultFontName, 20F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel),
                ForeColor = System.Drawing.Color.White,
                Text = LangUtil.GetLanguageText("扫码支付"),
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter,
                Location = new System.Drawing.Point(40, 15),
                Size = new System.Drawing.Size(40, 27),
            };
            btnScanPay.Controls.Add(lblScanText);

            // Wiring the icon, the text and the panel means a click anywhere on the button starts
            // scan pay.
            lblScanIcon.Click += this.btnScanPay_Click;
            lblScanText.Click += this.btnScanPay_Click;
            btnScanPay.Click += this.btnScanPay_Click;

            // Starts 10 pixels past the scan button's base width and takes 1.5 times that base
            // minus 30; for a 500-pixel panel that is x = 210 and width 270.
            XPanel btnPayment = new XPanel()
            {
                //默认不向右边放大
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                Location = new System.Drawing.Point(Convert.ToInt32(_Panle_Pay.Width / 2.5) + 10, 0),
                Margin = new System.Windows.Forms.Padding(0),
                Name = "btnPayment",
                Size = new System.Drawing.Size(Convert.ToInt32(_Panle_Pay.Width / 2.5 * 1.5) - 30, 54),
                TabIndex = 4,
                BackgroundImageLayout = ImageLayout.None,
                _BackColor = System.Drawing.Color.FromArgb(243, 150, 26)
            };
            _Panle_Pay.Controls.Add(btnPayment);

            // Placed in the horizontal centre of btnPayment: (270 - 100) / 2 = 85 for the
            // 500-pixel example.
            Label lblPaymentText = new Label()
            {
                AutoSize = false,
                BackColor = System.Drawing.Color.Transparent,
                Cursor = System.Windows.Forms.Cursors.Hand,
                Font = new System.Drawing.Font(Utility.PublicUtil.DefaultFontName, 20F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel),
                ForeColor = System.Drawing.Color.White,
                Location = new System.Drawing.Point((btnPayment.Width - 100) / 2, 15),
                Name = "btnPayment_JZ",
                Size = new System.Drawing.Size(100, 27),
                TabIndex = 0,
                Text = LangUtil.GetLanguageText("结账"),
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter,
            };
            btnPayment.Controls.Add(lblPaymentText);

            lblPaymentText.Click += this.btnPayment_Click;
            btnPayment.Click += this.btnPayment_Click;

            // Only when the screen is both under 768 high and under 1024 wide; anchoring left and
            // right makes btnPayment stretch or shrink with the panel.
            if (fullHeight < 768 && fullWidth < 1024)
            {
                //向右边放大,覆盖
                btnPayment.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                // Shrinking the panel by 100 also narrows the right-anchored btnPayment by 100,
                // e.g. 270 to 170.
                _Panle_Pay.Width -= 100;
                // Re-centred because the earlier X was based on the old width; 170 gives (170 -
                // 100) / 2 = 35.
                lblPaymentText.Location = new System.Drawing.Point((btnPayment.Width - 100) / 2, 15);
            }
        }

        /// <summary>
        /// Steps run in order: empty-lines check, MaxLimit, stock check, optional user requirement,
        /// then the payment dialog; any failing step ends the click.
        /// </summary>
        public void btnPayment_Click(object sender, EventArgs e)
        {
            if (_frmLsTable._lines == null || _frmLsTable._lines.Count == 0)
            {
                using (Messages msg = new Messages("未选商品不允许结账", false))
                {
                    msg.ShowDialog();
                    return;
                }
            }

            // A false result from MaxLimit ends the click with no further message here.
            if (!_frmLsTable.MaxLimit()) return;

            List<Line> lines = _frmLsTable._lines;
            KcBLL subBll = new KcBLL();
            // Only the first message of a failed stock check is shown.
            var check = subBll.shopsp_no_fkc_xs_check(lines);
            if (!check.Success)
            {
                string msgs = check.Message.FirstOrDefault();
                using (Messages msg = new Messages(msgs))
                {
                    msg.ShowDialog(_frmLsTable);
                }
                return;
            }

            int need_yyy = 0;
            // The setting is found by bm "need_yyy"; with no such row the value is null, TryParse
            // fails and leaves need_yyy at 0, so no user is required.
            string fldNeedYyy = new Ts_LocalBLL().Get().Where(a => a.bm == "need_yyy").FirstOrDefault()?.value;

            int.TryParse(fldNeedYyy, out need_yyy);
            if (need_yyy == 1 && _frmLsTable._user == null)
            {
                needyyy();
                // If needyyy left _user null (dialog closed without choice, or no "btnyyy" label
                // found), checkout stops.
                if (_frmLsTable._user == null) return;
            }

            // payment_ui_type "1" selects FrmPaymentSimple; any other value uses FrmPayment with
            // the same arguments.
            if (ParamController.payment_ui_type == "1")
            {
                using (FrmPaymentSimple dialog = new FrmPaymentSimple(_frmLsTable._lines, _frmLsTable._member, _frmLsTable._user, "", "", true, _frmLsTable.pay_key, null, null, true, _frmLsTable._id_bill, BillController.dh))
                {
                    // Member changes made inside the dialog reprice the table's lines through
                    // refreshMember.
                    dialog.TransfEvent += (Member o) =>
                    {
                        refreshMember(o);
                    };
                    var result = dialog.ShowDialog(_frmLsTable);
                    result_fun(result, dialog._head, dialog._lines, dialog._sks);
                }
            }
            else
            {
                using (FrmPayment dialog = new FrmPayment(_frmLsTable._lines, _frmLsTable._member, _frmLsTable._user, "", "", true, _frmLsTable.pay_key, null, null, true, _frmLsTable._id_bill, BillController.dh))
                {
                    dialog.TransfEvent += refreshMember;
                    var result = dialog.ShowDialog(_frmLsTable);
                    result_fun(result, dialog._head, dialog._lines, dialog._sks);

                    // The handler is removed once the dialog has returned and its result has been
                    // processed.
                    dialog.TransfEvent -= refreshMember;
                }
            }
        }

        /// <summary>
        /// Uses CheckJZ, which also rejects a zero or negative total; unlike btnPayment_Click it
        /// does not call MaxLimit.
        /// </summary>
        public void btnScanPay_Click(object sender, EventArgs e)
        {
            if (!CheckJZ()) return;
            //不能使用次卡进行扫码支付
            var shikaCount = _frmLsTable._lines.Where(a => a.id_timecard != "").Count();
            if (shikaCount > 0)
            {
                using (Messages msg = new Messages("使用次卡消费,请点击结账按钮进行结算"))
                {
                    msg.ShowDialog();
                }

                return;
            }

            List<Line> lines = _frmLsTable._lines;
            KcBLL subBll = new KcBLL();
            var check = subBll.shopsp_no_fkc_xs_check(lines);
            if (!check.Success)
            {
                string msgs = check.Message.FirstOrDefault();
                using (Messages msg = new Messages(msgs))
                {
                    msg.ShowDialog(_frmLsTable);
                }
                return;
            }

            int need_yyy = 0;
            string fldNeedYyy = new Ts_LocalBLL().Get().Where(a => a.bm == "need_yyy").FirstOrDefault()?.value;

            int.TryParse(fldNeedYyy, out need_yyy);
            if (need_yyy == 1 && _frmLsTable._user == null)
            {
                needyyy();
                if (_frmLsTable._user == null) return;
            }

            // Unlike result_fun, Abort gets no separate handling here: every non-OK result takes
            // the reset path.
            using (FrmPaymentScan dialog = new FrmPaymentScan(_frmLsTable._lines, _frmLsTable._member, null, _frmLsTable._user, "", "", _frmLsTable._id_bill, BillController.dh))
            {
                if (dialog.ShowDialog(_frmLsTable) == DialogResult.OK)
                {
                    //保存销售单
                    _frmLsTable.UpdateInfo();
                    _frmLsTable.BeforeOrder(dialog._head, dialog._lines, dialog._sks);
                }
                else
                {
                    // Lines carrying either promotion id have all promotion fields reset; Fill
                    // then redraws every line, not just the reset ones.
                    List<Line> cxlines = _frmLsTable._lines.Where(a => a.id_billcx != "" || a.id_billcx_zsz != "").ToList();
                    if (cxlines.Count > 0)
                    {
                        //退回扫码，重新恢复希望单中的销售单，重新计算
                        foreach (var line in cxlines)
                        {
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
                    this._frmLsTable.buildLine.Fill(this._frmLsTable._lines);
                }
            }
        }

        /// <summary>
        /// Refreshes the member label and reprices every line for _frmLsTable._member, which may be
        /// null.
        /// </summary>
        private void BindMember()
        {
            try
            {
                // Searches all nested controls of panel_head_area; if no Label named "btnMember"
                // exists, the label update is skipped but repricing still runs.
                var label = this._frmLsTable.panel_head_area.Controls.Find("btnMember", true).FirstOrDefault();
                if (label is Label)
                {
                    label.Tag = _frmLsTable._member;
                    // A null member shows the localized prompt; names over 7 characters show their
                    // first 5 plus "...", so a 9-character name becomes 5 characters and "...".
                    label.Text = _frmLsTable._member == null ? LangUtil.GetLanguageText("选择会员") : _frmLsTable._member?.baseinfo?.name?.Length > 7 ? _frmLsTable._member?.baseinfo?.name?.Substring(0, 5) + "..." : _frmLsTable._member?.baseinfo?.name;
                }

                PriceFactory priceFactory = new PriceFactory();                

                var _lines = _frmLsTable._lines;
                // Execute takes the list by ref, so the result is written back to
                // _frmLsTable._lines in case it now refers to a different list.
                priceFactory.Create().Execute(_frmLsTable._member, ref _lines);
                _frmLsTable._lines = _lines;

                _frmLsTable.buildLine.Fill(this._frmLsTable._lines);

            }
            catch (Exception ex)
            {
                // Failures are logged with message and stack trace and not rethrown, so the caller
                // carries on.
                Log.Error("绑定会员，价格重算:" + ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// 结账校验
        /// </summary>
        /// <returns></returns>
        private bool CheckJZ()
        {
            // Returns false after showing a message; only btnScanPay_Click uses it.
            if (_frmLsTable._lines == null || _frmLsTable._lines.Count == 0)
            {
                using (Messages msg = new Messages("未选商品不能结账", false))
                {
                    msg.ShowDialog();
                    return false;
                }
            }
            // A total je_ys of zero or below, e.g. lines summing to 0, is refused for scan pay.
            if (_frmLsTable._lines.Sum(t => t.je_ys) <= 0)
            {
                using (Messages msg = new Messages("请使用现金收款", false))
                {
                    msg.ShowDialog();
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 结账返回会员价格重算
        /// </summary>
        private void refreshMember(Member o)
        {
            try
            {
                // This branch runs when an old and a new member both exist with different ids:
                // every line loses flag_zk and flag_dj.
                if (o != null && _frmLsTable._member != null && _frmLsTable._lines != null && _frmLsTable._member.baseinfo.id != o.baseinfo.id)
                {
                    foreach (Line line in _frmLsTable._lines)
                    {
                        line.flag_zk = 0;
                        line.flag_dj = 0;
                    }
                }
                else if (o != null && _frmLsTable._lines != null)
                {
                    //修改会员价中如果之前的会员价不存在了，则重新计算
                    if (_frmLsTable._member?.baseinfo?.id != o.baseinfo.id)
                    {
                        foreach (Line line in _frmLsTable._lines)
                        {
                            // For this member type only the flag_zk flag is cleared; flag_dj is
                            // left as it is.
                            if (o.baseinfo.flag_yhlx == (int)YHLX.批发)
                            {
                                line.flag_zk = 0;
                            }
                            else if (line.flag_dj == 1 && line.dj_ls != 0)
                            {
                                //价格取等级价
                                decimal dj = o.baseinfo.flag_yhlx == (int)YHLX.批发 ? line.dj_ls : o.baseinfo.flag_yhlx == (int)YHLX.批发2 ? line.dj_hy : o.baseinfo.flag_yhlx == (int)YHLX.批发3 ? line.dj_hy2 : line.dj_hy3;
                                //如果当前会员没有会员价,则取消会员价
                                if (dj != 0 && line.dj > dj)
                                {
                                    line.flag_dj = 0;
                                }
                            }
                        }
                    }
                }
                // The member is stored even when o is null, then labels and prices are rebuilt; an
                // exception anywhere above skips both steps.
                _frmLsTable._member = o;
                BindMember();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// OK saves info and passes the dialog's head, lines and sks to BeforeOrder; Abort only
        /// saves info; any other result clears promotion data and refills the grid.
        /// </summary>
        private void result_fun(DialogResult result, Td_Pos_1 head, List<Line> lines, List<Td_Pos_Sk> sks)
        {
            if (result == DialogResult.OK)
            {
                //保存销售单
                _frmLsTable.UpdateInfo();
                _frmLsTable.BeforeOrder(head, lines, sks);
            }
            else if (result == DialogResult.Abort)
            {
                //保存
                _frmLsTable.UpdateInfo();
            }
            else
            {
                List<Line> cxlines = _frmLsTable._lines.Where(a => a.id_billcx != "" || a.id_billcx_zsz != "").ToList();
                if (cxlines.Count > 0)
                {
                    foreach (var line in cxlines)
                    {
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
                this._frmLsTable.buildLine.Fill(this._frmLsTable._lines);
            }
        }

        /// <summary>
        /// 要营业员
        /// </summary>
        private void needyyy()
        {
            // Searches the whole form for a Label named "btnyyy"; if none exists no dialog opens
            // and _user is unchanged.
            var label = this._frmLsTable.Controls.Find("btnyyy", true).FirstOrDefault();
            Label labelyyy;
            if ((labelyyy = (label as Label)) != null)
            {
                // FrmWaiter starts from the current _user; its TransfEvent writes the choice to
                // the label and to _frmLsTable._user.
                using (FrmWaiter dialog = new FrmWaiter(_frmLsTable._user))
                {
                    dialog.TransfEvent += delegate (Tb_User user)
                    {
                        if (user != null)
                        {
                            // Same truncation as the member label: names over 7 characters show
                            // their first 5 plus "...".
                            labelyyy.Text = user.name.Length > 7 ? user.name.Substring(0, 5) + "..." : user.name;
                            labelyyy.Tag = user;
                            _frmLsTable._user = user;
                        }
                        else
                        {
                            // A null choice shows "无" and clears both the label's Tag and _user,
                            // so the caller stops checkout.
                            labelyyy.Text = "无";
                            labelyyy.Tag = null;
                            _frmLsTable._user = null;
                        }
                    };
                    dialog.ShowDialog(_frmLsTable);
                }
            }
        }
    }
}
