/*
 * Holds the checkout state shared by both layouts: the cart _lines, the current member, the bill
 * id, and the buildLine renderer, which each subclass assigns in its constructor. AddBarcode looks
 * up a shop item, merges it into or appends it to the cart, and then calls BindMember(true), which
 * reprices and redraws. MaxLimit, MinLimit and CheckJZ are pre-checkout checks that show a Tip and
 * return false on failure. BeforeOrder shows the finished bill's totals and resets everything for
 * the next bill.
 */
using BLL;
using Model;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Utility;

namespace UI
{
    /// <summary>
    /// 收银界面（经典 FrmLs、表格 FrmLsTable）共用：购物车、会员与营业员、结账前的校验、付款后开新单
    /// </summary>
    public abstract class FrmLsBase : FormBase
    {
        /// <summary>
        /// The cart. BindMember can replace this list with the one pricing returns, so do not hold
        /// on to an old reference.
        /// </summary>
        public List<Line> _lines = new List<Line>();
        /// <summary>
        /// null means no member. BindMember shows this value on the member label and stores it in
        /// the label's Tag.
        /// </summary>
        public Member _member;
        public Tb_User _user;

        /// <summary>
        /// 结账时选中的支付方式编码（tb_pay.bm），空为现金
        /// </summary>
        public string pay_key = "";

        /// <summary>
        /// 这一单的单据 id：付款被拒后再结账仍存为这一单（覆盖 td_pos_* 中被拒的那次），付款完成后换新
        /// </summary>
        public string _id_bill = BillController.id;

        /// <summary>
        /// 会员计价后再按实时促销计价（通用设置的实时促销：UISetting.ini [UISetting] realtimepromotion）
        /// </summary>
        public bool _realtimepromotion = new IniUtil(PublicUtil.UISettingIni).GetValue("UISetting", "realtimepromotion") == "1";

        /// <summary>
        /// Set by the subclass constructor. It stays null until then, and every redraw goes through
        /// its Fill.
        /// </summary>
        public LineTableBuild buildLine;

