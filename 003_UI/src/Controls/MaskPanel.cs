using System;
using System.Drawing;
using System.Windows.Forms;

namespace UI
{
    /// <summary>
    /// 遮罩：盖住 parent 的全部内容直到 Dispose，其间 parent 不可操作；alpha 为遮罩的不透明度（0～100），showText 时显示“请稍候...”
    /// </summary>
    public class MaskPanel : Panel
    {
        public MaskPanel(Control parent, int alpha, bool showText)
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            Dock = DockStyle.Fill;
            BackColor = Color.FromArgb(Math.Max(0, Math.Min(100, alpha)) * 255 / 100, Color.Black);
            if (showText)
            {
                Controls.Add(new Label { Text = "请稍候...", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, ForeColor = Color.White, BackColor = Color.Transparent });
            }
            parent.Controls.Add(this);
            BringToFront();
        }
    }
}
