/*
 * Hosts a set of report screens behind a row of tab labels. FrmReport_Load builds a label for each
 * report the user may reach. Menu_Click checks the permission again, hides the report shown last
 * and shows the clicked one inside panel1. Each report is a Form created on first use, embedded as
 * a non-top-level child and kept in its own field, so its state lasts across tab switches until
 * savereportlayout closes it. selectreport lets other code jump to a tab, handing a Hashtable to
 * the menu10 report, and keyboard_Click toggles an on-screen keyboard window placed along this
 * form's bottom edge.
 */
using BLL;
using Model;
using Model.Enums;
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Utility;

namespace UI
{
    /// <summary>
    /// The tab keys menu01 to menu10 and menu0101 link a label's Name, its permission code and its
    /// child form field, so adding a report means adding a case to each of the four switches below.
    /// </summary>
    public class FrmReport : FormBase
    {
        /// <summary>
        /// Name of the tab Menu_Click is handling; it is set before the permission check, so it can
        /// hold a tab that was then refused.
        /// </summary>
        private string _reportType = string.Empty;
        /// <summary>
        /// Name of the tab whose report is shown now; it stays empty until the first successful
        /// Menu_Click, so on that call the hide switch matches nothing.
        /// </summary>
        private string _reportType_last = string.Empty;
        /// <summary>
        /// Each report field stays null until its tab is first opened; after that the same instance
        /// is hidden and shown again rather than rebuilt.
        /// </summary>
        private FrmSpSaleTotal _frmSpSaletotal;
        private FrmSpSaleDetail _frmSpSaledetail;
        private FrmSy _frmsy;
        private FrmSaleBill _frmsalebill;
        private FrmSaleBillDay _frmsalebillday;
        private FrmSpKc _frmspkc;
        private FrmCx _frmcx;
        private FrmJb _frmjb;
        private FrmHxTotal _frmhx;
        private FrmHyCz _frmhycz;
        private FrmML _frmml;
        private FrmKeyboardNew frmKeyboard;
        /// <summary>
        /// Data for the menu10 report's bindhy; null until selectreport first runs, after which it
        /// is left as an empty table rather than null.
        /// </summary>
        private Hashtable _ht;

        /// <summary>
        /// Stays true until keyboard_Click first finds a keyboard window already open.
        /// </summary>
        private bool first = true;

        public FrmReport()
        {
            InitializeComponent();
        }

