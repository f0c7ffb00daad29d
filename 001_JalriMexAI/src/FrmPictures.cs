/*
 * Shows the stored pictures of the product named by _Query as buttons, newest first. On a click it
 * passes the full path of that picture through CallbackReceived, then closes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace JalriMex.AI
{
    /// <summary>
    /// 选择商品图片：列出销售时存下的该商品图片（AI\Picture\名称\），点一张即回传其文件名并关闭
    /// </summary>
    public class FrmPictures : Form
    {
        /// <summary>商品</summary>
        public GoodsModel _Query;

        /// <summary>选中的图片文件</summary>
        public event Action<string> CallbackReceived;

        public FrmPictures()
        {
            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true };
            Controls.Add(panel);
            ClientSize = new Size(560, 400);
            StartPosition = FormStartPosition.CenterScreen;
            Load += (s, e) =>
            {
                Text = "选择图片：" + _Query?.mc;
                // When _Query or its name is null, the base picture folder itself is listed.
                var dir = Path.Combine(Global.AIPictureDirectory, _Query?.mc ?? "");
                // Descending path order puts the latest timestamp names first.
                var files = Directory.Exists(dir) ? Directory.GetFiles(dir, "*.jpg").OrderByDescending(t => t).ToArray() : new string[0];
                foreach (var file in files)
                {
                    var button = new Button { Name = Path.GetFileName(file), Size = new Size(128, 128), BackgroundImageLayout = ImageLayout.Zoom };
                    // The image is read from an in-memory copy and duplicated into a new Bitmap,
                    // so the file stays unlocked and the stream can be closed.
                    using (var ms = new MemoryStream(File.ReadAllBytes(file)))
                    {
                        button.BackgroundImage = new Bitmap(Image.FromStream(ms));
                    }
                    button.Click += (o, a) =>
                    {
                        CallbackReceived?.Invoke(file);
                        Close();
                    };
                    panel.Controls.Add(button);
                }
                if (files.Length == 0)
                {
                    panel.Controls.Add(new Label { Text = "暂无图片", AutoSize = true });
                }
            };
        }
    }
}
