/*
 * Builds the header strip of the retail checkout panel: a salesperson button, a member button and
 * a summary box for the previous order's amount due, amount paid and change, all coloured from the
 * form's theme_color. The class holds the owning FrmLsTable and the target panel. Builder adds the
 * controls and wires both buttons to the click handlers below. The salesperson handler finds its
 * button again by Name inside the panel, so Builder has to run first. The member handler writes
 * the chosen member and adjusted line flags back to the form and asks the form to rebind.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Model;
using Utility;

namespace UI
{
    public class HeadTableBuild
    {
        #region 成员
        /// <summary>
        /// Panel that receives every control Builder creates; its Height centres the buttons
        /// vertically and its Width positions the summary box.
        /// </summary>
        public Panel _Panle_Retail { get; set; }
        /// <summary>
        /// Owning checkout form; supplies the theme, the current member, user and sale lines, and
        /// receives the selections made in the dialogs.
        /// </summary>
        public FrmLsTable _frmLsTable { get; set; }
        #endregion

        public HeadTableBuild(FrmLsTable frmLsTable, Panel Panle_Retail)
        {
            _frmLsTable = frmLsTable;
            _Panle_Retail = Panle_Retail;
        }


        /// <summary>
        /// Creates and adds the header controls; calling it twice would add a second set, since
        /// nothing here checks for existing children.
        /// </summary>
        public void Builder()
        {
            // Form size drives the small-screen branches below: both dimensions under 1024x768
            // shrink fonts, and width up to 1024 rearranges the summary box.
            int height = _frmLsTable.Height;
            int width = _frmLsTable.Width;
            Label label1 = new Label()
            {
                AutoSize = false,
                Image = UI.Properties.Resources.icon_yyy,
                Size = new Size(30, 30),
                Location = new Point(5, 5),
            };
            // Rounded bordered button; a "black" theme gives a dark grey fill with white text, any
            // other theme a transparent fill with black text. Vertical centring example: a 70 px
            // panel gives (70 - 45) / 2 = 12.
            XLabel xlabel1 = new XLabel()
            {
                _BackColor = _frmLsTable._reportColDetails.theme_color == "black" ? Color.FromArgb(50, 50, 50) : Color.Transparent,
                _Border = 1,
                _BorderColor = Color.FromArgb(39, 180, 152),
                _ForeColor = _frmLsTable._reportColDetails.theme_color == "black" ? Color.White : Color.Black,
                _Radius = 5,
                Font = new Font(PublicUtil.DefaultFontName, PublicUtil.DefaultFontSizeBig, GraphicsUnit.Pixel),
                Location = new Point(15, (_Panle_Retail.Height - 45) / 2),
                Margin = new Padding(0),
                Name = "btnyyy",
                Size = new Size(160, 45),
                TabIndex = 0,
                Text = LangUtil.GetLanguageText("选择营业员"),
                TextAlign = ContentAlignment.MiddleCenter
            };
            // Overwrites shared static font sizes, so controls built after this point (xlabel2 and
            // the summary labels) and any later reader of PublicUtil pick up the smaller values,
            // while xlabel1 keeps the font already created above.
            if (height < 768 && width < 1024)
            {
                PublicUtil.DefaultFontSizeSmall = 10F;
                PublicUtil.DefaultFontSizeMedium = 12F;
                PublicUtil.DefaultFontSizeBig = 14F;
                PublicUtil.DefaultFontSize18 = 16F;
            }
            // The icon label sits on top of the button and would swallow clicks on its area, so
            // both get the same handler.
            label1.Click += btnyyy_Click;
            xlabel1.Click += btnyyy_Click;
            xlabel1.Controls.Add(label1);
            _Panle_Retail.Controls.Add(xlabel1);


            Label label2 = new Label()
            {
                BackColor = Color.Transparent,
                AutoSize = false,
                Image = UI.Properties.Resources.icon_hy,
                Size = new Size(30, 30),
                Location = new Point(5, 5),
            };
            XLabel xlabel2 = new XLabel()
            {
                _BackColor = _frmLsTable._reportColDetails.theme_color == "black" ? Color.FromArgb(50, 50, 50) : Color.Transparent,
                _Border = 1,
                _BorderColor = Color.FromArgb(39, 180, 152),
                _ForeColor = _frmLsTable._reportColDetails.theme_color == "black" ? Color.White : Color.Black,
                _Radius = 5,
                Font = new Font(PublicUtil.DefaultFontName, PublicUtil.DefaultFontSizeBig, GraphicsUnit.Pixel),
                Location = new Point(190, (_Panle_Retail.Height - 45) / 2),
                Margin = new Padding(0),
                Name = "btnMember",
                Size = new Size(160, 45),
                TabIndex = 0,
                Text = LangUtil.GetLanguageText("选择会员"),
                TextAlign = ContentAlignment.MiddleCenter
            };
            if (height < 768 && width < 1024)
            {
                // On small screens the member button is centred as if it were 40 px tall, e.g. a
                // 70 px panel gives y = 15 instead of 12.
                xlabel2.Location = new Point(190, (_Panle_Retail.Height - 40) / 2);
            }
            label2.Click += btnMember_Click;
            xlabel2.Click += btnMember_Click;
            xlabel2.Controls.Add(label2);
            _Panle_Retail.Controls.Add(xlabel2);




            // Summary box, anchored top-right so it stays 10 px from the right edge when the panel
            // resizes. Example: a 1200 px panel puts it at x = 1200 - 610 - 10 = 580.
            XPanel Panle_Total = new XPanel()
            {
                Size = new Size(610, 50),
                Location = new Point(_Panle_Retail.Width - 610 - 10, (_Panle_Retail.Height - 50) / 2),
                _BackColor = _frmLsTable._reportColDetails.theme_color == "black" ? Color.FromArgb(50, 50, 50) : Color.FromArgb(220, 247, 241),
                _Radius = 5,
                _Border = 1,
                _BorderColor = Color.FromArgb(29, 124, 89),
                Anchor = AnchorStyles.Top | AnchorStyles.Right
            };
            _Panle_Retail.Controls.Add(Panle_Total);
            // Fills the box and lays the caption and value labels out left to right in the order
            // they are added.
            FlowLayoutPanel flp = new FlowLayoutPanel()
            {
                Dock = DockStyle.Fill,
                BackColor = Color.Transparent
            };
            Panle_Total.Controls.Add(flp);
            // Defaults for the value label width, caption width and value font size; narrow
            // screens reduce them below.
            int ysWidth = 120;
            int YsLabelWidth = 50;
            float YsLabelSizeF = 22;
            if (width <= 1024)
            {

                // Stretches the box across the space right of the member button, leaving 10 px on
                // each side: width = W - 190 - 160 - 20. Example: W = 1024 gives width 654 at x =
                // 360, ending at 1014.
                Panle_Total.Width = _Panle_Retail.Width - xlabel2.Location.X - xlabel2.Width - 20;
                Panle_Total.Location = new Point(xlabel2.Location.X + xlabel2.Width + 10, (_Panle_Retail.Height - 50) / 2);
                ysWidth = 100;
                YsLabelWidth = 50;
                YsLabelSizeF = 18;


            }
            //上一单
            Label SYDLabel = new Label()
            {
                AutoSize = false,
                ForeColor = _frmLsTable._reportColDetails.theme_color == "black" ? Color.White : Color.Black,
                Font = new Font(PublicUtil.DefaultFontName, PublicUtil.DefaultFontSize18, GraphicsUnit.Pixel),
                Size = new Size(70, flp.Height),
                Text = LangUtil.GetLanguageText("上一单"),
                Margin = new Padding(10, 0, 0, 0),
                TextAlign = ContentAlignment.MiddleCenter
            };
            flp.Controls.Add(SYDLabel);

            //应收
            Label BeforeYSLabel = new Label()
            {
                AutoSize = false,
                ForeColor = _frmLsTable._reportColDetails.theme_color == "black" ? Color.White : Color.Black,
                Font = new Font(PublicUtil.DefaultFontName, PublicUtil.DefaultFontSize18, GraphicsUnit.Pixel),
                Size = new Size(YsLabelWidth, flp.Height),
                Text = LangUtil.GetLanguageText("应收:"),
                Margin = new Padding(5, 0, 0, 0),
                TextAlign = ContentAlignment.MiddleCenter
            };
            flp.Controls.Add(BeforeYSLabel);
            // Value labels carry Names so other code can find them with Controls.Find; 30 px tall
            // plus 10 px top and bottom margin fills the 50 px box.
            Label BeforeYS = new Label()
            {
                Name = "before_ys",
                AutoSize = false,
                ForeColor = _frmLsTable._reportColDetails.theme_color == "black" ? Color.White : Color.Black,
                Font = new Font(PublicUtil.DefaultFontName, YsLabelSizeF, FontStyle.Bold, GraphicsUnit.Pixel),
                Size = new Size(ysWidth, 30),
                Text = "0.00",
                Margin = new Padding(5, 10, 5, 10),
                TextAlign = ContentAlignment.MiddleLeft
            };
            flp.Controls.Add(BeforeYS);

            //实收
            Label beforeSSLabel = new Label()
            {
                AutoSize = false,
                ForeColor = _frmLsTable._reportColDetails.theme_color == "black" ? Color.White : Color.Black,
                Font = new Font(PublicUtil.DefaultFontName, PublicUtil.DefaultFontSize18, GraphicsUnit.Pixel),
                Size = new Size(YsLabelWidth, flp.Height),
                Text = LangUtil.GetLanguageText("实收:"),
                Margin = new Padding(5, 0, 0, 0),
                TextAlign = ContentAlignment.MiddleCenter
            };
            flp.Controls.Add(beforeSSLabel);
            Label beforeSS = new Label()
            {
                Name = "before_ss",
                AutoSize = false,
                ForeColor = _frmLsTable._reportColDetails.theme_color == "black" ? Color.White : Color.Black,
                Font = new Font(PublicUtil.DefaultFontName, YsLabelSizeF, FontStyle.Bold, GraphicsUnit.Pixel),
                Size = new Size(ysWidth, 30),
                Text = "0.00",
                Margin = new Padding(5, 10, 5, 10),
                TextAlign = ContentAlignment.MiddleLeft
            };
            flp.Controls.Add(beforeSS);

            //找零
            Label beforeZLLabel = new Label()
            {
                AutoSize = false,
                ForeColor = _frmLsTable._reportColDetails.theme_color == "black" ? Color.White : Color.Black,
                Font = new Font(PublicUtil.DefaultFontName, PublicUtil.DefaultFontSize18, GraphicsUnit.Pixel),
                Size = new Size(YsLabelWidth, flp.Height),
                Text = LangUtil.GetLanguageText("找零:"),
                Margin = new Padding(5, 0, 0, 0),
                TextAlign = ContentAlignment.MiddleCenter
            };
            flp.Controls.Add(beforeZLLabel);
            // The change value is fixed at 80 px and has no right margin, so it does not follow
            // the narrow-screen ysWidth.
            Label beforeZL = new Label()
            {
                Name = "before_zl",
                AutoSize = false,
                ForeColor = _frmLsTable._reportColDetails.theme_color == "black" ? Color.White : Color.Black,
                Font = new Font(PublicUtil.DefaultFontName, YsLabelSizeF, FontStyle.Bold, GraphicsUnit.Pixel),
                Size = new Size(80, 30),
                Text = "0.00",
                Margin = new Padding(5, 10, 0, 10),
                TextAlign = ContentAlignment.MiddleLeft
            };
            flp.Controls.Add(beforeZL);
        }

        public void BingYYY()
        {
        }

        /// <summary>
        /// Opens the member picker modally with the current member; the selection arrives through
        /// TransfEvent before ShowDialog returns.
        /// </summary>
        public void btnMember_Click(object sender, EventArgs e)
        {
            using (FrmMember frm = new FrmMember(_frmLsTable._member, "0"))
            {
                frm.TransfEvent += (member) =>
                {
                    // Line prices are only revisited when a member was actually chosen and the
                    // sale has lines; a null member skips straight to the assignment below.
                    if (member != null && _frmLsTable._lines != null)
                    { //验证原会员和现会员不一样才需要清空折扣和最低价
                        // With no current member the left side is null, which differs from any id,
                        // so picking a first member still resets the lines.
                        if (_frmLsTable._member?.baseinfo?.id != member.baseinfo.id)
                        {
                            foreach (Line l in _frmLsTable._lines)
                            {
                                // For a wholesale member every line loses its discount flag; other
                                // member types go on to the price check.
                                if (member.baseinfo.flag_yhlx == (int)YHLX.批发)
                                {
                                    l.flag_zk = 0;
                                }
                                else if (l.flag_dj == 1 && l.dj_ls != 0)
                                {
                                    // Picks the floor price by member type: 批发2 uses dj_hy, 批发3
                                    // uses dj_hy2, and any other type dj_hy3.
                                    decimal minPrice = member.baseinfo.flag_yhlx == (int)YHLX.批发 ? l.dj_ls :
                                                   (member.baseinfo.flag_yhlx == (int)YHLX.批发2 ? l.dj_hy : (member.baseinfo.flag_yhlx == (int)YHLX.批发3 ? l.dj_hy2 : l.dj_hy3));
                                    // A zero floor means none is set. Example: dj 12 against a
                                    // floor of 10 clears flag_dj, while dj 9 keeps it.
                                    if (minPrice != 0 && l.dj > minPrice)
                                    {
                                        l.flag_dj = 0;
                                    }
                                }
                            }
                        }
                    }

                    // Runs for every callback, so choosing no member clears the form's member
                    // before the form rebinds.
                    _frmLsTable._member = member;
                    _frmLsTable.BindMember(true);
                };
                frm.ShowDialog(_frmLsTable);
                frm.Dispose();
            }
        }

        /// <summary>
        /// Shows the member on its button, then reprices all lines through the member price
        /// strategy and refreshes the line grid; any exception is caught and ignored, keeping
        /// whatever was updated before it.
        /// </summary>
        private void BindMember()
        {
            try
            {
                var label1 = _Panle_Retail.Controls.Find("btnMember", true).FirstOrDefault();
                if (label1 is Label)
                {
                    label1.Tag = _frmLsTable._member;
                    // With no member the default caption returns; names over 7 characters show the
                    // first 5 plus "...", e.g. a 9-character name becomes 5 characters and an
                    // ellipsis.
                    label1.Text = _frmLsTable._member == null? LangUtil.GetLanguageText("选择会员"):
                        (_frmLsTable._member?.baseinfo?.name.Length > 7 ? _frmLsTable._member?.baseinfo?.name.Substring(0, 5) + "..." : _frmLsTable._member?.baseinfo?.name);
                }
                //更新界面会员价和会员积分信息
                BLL.PriceFactory priceFactory = new BLL.PriceFactory();

                var memberPrice = priceFactory.Create();
                var list = _frmLsTable._lines;
                // The list is passed by ref because Execute may replace it, which is why it is
                // written back to the form afterwards; with real-time promotion on, a second pass
                // runs with the flag set to true.
                memberPrice.Execute(_frmLsTable._member, ref list,false);
                if (_frmLsTable._realtimepromotion)
                {
                    memberPrice.Execute(_frmLsTable._member, ref list,true);
                }
                _frmLsTable._lines = list;
                _frmLsTable.buildLine.Fill(_frmLsTable._lines);
            }
            catch (Exception) { }
        }



        /// <summary>
        /// Opens the waiter picker for the current user and shows the choice on the salesperson
        /// button and on the form.
        /// </summary>
        public void btnyyy_Click(object sender, EventArgs e)
        {
            var control = _Panle_Retail.Controls.Find("btnyyy", true).FirstOrDefault();
            // The dialog opens only when the control named btnyyy is found and is a Label;
            // otherwise the click does nothing.
            if (control is Label labelyyy)
            {
                using (FrmWaiter frm = new FrmWaiter(_frmLsTable._user))
                {
                    frm.TransfEvent += (user) =>
                    {
                        if (user != null)
                        {
                            // Same truncation as the member button: more than 7 characters shows
                            // the first 5 plus "...".
                            labelyyy.Text = user.name.Length > 7 ? user.name.Substring(0, 5) + "..." : user.name;
                            labelyyy.Tag = user;
                            _frmLsTable._user = user;
                        }
                        else
                        {
                            // Clearing the selection shows "无", drops the Tag and removes the user
                            // from the form.
                            labelyyy.Text = "无";
                            labelyyy.Tag = null;
                            _frmLsTable._user = null;
                        }
                    };
                    frm.ShowDialog(_frmLsTable);
                }
            }
        }
    }
}
