/*
 * Collects payment for the cart. OnLoad loads the pay methods and digit settings, creates one
 * button per method, selects a default method and reprices. Pay records the typed amount under the
 * selected method through Tender, which adds a Td_Pos_Sk row once MemberTender accepts it. When
 * nothing is left due, Finish builds the head and body from the cart, then saves, runs hy_pay,
 * transfers, announces and prints before closing with OK. Due is the cart's je_ys total minus the
 * collected je total. A failure shows a Tip and keeps the dialog open.
 */
using BLL;
using Model;
using Model.Enums;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Utility;

namespace UI
{
    /// <summary>
    /// 收款：按支付方式（tb_pay）收齐应收，现金可多收找零；收齐后单据由购物车生成，
    /// 保存（td_pos_*）、会员支付（hy_pay）、转入零售表（td_ls_*）并打印小票，以 DialogResult.OK 交回 _head、_lines、_sks
    /// </summary>
    public partial class FrmPayment
    {
        /// <summary>
        /// 在收款界面换了会员
        /// </summary>
        public delegate void TransfDelegate(Member member);
        /// <summary>
        /// Raised from btnMember_Click after _member is updated and before repricing.
        /// </summary>
        public event TransfDelegate TransfEvent;

        #region 收银传入与交回
        /// <summary>
        /// Reprice and BuildBill can replace this list through ref, so callers should read it back
        /// from this field.
        /// </summary>
        public List<Line> _lines = new List<Line>();
        public Member _member;
        public Tb_User _user;
        public string _id_bill_origin = "";
        public string _rqCode = "";
        public bool _isPay = true;
        /// <summary>
        /// 默认选中的支付方式编码（tb_pay.bm），空为现金
        /// </summary>
        public string _pay_key = "";
        public bool _isprint = true;
        /// <summary>
        /// Used as the id of both the head and every collection row, so a retried Finish writes the
        /// same bill id.
        /// </summary>
        public string _id_bill = "";
        public string _dh = "";
        public Td_Pos_1 _head;
        public List<Td_Pos_2> _body;
        /// <summary>
        /// Collected rows in order. xh is the row count at the time of adding plus 1.
        /// </summary>
        public List<Td_Pos_Sk> _sks = new List<Td_Pos_Sk>();
        #endregion

        #region 会员支付（hy_pay）
        public List<Tb_Pay> _allpays = new List<Tb_Pay>();
        /// <summary>
        /// Reset to success by Finish before each hy_pay run.
        /// </summary>
        private BaseResult br = new BaseResult { Success = true };
        /// <summary>
        /// 选了积分抵现
        /// </summary>
        public bool select_jfdx;
        public List<Member_More> _member_mores = new List<Member_More>();
        public string _pay_pwd_czk = "";
        /// <summary>
        /// 会员免密支付
        /// </summary>
        public bool hy_isallow_freepay;
        /// <summary>
        /// 次卡支付的收款行
        /// </summary>
        public Td_Pos_Sk _ckPay;
        public List<Timescard_Query> _timescard;
        public List<CouponModel> _coupons_select = new List<CouponModel>();
        public CouponModel _coupon;
        public List<douyinCoupon> _douyincoupon;
        /// <summary>
        /// When hy_pay fails, Finish removes every collection row whose pay id is listed here and
        /// then empties the list.
        /// </summary>
        private readonly List<string> rollback_sks = new List<string>();
        /// <summary>
        /// Keeps 2 when je_digit is missing. A value that is present but not a number leaves 0,
        /// because TryParse then writes 0.
        /// </summary>
        private int _je_digit = 2;
        private string _use_morecardxf;
        /// <summary>
        /// Id of the first stored-value pay method, or null when there is none.
        /// </summary>
        private string _id_pay_czk;
        #endregion

        /// <summary>
        /// 简易收款：点支付方式即收款
        /// </summary>
        protected bool simple;
        /// <summary>
        /// The selected method. It is null only when no pay methods are loaded, and Tender then
        /// refuses.
        /// </summary>
        private Tb_Pay _pay;
        /// <summary>
        /// Overwritten by each accepted tender. BuildBill stores it as je_zh and adds it to je_ss.
        /// </summary>
        private decimal _je_zh;
        private readonly FlowLayoutPanel flpPays;
        private readonly TextBox txtAmount;
        private readonly Label lblYs;
        private readonly Label lblSs;
        private readonly Label lblDs;
        private readonly Label lblZl;
        protected readonly ListBox lstSks;

