/*
 * Provides three WinForms controls: a user control that wraps a docked DataGridView, a Label that
 * paints its own fill and border, and an empty title Label subclass.
 */
namespace System.Windows.Forms
{
    /// <summary>
    /// 表格控件：内含铺满的 DataGridView（dgv）
    /// </summary>
    public class DataGridViewEx : UserControl
    {
        protected DataGridView dgv = new DataGridView();

        public DataGridViewEx()
        {
            // The grid fills the control and hides the new-row line and the row headers, so only
            // bound rows show.
            dgv.Dock = DockStyle.Fill;
            dgv.AllowUserToAddRows = false;
            dgv.RowHeadersVisible = false;
            dgv.BackgroundColor = Drawing.Color.White;
            Controls.Add(dgv);
        }

        /// <summary>
        /// 内部表格
        /// </summary>
        public DataGridView DataGridView => dgv;
    }

    /// <summary>
    /// 带背景色与边框色的标签按钮
    /// </summary>
    public class LabelEx : Label
    {
        private Drawing.Color backColor = Drawing.Color.Transparent;
        private Drawing.Color borderColor = Drawing.Color.Transparent;

        public Drawing.Color _BackColor
        {
            get => backColor;
            set
            {
                backColor = value;
                // Invalidate makes the new colour appear on the next paint.
                Invalidate();
            }
        }

        public Drawing.Color _BorderColor
        {
            get => borderColor;
            set
            {
                borderColor = value;
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Width - 1 and Height - 1 keep the one-pixel border's right and bottom edges inside
            // the control, because DrawRectangle draws one pixel past the given size.
            var rect = new Drawing.Rectangle(0, 0, Width - 1, Height - 1);
            using (var brush = new Drawing.SolidBrush(backColor))
            using (var pen = new Drawing.Pen(borderColor))
            {
                e.Graphics.FillRectangle(brush, rect);
                e.Graphics.DrawRectangle(pen, rect);
            }
            // The base call draws the text after the fill, so the text stays on top.
            base.OnPaint(e);
        }
    }

    /// <summary>
    /// 标题栏
    /// </summary>
    public class TitleEx : Label
    {
    }
}
