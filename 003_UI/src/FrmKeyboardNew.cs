using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Utility;

namespace UI
{
    /// <summary>
    /// 屏幕键盘：按键把字写进打开键盘时活动窗口（没有时为第一个打开的窗口）中有焦点的输入框（键盘本身不取焦点）
    /// </summary>
    public class FrmKeyboardNew : Form
    {
        private readonly Form target = Form.ActiveForm ?? Application.OpenForms.Cast<Form>().FirstOrDefault(t => t.TopLevel && t.Visible);
        private readonly FlowLayoutPanel keys = new FlowLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(6) };

        public FrmKeyboardNew()
        {
            Controls.Add(keys);
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            BackColor = Color.FromArgb(60, 60, 60);
            KeyboardStyle(false);
        }

        protected override bool ShowWithoutActivation => true;

        /// <summary>
        /// numeric 为 true 时只有数字键，否则为数字、字母与常用符号
        /// </summary>
        public void KeyboardStyle(bool numeric)
        {
            string[] rows = numeric
                ? new[] { "789", "456", "123", "0.←" }
                : new[] { "1234567890", "QWERTYUIOP", "ASDFGHJKL-", "ZXCVBNM.:←" };
            keys.Controls.Clear();
            Font font = new Font(PublicUtil.DefaultFontName, PublicUtil.DefaultFontSize18, GraphicsUnit.Pixel);
            foreach (string row in rows)
            {
                foreach (char c in row)
                {
                    Label key = new Label { Text = c.ToString(), Font = font, Size = new Size(56, 50), Margin = new Padding(3), TextAlign = ContentAlignment.MiddleCenter, BackColor = Color.White };
                    key.Click += (s, e) => Press(((Label)s).Text);
                    keys.Controls.Add(key);
                }
                keys.SetFlowBreak(keys.Controls[keys.Controls.Count - 1], true);
            }
            Label close = new Label { Text = "关闭", Font = font, Size = new Size(RowWidth(rows) - 6, 44), Margin = new Padding(3), TextAlign = ContentAlignment.MiddleCenter, BackColor = Color.Silver };
            close.Click += (s, e) => Close();
            keys.Controls.Add(close);
            ClientSize = new Size(RowWidth(rows) + 12, rows.Length * 56 + 62);
        }

        private static int RowWidth(string[] rows)
        {
            return rows[0].Length * 62;
        }

        /// <summary>
        /// 把一键写进目标窗口中有焦点的输入框（"←" 为退格）
        /// </summary>
        private void Press(string key)
        {
            Control focused = target;
            while (focused is ContainerControl container && container.ActiveControl != null)
            {
                focused = container.ActiveControl;
            }
            if (!(focused is TextBoxBase box) || box.ReadOnly)
            {
                return;
            }
            if (key != "←")
            {
                box.SelectedText = key;
            }
            else if (box.SelectionLength > 0)
            {
                box.SelectedText = "";
            }
            else if (box.SelectionStart > 0)
            {
                int start = box.SelectionStart - 1;
                box.Text = box.Text.Remove(start, 1);
                box.SelectionStart = start;
            }
        }
    }
}