        public FrmPayment()
        {
            Font font = new Font(PublicUtil.DefaultFontName, PublicUtil.DefaultFontSize18, GraphicsUnit.Pixel);
            // Captions sit at x = 20 and values at x = 90, with rows 35 pixels apart.
            Label Caption(string text, int y) => new Label { Text = LangUtil.GetLanguageText(text), Font = font, Location = new Point(20, y), Size = new Size(70, 30) };
            Label Value(string name, int y) => new Label { Name = name, Font = new Font(font, FontStyle.Bold), Location = new Point(90, y), Size = new Size(150, 30), Text = "0.00" };
            lblYs = Value("lblYs", 20);
            lblSs = Value("lblSs", 55);
            lblDs = Value("lblDs", 90);
            lblZl = Value("lblZl", 125);
            txtAmount = new TextBox { Name = "txtAmount", Font = font, Location = new Point(20, 165), Size = new Size(220, 30) };
            // Retyping the amount recomputes the change shown.
            txtAmount.TextChanged += (s, e) => ShowChange();
            flpPays = new FlowLayoutPanel { Name = "flpPays", Location = new Point(260, 20), Size = new Size(320, 170), AutoScroll = true };
            lstSks = new ListBox { Name = "lstSks", Font = font, Location = new Point(20, 210), Size = new Size(560, 100) };
            Button btnMember = new Button { Name = "btnMember", Text = LangUtil.GetLanguageText("会员"), Font = font, Location = new Point(20, 325), Size = new Size(120, 40) };
            Button btnOk = new Button { Name = "btnOk", Text = LangUtil.GetLanguageText("确定"), Font = font, Location = new Point(330, 325), Size = new Size(120, 40) };
            Button btnCancel = new Button { Name = "btnCancel", Text = LangUtil.GetLanguageText("取消"), Font = font, Location = new Point(460, 325), Size = new Size(120, 40), DialogResult = DialogResult.Cancel };
            btnMember.Click += btnMember_Click;
            btnOk.Click += (s, e) => Pay();
            Controls.AddRange(new Control[] { Caption("应收", 20), Caption("已收", 55), Caption("待收", 90), Caption("找零", 125), lblYs, lblSs, lblDs, lblZl, txtAmount, flpPays, lstSks, btnMember, btnOk, btnCancel });
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            Dialog("收款", new Size(600, 385));
        }

        /// <summary>
        /// Chains to this() so the controls exist before the fields are set. OnLoad reads these
        /// fields later. A null coupons_select becomes an empty list.
        /// </summary>
        public FrmPayment(List<Line> lines, Member member, Tb_User user, string id_bill_origin, string rqCode, bool isPay, string pay_key,
            List<CouponModel> coupons_select = null, List<douyinCoupon> douyincoupon = null, bool isprint = true, string id_bill = "", string dh = "") : this()
        {
            _lines = lines;
            _member = member;
            _user = user;
            _id_bill_origin = id_bill_origin;
            _rqCode = rqCode;
            _isPay = isPay;
            _pay_key = pay_key;
            _coupons_select = coupons_select ?? new List<CouponModel>();
            _douyincoupon = douyincoupon;
            _isprint = isprint;
            _id_bill = id_bill;
            _dh = dh;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            _allpays = new Tb_PayBLL().Get();
            int.TryParse(new Ts_LocalBLL().Get().FirstOrDefault(t => t.bm == "je_digit")?.value ?? "2", out _je_digit);
            _use_morecardxf = new Ts_ParmBLL().Get("use_morecardxf");
            _id_pay_czk = _allpays.FirstOrDefault(t => t.flag_type == (int)PayFlagType.储值)?.id;
            foreach (Tb_Pay pay in _allpays)
            {
                // Tag holds the pay method so SelectPay can highlight the button by reference.
                Button button = new Button { Name = "pay_" + pay.id, Text = pay.mc, Tag = pay, Font = txtAmount.Font, Size = new Size(100, 40) };
                button.Click += (s, ev) =>
                {
                    SelectPay(pay);
                    // In simple mode one click both selects the method and tenders the amount
                    // currently in the box.
                    if (simple)
                    {
                        Pay();
                    }
                };
                flpPays.Controls.Add(button);
            }
            // The default method is the one whose bm equals _pay_key, else the first cash method,
            // else the first method.
            SelectPay(_allpays.FirstOrDefault(t => t.bm == _pay_key) ?? _allpays.FirstOrDefault(t => t.flag_type == (int)PayFlagType.现金) ?? _allpays.FirstOrDefault());
            Reprice();
        }

