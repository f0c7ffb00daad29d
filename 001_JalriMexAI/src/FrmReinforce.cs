/*
 * Shows live camera video. On each click it saves the current frame, recognizes it to get its
 * feature, and teaches that feature to the engine under _Query's name. It reuses the shared
 * recognition camera when one is open, and otherwise opens the first device. On close it stops
 * only a camera it opened itself.
 */
using AForge.Controls;
using AForge.Video.DirectShow;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace JalriMex.AI
{
    /// <summary>
    /// AI学习：商品放在摄像头前，每点一次“学习”拍一张照片，将其特征学习为该商品
    /// </summary>
    public class FrmReinforce : Form
    {
        /// <summary>学习的商品</summary>
        public GoodsModel _Query;

        private readonly IAIBLL AIBLL = new AIBLL();

        private readonly VideoSourcePlayer _VideoSourcePlayer = new VideoSourcePlayer { Dock = DockStyle.Fill };

        private readonly Label state = new Label { Name = "state", Dock = DockStyle.Bottom, Height = 24, TextAlign = ContentAlignment.MiddleCenter };

        /// <summary>
        /// Successful learns in this session, shown in the status text.
        /// </summary>
        private int count;

        public FrmReinforce()
        {
            var study = new Button { Name = "study", Text = "学习", Dock = DockStyle.Bottom, Height = 36 };
            study.Click += (s, e) => Study();
            Controls.Add(_VideoSourcePlayer);
            Controls.Add(state);
            Controls.Add(study);
            ClientSize = new Size(400, 360);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            Load += (s, e) =>
            {
                Text = "AI学习：" + _Query?.mc;
                //识别用的摄像头未打开时打开第一个
                _VideoSourcePlayer.VideoSource = Global._VideoCaptureDevice;
                FilterInfoCollection cameras = new FilterInfoCollection(FilterCategory.VideoInputDevice);
                if (_VideoSourcePlayer.VideoSource == null && cameras.Count > 0)
                {
                    _VideoSourcePlayer.VideoSource = new VideoCaptureDevice(cameras[0].MonikerString);
                }
                _VideoSourcePlayer.Start();
                state.Text = _VideoSourcePlayer.IsRunning ? "请将商品放在摄像头前" : "未连接摄像头";
            };
            FormClosed += (s, e) =>
            {
                // The shared camera is left running for recognition.
                if (_VideoSourcePlayer.VideoSource != Global._VideoCaptureDevice)
                {
                    _VideoSourcePlayer.Stop();
                }
            };
        }

        /// <summary>拍照并学习
        /// 
        /// </summary>
        private void Study()
        {
            Bitmap bitmap = _VideoSourcePlayer.GetCurrentVideoFrame();
            if (bitmap == null)
            {
                state.Text = "未连接摄像头";
                return;
            }
            Directory.CreateDirectory(Global.AIImageDirectory);
            // AIImageDirectory is used as a prefix, so it must end with a path separator; the
            // millisecond timestamp keeps names unique and sortable.
            string _fileName = $@"{Global.AIImageDirectory}{DateTime.Now:yyyyMMddHHmmssfff}.jpg";
            using (bitmap)
            {
                bitmap.Save(_fileName, ImageFormat.Jpeg);
            }
            // No bytes are passed, so Recognize reads the file just saved.
            BaseResult br = AIBLL.Recognize(_fileName);
            if (br.Success)
            {
                // _Query must be set here; a missing feature is still posted as null.
                br = AIBLL.Add(new AIResult { sales_name = _Query.mc, feature = (br.Data as AIModel)?.feature });
            }
            // count only increases on success, so the message counts learned samples.
            state.Text = br.Success ? $"已学习{++count}次" : string.Join(",", br.Message);
            Log.Info($"AI学习【{_Query.mc}】{state.Text}");
        }
    }
}
