using System.Drawing;
using System.Windows.Forms;

namespace UI
{
    public static class PanelScroll
    {
        /// <summary>
        /// 可滚动面板：出滚动条，并可在其中（输入框以外）按住拖动上下滚动（触摸屏）
        /// </summary>
        public static void InitializePanelScroll(this ScrollableControl panel)
        {
            panel.AutoScroll = true;
            Point? down = null;
            int top = 0;
            void Bind(Control control)
            {
                if (control is TextBoxBase || control is ListControl || control is UpDownBase || control is DateTimePicker)
                {
                    return;
                }
                control.MouseDown += (s, e) => { down = Cursor.Position; top = -panel.AutoScrollPosition.Y; };
                control.MouseUp += (s, e) => down = null;
                control.MouseMove += (s, e) =>
                {
                    if (down != null && e.Button == MouseButtons.Left)
                    {
                        panel.AutoScrollPosition = new Point(0, top - (Cursor.Position.Y - down.Value.Y));
                    }
                };
                foreach (Control child in control.Controls)
                {
                    Bind(child);
                }
            }
            Bind(panel);
        }
    }
}