        private void FrmReport_Load(object sender, EventArgs e)
        {
            #region 加载菜单

            // Array order sets the left-to-right tab order; val becomes each label's Name, which
            // Menu_Click and selectreport match on.
            var menus = new[]
            {
                new {key = "商品零售汇总", val = "menu01"},
                new {key = "商品零售明细", val = "menu02"},
                new {key = "收银报表", val = "menu03"},
                new {key = "毛利报表", val = "menu0101"},
                new {key = "零售单查询", val = "menu04"},
                new {key = "零售日报表", val = "menu05"},
                new {key = "商品库存查询", val = "menu08"},
                new {key = "当前促销查询", val = "menu07"},
                new {key = "交班查询", val = "menu06"},
                new {key = "换现查询", val = "menu09"},
                new {key = "会员充值查询", val = "menu10"}
            };

            var bmgn = BmFunction.GNNONE;
            var x = 15;
            // The strip is split evenly over all eleven entries, even if some are skipped later;
            // with the designer width 954 this gives (954 - 30) / 11 = 84 pixels, under the 150
            // cap.
            var width = (title.Width - 30) / menus.Count();
            if (width > 150) width = 150;
            foreach (var menu in menus)
            {
                // bmgn is not reset on each pass, so every tab needs its case here, as in
                // Menu_Click (换现查询 needs no right).
                switch (menu.val)
                {
                    case "menu01":
                        bmgn = BmFunction.BBLSHZ;
                        break;
                    case "menu02":
                        bmgn = BmFunction.BBLSMX;
                        break;
                    case "menu03":
                        bmgn = BmFunction.BBSYBB;
                        break;
                    case "menu04":
                        bmgn = BmFunction.BBLSD;
                        break;
                    case "menu05":
                        bmgn = BmFunction.YSRB;
                        break;
                    case "menu08":
                        bmgn = BmFunction.BBSPKCCX;
                        break;
                    case "menu07":
                        bmgn = BmFunction.BBDQCXXX;
                        break;
                    case "menu06":
                        bmgn = BmFunction.BBJBBB;
                        break;
                    case "menu10":
                        bmgn = BmFunction.BBHYCZCX;
                        break;
                    case "menu0101":
                        bmgn = BmFunction.GNYK_BBGL_BBLSHZ;
                        break;
                    case "menu09":
                        bmgn = BmFunction.GNNONE;
                        break;
                }

                // Tabs the user has no permission for are not created. A Warning-level refusal
                // keeps its tab, as Menu_Click asks a supervisor for it.
                var grant = bmgn == BmFunction.GNNONE ? null : new GrantBLL().IsGrant(bmgn);
                if (grant != null && !grant.Success && grant.Level != ErrorLevel.Warning) continue;
                var label = new Label
                {
                    Name = menu.val,
                    BackColor = Color.FromArgb(240, 245, 253),
                    Font = new Font("微软雅黑", 14F, FontStyle.Regular, GraphicsUnit.Pixel),
                    ForeColor = Color.FromArgb(81, 81, 81),
                    Location = new Point(x, 15),
                    Margin = new Padding(1, 18, 1, 0),
                    Size = new Size(width, 40),
                    Text = menu.key,
                    TextAlign = ContentAlignment.MiddleCenter
                };
                // Labels sit one pixel apart, so with width 84 they start at x = 15, 100, 185 and
                // so on; skipped tabs leave no gap.
                x += label.Width + 1;
                title.Controls.Add(label);
                label.Click += Menu_Click;
            }

            // A 2-pixel bar at y = 55 underlines the tabs, whose 40-pixel labels start at y = 15
            // and end there.
            var pnl = new Panel
            {
                BackColor = Color.FromArgb(30, 180, 152),
                Location = new Point(15, 55),
                Size = new Size(title.Width - 30, 2)
            };
            title.Controls.Add(pnl);

            // The first tab is opened on load only if its tab was created (a tab that needs a
            // supervisor asks for one first). Otherwise no report is shown until a tab is clicked.
            var ctrl = title.Controls.Find("menu01", false).FirstOrDefault();
            if (ctrl != null)
            {
                ctrl.BackColor = Color.FromArgb(30, 180, 152);
                ctrl.ForeColor = Color.White;
                Menu_Click(ctrl, null);
            }

            #endregion
        }

