/*
 * Draws a row of up to four label-based tabs as a segmented bar with rounded outer ends. Each
 * label's Tag holds its fill color: white when unselected, _backcolor for the selected one.
 * Label_Click marks one label selected, stores its TabIndex (1 to 4) as Value and raises
 * ValueChanged. Setting Value routes through Label_Click, and Resize splits the width among the
 * tabs whose text is not empty.
 */
using JalriMex.CcTool.Utility;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace System.Windows.Forms
{
    public partial class TabControlEx : UserControl
    {
        /// <summary>
        /// Every label starts with the unselected look, so no tab appears selected until Value is
        /// set or a label is clicked, even though Value starts at 1.
        /// </summary>
        public TabControlEx()
        {
            InitializeComponent();
            foreach (Control item in Controls)
            {
                if (item is Label)
                {
                    Label label = item as Label;
                    label.Tag = Color.White;
                    label.ForeColor = Color.FromArgb(94, 94, 94);
                }
            }
        }

        private int _settab = 1;
        public string Tab1 { get => tab1.Text; set => tab1.Text = value; }

        public string Tab2 { get => tab2.Text; set => tab2.Text = value; }

        public string Tab3 { get => tab3.Text; set => tab3.Text = value; }

        public string Tab4 { get => tab4.Text; set => tab4.Text = value; }

        public int Value
        {
            get => _settab;
            // Selection goes through Label_Click, so ValueChanged fires with null event args. If
            // no control has a matching TabIndex, the number is stored without any repaint or
            // event.
            set
            {
                _settab = value;
                foreach (Control item in Controls)
                {
                    if (item.TabIndex == _settab)
                    {
                        Label_Click(item, null);
                    }
                }
            }
        }

        private Color _backcolor = Color.FromArgb(101, 133, 243);
        private Color _BackColor
        {
            get => _backcolor;
            set
            {
                _backcolor = value;
                Refresh();
            }
        }

        private int _border = 1;
        private int _Border
        {
            get => _border;
            set
            {
                _border = value;
                base.Refresh();
            }
        }

        private Color _bordercolor = Color.FromArgb(101, 133, 243);
        private Color _BorderColor
        {
            get => _bordercolor;
            set
            {
                _bordercolor = value;
                Refresh();
            }
        }

        /// <summary>
        /// Used as the corner arc size of the outer tabs; zero or less switches painting to plain
        /// rectangles.
        /// </summary>
        private int _Radius = 10;
        public int Radius
        {
            get => _Radius;
            set
            {
                _Radius = value;
                Refresh();
            }
        }

        public event EventHandler ValueChanged;

        private void Label_Click(object sender, EventArgs e)
        {
            foreach (Control item in Controls)
            {
                if (item is Label)
                {
                    Label label = item as Label;
                    label.Tag = Color.White;
                    label.ForeColor = Color.FromArgb(94, 94, 94);
                    label.Refresh();
                }
            }
            Label clicked = sender as Label;
            if (clicked != null)
            {
                clicked.Tag = _backcolor;
                clicked.ForeColor = Color.White;
                clicked.Refresh();
                _settab = clicked.TabIndex;
                // The sender passed to handlers is the boxed tab number, not the label.
                ValueChanged?.Invoke(_settab, e);
            }
        }

        private void TabControlEx_Load(object sender, EventArgs e)
        {
            TabControlEx_Resize(null, null);
        }

        /// <summary>
        /// Corner sizes shared between paints; Label_Paint assigns all four for the label it is
        /// painting before using them.
        /// </summary>
        int lt = 1;
        int lb = 1;
        int rt = 1;
        int rb = 1;

        private void Label_Paint(object sender, PaintEventArgs e)
        {
            Label label = sender as Label;
            //画图抗锯齿  
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            //这个影响（字体）文字质量  
            e.Graphics.TextRenderingHint = Drawing.Text.TextRenderingHint.ClearTypeGridFit;
            Rectangle rect = new Rectangle(0, 0, label.Width, label.Height);
            Color backcolor = this.BackColor;
            // A Color in Tag overrides the control's BackColor as the fill.
            if (label.Tag is Color color)
            {
                backcolor = color;
            }
            if (Radius > 0)
            {
                // The first tab gets rounded left corners, the last tab rounded right corners, and
                // the middle tabs 1 pixel arcs, so together they form one pill-shaped bar.
                if (sender.Equals(tab1))
                {
                    lt = lb = Radius;
                    rt = rb = 1;
                    e.Graphics.DrawRectangle(new Pen(_BorderColor, _Border), new Rectangle(rect.X + 10, rect.Y, rect.Width - 1 - 10, rect.Height - 1));
                }
                else if (sender.Equals(tab2) || sender.Equals(tab3))
                {
                    rt = rb = lt = lb = 1;
                    e.Graphics.DrawRectangle(new Pen(_BorderColor, _Border), new Rectangle(rect.X, rect.Y, rect.Width - 1, rect.Height - 1));
                }
                else if (sender.Equals(tab4))
                {
                    lt = lb = 1;
                    rt = rb = Radius;
                    e.Graphics.DrawRectangle(new Pen(_BorderColor, _Border), new Rectangle(rect.X, rect.Y, rect.Width - 1 - 10, rect.Height - 1));
                }
                e.Graphics.FillPath(new SolidBrush(backcolor), DrawRoundRect(rect.X, rect.Y, rect.Width - 1, rect.Height - 1, lt, rt, rb, lb));
                e.Graphics.DrawPath(new Pen(_BorderColor, _Border), DrawRoundRect(rect.X, rect.Y, rect.Width - 1, rect.Height - 1, lt, rt, rb, lb));
            }
            else
            {
                e.Graphics.FillRectangle(new SolidBrush(backcolor), rect);
                e.Graphics.DrawRectangle(new Pen(_BorderColor, _Border), new Rectangle(rect.X, rect.Y, rect.Width - 1, rect.Height - 1));
            }

            //文字
            RectangleF textRect = new RectangleF();
            SizeF textSize = e.Graphics.MeasureString(label.Text, label.Font);
            textRect.Size = textSize;
            // Text is centered by measuring it: on a 100 wide label, text 40 wide starts at x 30.
            float tx = rect.X + (rect.Width - textSize.Width) / 2;
            textRect.Location = new PointF(tx, rect.Y + (rect.Height - textSize.Height) / 2);
            e.Graphics.DrawString(label.Text, label.Font, new SolidBrush(label.ForeColor), textRect);
        }

        /// <summary>
        /// Builds a closed path clockwise from the top-left corner. Each corner value is used as
        /// the arc's bounding box size, so it acts as a diameter: 10 gives a 5 pixel radius, and 1
        /// gives an almost square corner.
        /// </summary>
        private static GraphicsPath DrawRoundRect(int x, int y, int width, int height, int lt, int rt, int rb, int lb)
        {
            GraphicsPath gp = new GraphicsPath();
            gp.AddArc(x, y, lt, lt, 180, 90);
            gp.AddArc(x + width - rt, y, rt, rt, 270, 90);
            gp.AddArc(x + width - rb, y + height - rb, rb, rb, 0, 90);
            gp.AddArc(x, y + height - lb, lb, lb, 90, 90);
            gp.CloseAllFigures();
            return gp;
        }

        /// <summary>
        /// Tabs with empty text get zero width and the rest share the width, with each tab starting
        /// 1 pixel left of the previous one's right edge so that borders overlap. Tab4 absorbs the
        /// rounding remainder. For a width of 397 with four tabs, each gets 99 and tab4 gets 397 -
        /// 297 + 3 = 103.
        /// </summary>
        private void TabControlEx_Resize(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(tab2.Text) && string.IsNullOrEmpty(tab3.Text))
            {
                int width = Width / 2;
                tab2.Width = 0;
                tab3.Width = 0;
                tab1.Width = width;
                tab4.Width = Width - width;
            }
            else if (string.IsNullOrEmpty(tab2.Text))
            {
                int width = Width / 3;
                tab2.Width = 0;
                tab1.Width = width;
                tab3.Width = width;
                tab3.Left = tab1.Right - 1;
                tab4.Width = Width - width * 2 + 2;
            }
            else if (string.IsNullOrEmpty(tab3.Text))
            {
                int width = Width / 3;
                tab3.Width = 0;
                tab1.Width = width;
                tab2.Width = width;
                tab2.Left = tab1.Right - 1;
                tab4.Width = Width - width * 2 + 2;
            }
            else
            {
                int width = Width / 4;
                tab1.Width = width;
                tab2.Width = width;
                tab3.Width = width;
                tab2.Left = tab1.Right - 1;
                tab3.Left = tab2.Right - 1;
                tab4.Width = Width - width * 3 + 3;
            }

            // The heights follow the control, then each label is repainted so the new sizes take
            // effect at once.
            tab1.Height = tab2.Height = tab3.Height = tab4.Height = Height;

            tab1.Refresh();
            tab2.Refresh();
            tab3.Refresh();
            tab4.Refresh();
        }
    }
}
