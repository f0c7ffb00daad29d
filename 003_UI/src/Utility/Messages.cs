/*
 * A small, centred, fixed-size prompt: a message label over a right-aligned button row. It can
 * close itself after a delay, or show itself modally from inside its own constructor.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Utility
{
    /// <summary>
    /// 提示与确认对话框：onlyOk 为 false 时另有“取消”，确定返回 DialogResult.OK；
    /// autoClose 秒后自动关闭；showNow 时在构造中即模态显示
    /// </summary>
    public class Messages : Form
    {
        /// <summary>
        /// Used only when autoClose is above 0, and disposed together with the form.
        /// </summary>
        private readonly Timer timer = new Timer();

        public Messages(string message, bool onlyOk = true, bool topMost = false, string okText = null, string cancelText = null, int autoClose = 0, bool showNow = false)
        {
            Font font = new Font(PublicUtil.DefaultFontName, PublicUtil.DefaultFontSizeMedium, GraphicsUnit.Pixel);
            Label lblMessage = new Label { Name = "lblMessage", Dock = DockStyle.Fill, Font = font, Text = message, TextAlign = ContentAlignment.MiddleCenter };
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 48, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(8) };
            Button btnOk = new Button { Name = "btnOk", Text = okText ?? "确定", DialogResult = DialogResult.OK, Font = font, Size = new Size(90, 32) };
            buttons.Controls.Add(btnOk);
            // With only an OK button, both Enter and Esc choose OK, so Esc also returns
            // DialogResult.OK. Adding Cancel reassigns Esc to it.
            AcceptButton = CancelButton = btnOk;
            if (!onlyOk)
            {
                Button btnCancel = new Button { Name = "btnCancel", Text = cancelText ?? "取消", DialogResult = DialogResult.Cancel, Font = font, Size = new Size(90, 32) };
                // The right-to-left flow puts OK at the right edge and Cancel to its left.
                buttons.Controls.Add(btnCancel);
                CancelButton = btnCancel;
            }
            Controls.Add(lblMessage);
            Controls.Add(buttons);
            ClientSize = new Size(380, 180);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "提示";
            TopMost = topMost;
            if (autoClose > 0)
            {
                // Seconds to milliseconds, so 3 becomes 3000. The timer starts on Shown, so the
                // countdown begins once the dialog is visible; closing a modal form this way
                // returns Cancel.
                timer.Interval = autoClose * 1000;
                timer.Tick += (s, e) => Close();
                Shown += (s, e) => timer.Start();
            }
            if (showNow)
            {
                // Blocks inside the constructor, with no owner, until the dialog closes. The
                // caller then only needs to dispose it, as ReportForm does.
                ShowDialog();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                timer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
