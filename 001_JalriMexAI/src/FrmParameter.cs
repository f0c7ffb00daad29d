/*
 * Builds one label and combo box per settings key from items. It fills them from the INI file each
 * time the form becomes visible, and on save writes every value back before raising
 * RefreshParameters. Controls are found by name through the key, so each key in items must be
 * unique, and camera and dzc_port must stay in the list.
 */
using AForge.Video.DirectShow;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace JalriMex.AI
{
    /// <summary>
    /// AI及电子秤参数设置：编辑 AI\Config\Setting.ini 中 LoadParameters 读取的键，保存后通知重新加载
    /// </summary>
    public class FrmParameter : Form
    {
        /// <summary>参数已保存</summary>
        public event Action RefreshParameters;

        //键、名称、可选值
        private static readonly string[][] items =
        {
            new[] { "enable_identify", "启用AI识别(0否1是)", "0", "1" },
            new[] { "auto_identify", "启用自动识别(0否1是)", "0", "1" },
            new[] { "identify_qz", "启用起重识别(0否1是)", "0", "1" },
            new[] { "search_not_identify", "手动查询时不自动识别(0否1是)", "0", "1" },
            new[] { "weigh_to_zero", "称重前未清零禁止销售(0否1是)", "0", "1" },
            new[] { "ai_host", "AI服务地址" },
            new[] { "ai_qz_limit", "起重识别取前" },
            new[] { "ai_wz_limit", "稳定识别取前" },
            new[] { "ai_sim", "置信度" },
            new[] { "ai_sim_diff", "置信度差值" },
            new[] { "ai_sim_qz", "起重置信度" },
            new[] { "identify_qz_weight", "起重识别重量(kg)" },
            new[] { "zl_digit", "重量小数位" },
            new[] { "return_zero", "归零值" },
            new[] { "conver_units", "单位转换(0千克 1转斤)", "0", "1" },
            new[] { "unit", "转斤时单位(1为500g 2为公斤)", "0", "1", "2" },
            new[] { "camera", "摄像头" },
            new[] { "dzc_pp", "电子秤品牌", "JSJASC", "CAS" },
            new[] { "dzc_port", "电子秤端口" },
            new[] { "rect", "裁剪图片(x,y,宽,高)" },
        };

        /// <summary>
        /// Two columns put each label and its box on one row, in the order of items.
        /// </summary>
        private readonly TableLayoutPanel table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true };

        public FrmParameter()
        {
            Text = "AI参数设置";
            ClientSize = new Size(460, 620);
            StartPosition = FormStartPosition.CenterScreen;
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 55));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 45));
            foreach (var item in items)
            {
                var box = new ComboBox { Name = item[0], Dock = DockStyle.Fill };
                // Entries after the label become the drop-down choices; keys without any take free
                // text.
                box.Items.AddRange(item.Skip(2).ToArray());
                table.Controls.Add(new Label { Text = item[1], AutoSize = true, Anchor = AnchorStyles.Left });
                table.Controls.Add(box);
            }
            var save = new Button { Name = "save", Text = "保存", Dock = DockStyle.Bottom };
            save.Click += (s, e) => Save();
            Controls.Add(table);
            Controls.Add(save);
            AcceptButton = save;
            VisibleChanged += (s, e) =>
            {
                if (Visible)
                {
                    Fill();
                }
            };
        }

        /// <summary>读取当前值，摄像头和端口列出本机设备</summary>
        private void Fill()
        {
            // Camera and port choices are rebuilt on every show, so newly attached devices are
            // listed.
            var camera = (ComboBox)table.Controls["camera"];
            camera.Items.Clear();
            foreach (FilterInfo info in new FilterInfoCollection(FilterCategory.VideoInputDevice))
            {
                camera.Items.Add(info.Name);
            }
            var port = (ComboBox)table.Controls["dzc_port"];
            port.Items.Clear();
            port.Items.AddRange(SerialPort.GetPortNames());
            foreach (var item in items)
            {
                // A stored value outside the choices still shows, because the boxes accept any
                // text.
                table.Controls[item[0]].Text = Global.Ini.GetValue(Global.IniKey, item[0]);
            }
        }

        /// <summary>保存（空值删除该键，重新加载时恢复默认）</summary>
        private void Save()
        {
            foreach (var item in items)
            {
                // Every key is written, including unchanged ones, with surrounding spaces removed.
                Global.Ini.SetValue(Global.IniKey, item[0], table.Controls[item[0]].Text.Trim());
            }
            Log.Info("保存AI参数");
            RefreshParameters?.Invoke();
            // Setting DialogResult closes the form when it was opened with ShowDialog.
            DialogResult = DialogResult.OK;
        }
    }
}