        private void Menu_Click(object sender, EventArgs e)
        {
            // The sender must be a Label because its Name is the tab key; FrmReport_Load and
            // selectreport pass the label itself.
            if (!(sender is Label label)) return;
            _reportType = label.Name;
            BmFunction bmgn = BmFunction.GNNONE;
            // Clicking the tab already shown does nothing, except menu10, which runs again so a
            // fresh _ht from selectreport reaches bindhy.
            if (_reportType_last == _reportType && _reportType != "menu10") return;
            switch (_reportType)
            {
                case "menu01":
                    bmgn = BmFunction.BBLSHZ;
                    break;
                case "menu02":
                    bmgn = BmFunction.BBLSMX;
                    break;
                case "menu03":
                    bmgn = BmFunction.BBSYBB;
                    break;
                case "menu04":
                    bmgn = BmFunction.BBLSD;
                    break;
                case "menu05":
                    bmgn = BmFunction.YSRB;
                    break;
                case "menu08":
                    bmgn = BmFunction.BBSPKCCX;
                    break;
                case "menu07":
                    bmgn = BmFunction.BBDQCXXX;
                    break;
                case "menu06":
                    bmgn = BmFunction.BBJBBB;
                    break;
                case "menu10":
                    bmgn = BmFunction.BBHYCZCX;
                    break;
                case "menu0101":
                    bmgn = BmFunction.GNYK_BBGL_BBLSHZ;
                    break;
            }


            if (bmgn != BmFunction.GNNONE)
            {
                // Success shows the report; a Warning-level refusal asks for a supervisor through
                // FrmGrant; any other refusal shows the first message and stops. menu09 has no
                // case above, so it skips this check.
                var rslt = new GrantBLL().IsGrant(bmgn);
                if (!rslt.Success && rslt.Level == ErrorLevel.Warning)
                {
                    using (FrmGrant frmGrant = new FrmGrant(bmgn))
                    {
                        // If the supervisor dialog is not confirmed, the previous report stays
                        // visible and _reportType_last keeps its value.
                        if (frmGrant.ShowDialog(this) != DialogResult.OK) return;
                    }
                }
                else if (!rslt.Success)
                {
                    Messages frmMessage = new Messages(rslt.Message.FirstOrDefault(), false);
                    frmMessage.ShowDialog();
                    return;
                }
            }
            // Only the report shown last is hidden; the others are already hidden, so at most one
            // child form is visible in panel1.
            switch (_reportType_last)
            {
                case "menu01":
                    _frmSpSaletotal.Hide();
                    break;
                case "menu02":
                    _frmSpSaledetail.Hide();
                    break;
                case "menu03":
                    _frmsy.Hide();
                    break;
                case "menu04":
                    _frmsalebill.Hide();
                    break;
                case "menu05":
                    _frmsalebillday.Hide();
                    break;
                case "menu08":
                    _frmspkc.Hide();
                    break;
                case "menu07":
                    _frmcx.Hide();
                    break;
                case "menu06":
                    _frmjb.Hide();
                    break;
                case "menu09":
                    _frmhx.Hide();
                    break;
                case "menu10":
                    _frmhycz.Hide();
                    break;
                case "menu0101":
                    _frmml.Hide();
                    break;
            }

            // Every Label in title is reset to the idle colours, including the keyboard label,
            // before the clicked tab is highlighted.
            foreach (var ctrl in title.Controls)
            {
                if (!(ctrl is Label labelActive)) continue;
                labelActive.BackColor = Color.FromArgb(240, 245, 253);
                labelActive.ForeColor = Color.FromArgb(81, 81, 81);
            }

            label.BackColor = Color.FromArgb(30, 180, 152);
            label.ForeColor = Color.White;
            switch (_reportType)
            {
                case "menu01":
                    bmgn = BmFunction.BBLSHZ;
                    if (_frmSpSaletotal == null)
                    {
                        _frmSpSaletotal = new FrmSpSaleTotal();
                        _frmSpSaletotal.Dock = DockStyle.Fill;
                        // TopLevel must be false before Parent is set, because WinForms refuses to
                        // add a top-level form as a child control.
                        _frmSpSaletotal.TopLevel = false;
                        // Dock Fill then keeps the embedded form the size of panel1 when the
                        // window is resized.
                        _frmSpSaletotal.Size = panel1.Size;
                        _frmSpSaletotal.Parent = panel1;
                    }

                    _frmSpSaletotal.Show();
                    _frmSpSaletotal.Focus();
                    break;
                case "menu02":
                    bmgn = BmFunction.BBLSMX;
                    if (_frmSpSaledetail == null)
                    {
                        _frmSpSaledetail = new FrmSpSaleDetail();
                        _frmSpSaledetail.Dock = DockStyle.Fill;
                        _frmSpSaledetail.TopLevel = false;
                        _frmSpSaledetail.Size = panel1.Size;
                        _frmSpSaledetail.Parent = panel1;
                    }

                    _frmSpSaledetail.Show();
                    _frmSpSaledetail.Focus();
                    break;
                case "menu03":
                    bmgn = BmFunction.BBSYBB;
                    if (_frmsy == null)
                    {
                        _frmsy = new FrmSy();
                        _frmsy.Dock = DockStyle.Fill;
                        _frmsy.TopLevel = false;
                        _frmsy.Size = panel1.Size;
                        _frmsy.Parent = panel1;
                    }

                    _frmsy.Show();
                    _frmsy.Focus();
                    break;
                case "menu04":
                    bmgn = BmFunction.BBLSD;
                    if (_frmsalebill == null)
                    {
                        _frmsalebill = new FrmSaleBill();
                        _frmsalebill.Dock = DockStyle.Fill;
                        _frmsalebill.TopLevel = false;
                        _frmsalebill.Size = panel1.Size;
                        _frmsalebill.Parent = panel1;
                    }

                    _frmsalebill.Show();
                    _frmsalebill.Focus();
                    break;
                case "menu05":
                    bmgn = BmFunction.YSRB;
                    if (_frmsalebillday == null)
                    {
                        _frmsalebillday = new FrmSaleBillDay();
                        _frmsalebillday.Dock = DockStyle.Fill;
                        _frmsalebillday.TopLevel = false;
                        _frmsalebillday.Size = panel1.Size;
                        _frmsalebillday.Parent = panel1;
                    }

                    _frmsalebillday.Show();
                    _frmsalebillday.Focus();
                    break;
                case "menu08":
                    bmgn = BmFunction.BBSPKCCX;
                    if (_frmspkc == null)
                    {
                        _frmspkc = new FrmSpKc();
                        _frmspkc.Dock = DockStyle.Fill;
                        _frmspkc.TopLevel = false;
                        _frmspkc.Size = panel1.Size;
                        _frmspkc.Parent = panel1;
                    }

                    _frmspkc.Show();
                    _frmspkc.Focus();
                    break;
                case "menu07":
                    bmgn = BmFunction.BBDQCXXX;
                    if (_frmcx == null)
                    {
                        _frmcx = new FrmCx();
                        _frmcx.Dock = DockStyle.Fill;
                        _frmcx.TopLevel = false;
                        _frmcx.Size = panel1.Size;
                        _frmcx.Parent = panel1;
                    }

                    _frmcx.Show();
                    _frmcx.Focus();
                    break;
                case "menu06":
                    bmgn = BmFunction.BBJBBB;
                    if (_frmjb == null)
                    {
                        _frmjb = new FrmJb();
                        _frmjb.Dock = DockStyle.Fill;
                        _frmjb.TopLevel = false;
                        _frmjb.Size = panel1.Size;
                        _frmjb.Parent = panel1;
                    }

                    _frmjb.Show();
                    _frmjb.Focus();
                    break;
                case "menu09":
                    bmgn = BmFunction.GNNONE;
                    if (_frmhx == null)
                    {
                        _frmhx = new FrmHxTotal();
                        _frmhx.Dock = DockStyle.Fill;
                        _frmhx.TopLevel = false;
                        _frmhx.Size = panel1.Size;
                        _frmhx.Parent = panel1;
                    }

                    _frmhx.Show();
                    _frmhx.Focus();
                    break;
                case "menu10":
                    bmgn = BmFunction.GNNONE;
                    if (_frmhycz == null)
                    {
                        _frmhycz = new FrmHyCz();
                        _frmhycz.Dock = DockStyle.Fill;
                        _frmhycz.TopLevel = false;
                        _frmhycz.Size = panel1.Size;
                        _frmhycz.Parent = panel1;
                    }

                    _frmhycz.Show();
                    // The form is shown before bindhy runs; bindhy is skipped only while _ht is
                    // still null, that is, before selectreport has ever run.
                    if (_ht != null)
                    {
                        _frmhycz.bindhy(_ht);
                    }

                    _frmhycz.Focus();
                    break;
                case "menu0101":
                    bmgn = BmFunction.GNYK_BBGL_BBLSHZ;
                    if (_frmml == null)
                    {
                        _frmml = new FrmML();
                        _frmml.Dock = DockStyle.Fill;
                        _frmml.TopLevel = false;
                        _frmml.Size = panel1.Size;
                        _frmml.Parent = panel1;
                    }

                    _frmml.Show();
                    _frmml.Focus();
                    break;
            }
            // Recorded only after the report is shown, so a refused or cancelled click leaves the
            // previous tab as the one to hide next time.
            _reportType_last = _reportType;
        }

