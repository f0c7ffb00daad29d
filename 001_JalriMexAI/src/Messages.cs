/*
 * A fixed-size notice with one OK button. Enter or a click closes it with DialogResult OK, and
 * with autoClose it closes itself three seconds after being shown.
 */
using System.Drawing;
using System.Windows.Forms;

namespace JalriMex.AI
{
    /// <summary>
    /// 提示框
    /// </summary>
    public class Messages : Form
    {
        /// <param name="message">提示信息</param>
        /// <param name="autoClose">3秒后自动关闭</param>
        /// <param name="topMost">置顶</param>
        public Messages(string message, bool autoClose, bool topMost)
        {
            var ok = new Button { Text = "确定", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            Controls.Add(new Label { Text = message, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
            Controls.Add(ok);
            AcceptButton = ok;
            Text = "提示";
            ClientSize = new Size(300, 120);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = topMost;
            if (autoClose)
            {
                var timer = new Timer { Interval = 3000 };
                // Stopping first keeps the tick from firing again before the form closes; timing
                // starts at Shown, not at construction.
                timer.Tick += (s, e) => { timer.Stop(); Close(); };
                Shown += (s, e) => timer.Start();
                Disposed += (s, e) => timer.Dispose();
            }
        }
    }
}
