/*
 * Listens for speech on a pool thread once shown. It then returns to the UI thread to hand the
 * text to TransfEvent and close itself.
 */
using JalriMex.AI.Stubs;
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace JalriMex.AI
{
    /// <summary>
    /// 语音输入：显示后录音识别，识别出的文字经 TransfEvent 交给调用方后关闭；不抢输入框的焦点
    /// </summary>
    public class FrmWave : Form
    {
        /// <summary>识别出的文字</summary>
        public event Action<string> TransfEvent;

        public FrmWave()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            TopMost = true;
            Controls.Add(new Label { Text = "请说话…", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
            // The continuation does not run on the UI thread, so BeginInvoke moves the event and
            // Close onto it.
            Shown += (s, e) => Task.Run(() => Speech.Listen()).ContinueWith(t => BeginInvoke(new Action(() =>
            {
                TransfEvent?.Invoke(t.Result);
                Close();
            })));
        }

        protected override bool ShowWithoutActivation => true;

        /// <summary>检查录音设备
        /// 
        /// </summary>
        public BaseResult CheckDrive()
        {
            // Success only when at least one recording device is counted.
            BaseResult br = new BaseResult { Success = Speech.DeviceCount > 0 };
            if (!br.Success)
            {
                br.Message.Add("未检测到录音设备");
            }
            return br;
        }
    }
}
