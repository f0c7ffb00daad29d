using log4net;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Utility;

namespace UI
{
    /// <summary>
    /// 窗体基类：日志与后台任务
    /// </summary>
    public class FormBase : Form
    {
        protected ILog Log = LogManager.GetLogger("SYSLOG");

        /// <summary>
        /// 后台执行 work（参数为 arg），完成后在界面线程以其结果调用 completed
        /// </summary>
        public void DoWorkAsync(Func<object, object> work, Action<object> completed, object arg = null)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, e) => e.Result = work(e.Argument);
            worker.RunWorkerCompleted += (s, e) =>
            {
                worker.Dispose();
                if (e.Error != null)
                {
                    Log.Error("后台任务失败:" + e.Error.Message + e.Error.StackTrace);
                    return;
                }
                completed?.Invoke(e.Result);
            };
            worker.RunWorkerAsync(arg);
        }

        /// <summary>
        /// 对话框的外观：固定边框、居中、不进任务栏
        /// </summary>
        protected void Dialog(string title, Size clientSize)
        {
            ClientSize = clientSize;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = LangUtil.GetLanguageText(title);
        }

        /// <summary>
        /// 模态提示
        /// </summary>
        protected void Tip(string message)
        {
            using (Messages msg = new Messages(LangUtil.GetLanguageText(message)))
            {
                msg.ShowDialog(this);
            }
        }
    }
}