        /// <summary>
        /// 扫码枪或键盘输入条码（或商品编码），回车加入购物车
        /// </summary>
        protected TextBox BarcodeBox()
        {
            // Pressing Enter adds the typed text and clears the box. SuppressKeyPress stops the
            // Enter key from also reaching the text box.
            TextBox txtBarcode = new TextBox { Name = "txtBarcode", Font = new Font(PublicUtil.DefaultFontName, PublicUtil.DefaultFontSize18, GraphicsUnit.Pixel), Width = 260 };
            txtBarcode.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Enter)
                {
                    AddBarcode(txtBarcode.Text);
                    txtBarcode.Clear();
                    e.SuppressKeyPress = true;
                }
            };
            // Refocuses the box every time the form's visibility changes, so scanner input lands
            // here when the page is shown.
            VisibleChanged += (s, e) => txtBarcode.Focus();
            return txtBarcode;
        }

        /// <summary>
        /// 条码（或编码）对应的门店商品加入购物车，已在车中的数量加 1，再按会员计价
        /// </summary>
        public bool AddBarcode(string barcode)
        {
            // Blank input is ignored without a Tip.
            barcode = barcode.Trim();
            if (barcode == "")
            {
                return false;
            }
            Tb_ShopspBLL bll = new Tb_ShopspBLL();
            // Looks the item up by barcode first, then falls back to treating the input as an item
            // code (bm).
            Tb_Shopsp sp = bll.GetItem(new { barcode }) ?? bll.GetItem(new { bm = barcode });
            if (sp == null)
            {
                Tip("没有条码为" + barcode + "的商品");
                return false;
            }
            // Lines are matched by id_shopsp, so scanning the same item twice turns one line's
            // quantity from 1 into 2. The price is recomputed by BindMember.
            Line line = _lines.FirstOrDefault(t => t.id_shopsp == sp.id);
            if (line != null)
            {
                line.sl += 1;
            }
            else
            {
                // xh numbers lines from 1, so a cart of three lines gives the new line xh = 4. The
                // unit price dj starts at the retail price dj_ls.
                _lines.Add(new Line
                {
                    id = Guid.NewGuid().ToString(), xh = _lines.Count + 1, id_shopsp = sp.id, id_sp = sp.id_sp, id_spfl = sp.id_spfl, bm = sp.bm, barcode = sp.barcode,
                    mc = sp.mc, gg = sp.gg, dw = sp.dw, flag_czfs = sp.flag_czfs, sl = 1, dj = sp.dj_ls, dj_ls = sp.dj_ls, dj_hy = sp.dj_hy, dj_hy2 = sp.dj_hy2,
                    dj_hy3 = sp.dj_hy3, dj_ls_min = sp.dj_ls_min
                });
            }
            BindMember(true);
            return true;
        }

        /// <summary>
        /// 会员按钮显示当前会员（名字超过 7 个字显示前 5 个加 ...）；reprice 时按会员重新计价
        /// </summary>
        public void BindMember(bool reprice)
        {
            // Name truncation: an 8-character name shows as its first 5 characters plus "...",
            // while a 7-character name is shown whole.
            string name = _member?.baseinfo?.name ?? "";
            // Find searches all nested controls, so this works wherever a layout places its member
            // label.
            foreach (Control label in Controls.Find("btnMember", true))
            {
                label.Tag = _member;
                label.Text = _member == null ? LangUtil.GetLanguageText("选择会员") : (name.Length > 7 ? name.Substring(0, 5) + "..." : name);
            }
            if (reprice)
            {
                // The first pass runs with false. The second pass, with true, runs only when
                // real-time promotion is enabled. Execute can replace the list through ref, so the
                // result is written back to _lines.
                MemberPrice memberPrice = new PriceFactory().Create();
                List<Line> lines = _lines;
                memberPrice.Execute(_member, ref lines, false);
                if (_realtimepromotion)
                {
                    memberPrice.Execute(_member, ref lines, true);
                }
                _lines = lines;
            }
            // The cart is redrawn even when reprice is false.
            buildLine.Fill(_lines);
        }

        /// <summary>
        /// 验证折扣：折后单价不能低于商品的最低售价（赠品除外）
        /// </summary>
        public bool MaxLimit()
        {
            // Compares each line's per-unit receivable je_ys / sl with dj_ls_min. Gift lines,
            // lines with a zero minimum and lines with zero quantity (which would divide by zero)
            // are skipped. For example, je_ys 18 with sl 2 gives 9, which fails against a minimum
            // of 10. Only the first failing line is reported.
            Line line = _lines.FirstOrDefault(t => t.isgiving != 1 && t.dj_ls_min > 0 && t.sl != 0 && t.je_ys / t.sl < t.dj_ls_min);
            if (line != null)
            {
                Tip(string.Format("商品[{0}]折后单价低于最低售价{1}", line.mc, line.dj_ls_min.Digit(2)));
                return false;
            }
            return true;
        }

        /// <summary>
        /// 验证赠品最低金额消费：有赠品时，其余商品的应收合计要达到 ts_local 的 zs_min_je
        /// </summary>
        public bool MinLimit()
        {
            // If zs_min_je is missing or not a number, min stays 0, so the check below only fails
            // when the non-gift total is negative.
            decimal.TryParse(new Ts_LocalBLL().Get().FirstOrDefault(t => t.bm == "zs_min_je")?.value, out decimal min);
            decimal je = _lines.Where(t => t.isgiving != 1).Sum(t => t.je_ys);
            // Applies only when the cart holds a gift. For example, with a minimum of 50 and a
            // non-gift total of 45, the gift is refused.
            if (_lines.Any(t => t.isgiving == 1) && je < min)
            {
                Tip(string.Format("消费满{0}元才能领取赠品", min.Digit(2)));
                return false;
            }
            return true;
        }

        /// <summary>
        /// 扫码结账校验：要有商品，应收要大于 0
        /// </summary>
        public bool CheckJZ()
        {
            // An empty cart is checked first. Otherwise a total of zero or less sends the cashier
            // to take cash instead.
            string message = _lines.Count == 0 ? "未选商品不能结账" : (_lines.Sum(t => t.je_ys) <= 0 ? "请使用现金收款" : null);
            if (message != null)
            {
                Tip(message);
            }
            return message == null;
        }

        /// <summary>
        /// 刷新购物车的行与合计
        /// </summary>
        public void UpdateInfo()
        {
            buildLine.Fill(_lines);
        }

        /// <summary>
        /// 付款完成：显示上一单的应收、实收、找零，清空购物车与会员，开始新的一单
        /// </summary>
        public void BeforeOrder(Td_Pos_1 head, List<Line> lines = null, List<Td_Pos_Sk> sks = null)
        {
            // Writes the finished bill's receivable, received and change amounts, to two decimals,
            // into any labels named before_ys, before_ss and before_zl. If no such labels exist,
            // nothing is shown.
            foreach (var value in new[] { ("before_ys", head.je_ys), ("before_ss", head.je_ss), ("before_zl", head.je_zh) })
            {
                foreach (Control label in Controls.Find(value.Item1, true))
                {
                    label.Text = value.Item2.ToString("0.00");
                }
            }
            // Assigns a new list instead of clearing the old one, so a list already handed to the
            // payment form keeps its lines.
            _lines = new List<Line>();
            _member = null;
            // Takes a fresh bill id, so the next checkout saves a new bill instead of overwriting
            // the one just paid.
            _id_bill = BillController.id;
            // false because the empty cart needs no repricing. This call only resets the member
            // label and redraws the cart.
            BindMember(false);
        }
    }
}