        /// <summary>
        /// 显示或隐藏键盘
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void keyboard_Click(object sender, EventArgs e)
        {
            // An open keyboard is closed. The first time one is found, a new one replaces it
            // below; from then on, finding one open just closes it. The loop is left right after
            // Close, so the changed OpenForms collection is not enumerated further.
            foreach (Form form in Application.OpenForms)
            {
                if (!(form is FrmKeyboardNew)) continue;
                form.Close();
                if (!first) { return; }
                first = false;
                break;
            }
            frmKeyboard = new FrmKeyboardNew {StartPosition = FormStartPosition.Manual};
            // Centres the keyboard horizontally on this form and aligns its bottom with the form's
            // bottom; for example, a 600-wide keyboard on a 954-wide form at X = 0 gets X = 177.
            var mainX = (Width - frmKeyboard.Width) / 2 + Location.X;
            var mainY = Height - frmKeyboard.Height + Location.Y;
            frmKeyboard.Location = new Point(mainX, mainY);
            frmKeyboard.KeyboardStyle(false);
            frmKeyboard.Show();
            // This form drops TopMost and the keyboard takes it, so the keyboard stays above;
            // Focus then hands focus back to this form.
            TopMost = false;
            frmKeyboard.TopMost = true;
            Focus();
        }