        private decimal Due()
        {
            // For example, a receivable of 100 with 30 collected leaves 70 due. Tenders are capped
            // at the amount due, so they never push this below zero.
            return _lines.Sum(t => t.je_ys) - _sks.Sum(t => t.je);
        }

        protected void SelectPay(Tb_Pay pay)
        {
            _pay = pay;
            foreach (Control button in flpPays.Controls)
            {
                // Highlights only the button whose Tag is this exact pay object and resets the
                // others.
                button.BackColor = button.Tag == pay ? Color.FromArgb(243, 150, 26) : SystemColors.Control;
            }
        }

        /// <summary>
        /// 促销一轮后刷新金额：结账打开收款时（实时促销开或关）与收款时换了会员后
        /// </summary>
        private void Reprice()
        {
            new PriceFactory().Create().Execute(_member, ref _lines, true);
            RefreshAmount();
        }

        private void RefreshAmount()
        {
            lblYs.Text = _lines.Sum(t => t.je_ys).ToString("0.00");
            lblSs.Text = _sks.Sum(t => t.je).ToString("0.00");
            lblDs.Text = Due().ToString("0.00");
            lstSks.Items.Clear();
            // One entry per row in the form "name  amount". A pay id that is not among the loaded
            // methods shows only the amount.
            lstSks.Items.AddRange(_sks.Select(t => _allpays.FirstOrDefault(p => p.id == t.id_pay)?.mc + "  " + t.je.ToString("0.00")).ToArray());
            // Prefills the box with the remaining due and selects it so typing replaces it.
            // Setting Text runs ShowChange, which resets the change to 0.
            txtAmount.Text = Due().ToString("0.00");
            txtAmount.SelectAll();
            txtAmount.Focus();
        }

        private void ShowChange()
        {
            decimal.TryParse(txtAmount.Text, out decimal amount);
            // Change is the typed amount minus due, floored at zero. For example, 37.50 due with
            // 50 typed gives 12.50. Text that is not a number counts as 0.
            lblZl.Text = Math.Max(0, amount - Due()).ToString("0.00");
        }

        /// <summary>
        /// 以选中的支付方式收下输入的金额，收齐后结账
        /// </summary>
        private void Pay()
        {
            decimal.TryParse(txtAmount.Text, out decimal amount);
            // Tenders while something is due, or when nothing has been collected yet. This lets a
            // zero-total bill record one zero row and go straight to Finish.
            if ((Due() > 0 || _sks.Count == 0) && !Tender(amount))
            {
                return;
            }
            // A partial payment leaves the dialog open with the remaining due in the box.
            if (Due() <= 0)
            {
                Finish();
            }
        }

        /// <summary>
        /// 收一笔：金额要大于 0；只有现金可以多收（多出的为找零）；会员支付方式先问清卡、密码或券（MemberTender）
        /// </summary>
        public bool Tender(decimal amount)
        {
            decimal due = Due();
            // Checked in order: a missing method, an amount of zero or less while something is
            // due, and a non-cash amount above due. For example, with 80 due, a card amount of 100
            // is refused, while cash of 100 is accepted.
            string refusal = _pay == null ? "没有可用的支付方式" : (amount <= 0 && due > 0 ? "请输入收款金额" : (amount > due && _pay.flag_type != (int)PayFlagType.现金 ? "非现金收款不能大于待收金额" : null));
            if (refusal != null)
            {
                Tip(refusal);
                return false;
            }
            // Records at most the amount due. Cash of 100 against 80 due records 80 and leaves 20
            // as change.
            decimal je = Math.Min(amount, due);
            Td_Pos_Sk sk = new Td_Pos_Sk
            {
                id = Guid.NewGuid().ToString(), id_bill = _id_bill, xh = _sks.Count + 1, id_pay = _pay.id, bm_pay = _pay.bm, je = je, je_pay = je, flag_sk = 1,
                dh_pay = _dh, rq_create = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
            };
            // If MemberTender refuses, no row is added and _je_zh keeps its previous value.
            if (!MemberTender(sk))
            {
                return false;
            }
            _je_zh = amount - je;
            _sks.Add(sk);
            RefreshAmount();
            return true;
        }

