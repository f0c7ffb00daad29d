/*
 * Wraps a BackgroundWorker in a small fixed dialog. The bar follows reported progress, the button
 * asks for cancellation when the worker allows it, and completion closes the form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace JalriMex.AI
{
    /// <summary>
    /// 后台任务进度，任务结束时关闭
    /// </summary>
    public class ProcessBar : Form
    {
        public ProcessBar(BackgroundWorker bw)
        {
            var bar = new ProgressBar { Dock = DockStyle.Top, Height = 24 };
            var cancel = new Button { Text = "取消", Dock = DockStyle.Bottom, Enabled = bw.WorkerSupportsCancellation };
            cancel.Click += (s, e) => bw.CancelAsync();
            // Clamped to 0–100 because ProgressBar.Value throws outside its range; for example, a
            // report of 120 shows 100.
            bw.ProgressChanged += (s, e) => bar.Value = Math.Max(0, Math.Min(100, e.ProgressPercentage));
            bw.RunWorkerCompleted += (s, e) => Close();
            Text = "正在处理";
            ClientSize = new Size(320, 60);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ControlBox = false;
            Controls.Add(bar);
            Controls.Add(cancel);
        }
    }
}