        /// <summary>
        /// 报表出现跳转
        /// </summary>
        /// <param name="val"></param>
        public void selectreport(string val = "menu08", Hashtable ht = null)
        {
            // The search is recursive, unlike FrmReport_Load's. An unknown key or a tab that was
            // not created for lack of permission returns silently, and if val is already the shown
            // tab (other than menu10), Menu_Click returns early.
            var ctrl = title.Controls.Find(val, true).FirstOrDefault();
            if (ctrl == null) return;
            _ht = ht;
            Menu_Click(ctrl, null);
            // _ht is only meant for this one call; later menu10 clicks pass bindhy this empty
            // table instead.
            _ht = new Hashtable();
        }

        /// <summary>
        /// 关闭已打开的报表子窗体
        /// </summary>
        public void savereportlayout()
        {
            // Only reports that were ever opened are closed; the fields are not cleared
            // afterwards.
            if (_frmSpSaletotal != null) _frmSpSaletotal.Close();
            if (_frmSpSaledetail != null) _frmSpSaledetail.Close();
            if (_frmsy != null) _frmsy.Close();
            if (_frmsalebill != null) _frmsalebill.Close();
            if (_frmsalebillday != null) _frmsalebillday.Close();
            if (_frmspkc != null) _frmspkc.Close();
            if (_frmcx != null) _frmcx.Close();
            if (_frmjb != null) _frmjb.Close();
            if (_frmhx != null) _frmhx.Close();
            if (_frmhycz != null) _frmhycz.Close();
            if (_frmml != null) _frmml.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            // base.Dispose also disposes child controls, which include the report forms parented
            // to panel1.
            base.Dispose(disposing);
        }

        /// <summary>
        /// The keyboard label is anchored top-right so it follows the strip's right edge when
        /// resized. panel1 is added before title so the top-docked title claims its 60 pixels first
        /// and the fill panel takes the rest.
        /// </summary>
        private void InitializeComponent()
        {
            title = new Panel();
            panel1 = new Panel();
            SuspendLayout();
            title.BackColor = Color.White;
            title.Dock = DockStyle.Top;
            title.Location = new Point(0, 0);
            title.Name = "title";
            title.Padding = new Padding(15, 0, 0, 0);
            title.Size = new Size(954, 60);
            title.TabIndex = 1;
            keyboard = new Label { Name = "keyboard", Text = "键盘", TextAlign = ContentAlignment.MiddleRight, Font = new Font("微软雅黑", 12F, FontStyle.Regular, GraphicsUnit.Pixel) };
            keyboard.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            keyboard.Bounds = new Rectangle(954 - 75, 0, 60, 15);
            keyboard.Click += keyboard_Click;
            title.Controls.Add(keyboard);
            panel1.Dock = DockStyle.Fill;
            panel1.Location = new Point(0, 60);
            panel1.Name = "panel1";
            panel1.Size = new Size(954, 663);
            panel1.TabIndex = 2;
            AutoScaleDimensions = new SizeF(6F, 12F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoScroll = true;
            BackColor = Color.White;
            ClientSize = new Size(954, 723);
            Controls.Add(panel1);
            Controls.Add(title);
            Name = "FrmReport";
            Text = "";
            Load += FrmReport_Load;
            ResumeLayout(false);
        }

        private IContainer components = null;
        /// <summary>
        /// title holds the tab labels, the underline and the keyboard label; panel1 hosts the
        /// embedded report forms.
        /// </summary>
        private Panel title;
        private Panel panel1;
        private Label keyboard;
    }
}