        /// <summary>
        /// 收齐后：保存单据、会员支付（失败时退回储值卡收款，单据留在 td_pos_*，可重新收款）、转入零售表、打印小票、收款播报
        /// </summary>
        protected void Finish()
        {
            // Rebuilt on every attempt, so a retry after a rollback uses the current rows.
            BuildBill();
            SaveBillBLL bll = new SaveBillBLL();
            BaseResult result = bll.Save(_head, _body, _sks);
            if (result.Success)
            {
                br = new BaseResult { Success = true };
                result = hy_pay();
                // After a failed member payment, the rolled-back rows are removed and the amounts
                // refreshed, so the cashier can collect again. The result stays failed, so the Tip
                // below is still shown.
                if (!result.Success && rollback_sks.Count > 0)
                {
                    _sks.RemoveAll(t => rollback_sks.Contains(t.id_pay));
                    _member_mores.Clear();
                    rollback_sks.Clear();
                    RefreshAmount();
                }
                if (result.Success)
                {
                    // CardBalance runs only after hy_pay succeeds.
                    CardBalance();
                }
            }
            if (result.Success)
            {
                result = bll.Transfer(_head.id, _head, _body, _sks);
            }
            if (!result.Success)
            {
                Log.Info("结账失败 " + _dh + ":" + string.Join(";", result.Message));
                Tip(string.Join("\r\n", result.Message));
                return;
            }
            // A mismatch between collected and receivable amounts is only logged, and checkout
            // continues.
            if (!bll.CheckData(_head.id).Success)
            {
                Log.Info("单据收款与应收不符:" + _head.dh);
            }
            Log.Info("结账完成 " + _head.dh);
            // The announcement uses the received total and the method selected last, even when
            // several methods were used.
            new Hardware().AsyncCall(VoiceType.PayMoney, _head.je_ss, _pay.mc, _pay.flag_type);
            if (_isprint)
            {
                new PrinterBLL().JZ_Print(_lines, _head, _body, _sks, _member, _timescard, ParamController.test_model);
            }
            // The caller reads _head, _lines and _sks after this OK result.
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// 单头、明细由购物车生成；有会员时按可积分的收款（支付方式 flag_nojf 不为 1）计积分
        /// </summary>
        protected void BuildBill()
        {
            string rq = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            decimal jf_yd = 0;
            if (_member != null)
            {
                // Rows whose method has flag_nojf = 1 are left out of points. A row whose pay id
                // is not among the loaded methods counts as eligible.
                List<Td_Pos_Sk> sks_jf = _sks.Where(t => _allpays.FirstOrDefault(p => p.id == t.id_pay)?.flag_nojf != 1).ToList();
                new MemberBLL().CalculationIntegral(_member, sks_jf, _sks.Except(sks_jf).ToList(), ref _lines, ref jf_yd);
            }
            // Mapped after CalculationIntegral, which may change _lines through ref.
            _body = _lines.Mapper<Td_Pos_2, Line>();
            _body.ForEach(t => { t.id_bill = _id_bill; t.rq_create = rq; });
            decimal je_ys = _lines.Sum(t => t.je_ys);
            // je_ss is the receivable plus change, so 80 + 20 = 100. The discount totals are read
            // from the lines' je_yh_total.
            _head = new Td_Pos_1
            {
                id = _id_bill, dh = _dh, rq = rq, id_bill_origin = _id_bill_origin, id_hy = _member?.baseinfo?.id, id_jbr = _user?.id, zk = 1,
                je_mxtotal = _lines.Sum(t => t.je), je_yh_mxtotal = _lines.Sum(t => t.je_yh_total), je_yh_total = _lines.Sum(t => t.je_yh_total),
                je_ys_mxtotal = je_ys, je_ys = je_ys, je_ss = je_ys + _je_zh, je_zh = _je_zh, jf_sp_mxtotal = _lines.Sum(t => t.jf_sp), jf_yd_mxtotal = jf_yd,
                bm_djlx = "", bm_djlx_origin = "", bz = "", paihao = ""
            };
        }

        /// <summary>
        /// Always false when no stored-value method exists, because _id_pay_czk is then null.
        /// </summary>
        private bool is_czk_sk(Td_Pos_Sk sk)
        {
            return sk.id_pay == _id_pay_czk;
        }

        private void btnMember_Click(object sender, EventArgs e)
        {
            using (FrmMember frm = new FrmMember(_member, "0"))
            {
                // Collected rows are kept. The new member is forwarded to this form's subscribers
                // before repricing refreshes the amounts.
                frm.TransfEvent += member =>
                {
                    _member = member;
                    TransfEvent?.Invoke(member);
                    Reprice();
                };
                frm.ShowDialog(this);
            }
        }
    }
}
