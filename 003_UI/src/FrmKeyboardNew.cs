/*
 * Shows an on-screen keyboard that never takes focus, so the window the user was typing in stays
 * active. WS_EX_NOACTIVATE and ShowWithoutActivation keep this window inactive. Track runs on
 * Application.Idle and records the focused text box of another open form. Clicking a key label
 * calls Press, which runs Track again and then edits that text box through its selection.
 * KeyboardStyle rebuilds the keys for numeric or full layout. Closing the form unhooks the Idle
 * handler.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Utility;

namespace UI
{
    /// <summary>
    /// 屏幕键盘：不取得焦点，按键写入其他窗体中最后获得焦点的输入框
    /// </summary>
    public class FrmKeyboardNew : Form
    {
        /// <summary>
        /// The side of one key in pixels. The grid pitch is KeySize + 4 = 56, so keys have a
        /// 4-pixel gap.
        /// </summary>
        private const int KeySize = 52;
        /// <summary>
        /// The last focused text box found in another form. It is null until one is found and keeps
        /// its old value when nothing else has focus.
        /// </summary>
        private TextBoxBase target;

        public FrmKeyboardNew()
        {
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            BackColor = Color.FromArgb(240, 245, 253);
            Text = "键盘";
            KeyboardStyle(false);
            // Application.Idle is a static event, so this handler stays attached until
            // OnFormClosed removes it.
            Application.Idle += Track;
        }

        protected override bool ShowWithoutActivation => true;

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= 0x08000000; // WS_EX_NOACTIVATE
                return cp;
            }
        }

        /// <summary>
        /// number 为 true 时是数字键盘，否则为数字与字母的全键盘
        /// </summary>
        public void KeyboardStyle(bool number)
        {
            // Removes the previous keys so that switching styles does not stack two layouts.
            Controls.Clear();
            string[] rows = number ? new[] { "789", "456", "123", "0." } : new[] { "1234567890", "QWERTYUIOP", "ASDFGHJKL", "ZXCVBNM" };
            int y = 4;
            foreach (string row in rows)
            {
                for (int i = 0; i < row.Length; i++)
                {
                    AddKey(row[i].ToString(), i, y, 1);
                }
                y += KeySize + 4;
            }
            // On the 3-wide numeric pad each function key is one column wide, at columns 0, 1 and
            // 2. On the 10-wide full keyboard each is two columns wide, at columns 0, 2 and 4.
            int width = number ? 1 : 2;
            AddKey("退格", 0, y, width);
            AddKey("清空", width, y, width);
            AddKey("关闭", 2 * width, y, width);
            // The width comes from the first row. The full keyboard is 10 × 56 + 4 = 564 pixels
            // wide. After four rows y is 228, so the height is 228 + 56 = 284.
            ClientSize = new Size(rows[0].Length * (KeySize + 4) + 4, y + KeySize + 4);
        }

        /// <summary>
        /// column and width are in grid cells. A width of w cells gives w × 56 − 4 pixels, so two
        /// cells are 108 pixels.
        /// </summary>
        private void AddKey(string key, int column, int y, int width)
        {
            Label label = new Label
            {
                Name = "key" + key, Text = key, BackColor = Color.White, BorderStyle = BorderStyle.FixedSingle, TextAlign = ContentAlignment.MiddleCenter,
                Font = new Font(PublicUtil.DefaultFontName, PublicUtil.DefaultFontSize18, GraphicsUnit.Pixel),
                Location = new Point(4 + column * (KeySize + 4), y), Size = new Size(width * (KeySize + 4) - 4, KeySize)
            };
            label.Click += (s, e) => Press(key);
            Controls.Add(label);
        }

        /// <summary>
        /// 记下其他窗体中获得焦点的输入框
        /// </summary>
        private void Track(object sender, EventArgs e)
        {
            // Skips this form and follows nested ContainerControl.ActiveControl chains down to the
            // innermost active control. The first focused TextBoxBase found wins and the search
            // stops.
            foreach (Form form in Application.OpenForms)
            {
                Control control = form == this ? null : form.ActiveControl;
                while (control is ContainerControl container && container.ActiveControl != null)
                {
                    control = container.ActiveControl;
                }
                if (control is TextBoxBase textBox && textBox.Focused)
                {
                    target = textBox;
                    return;
                }
            }
        }

        private void Press(string key)
        {
            // Refreshes the target before acting. Close is handled before the target check so that
            // the keyboard can be closed without a target.
            Track(this, EventArgs.Empty);
            if (key == "关闭")
            {
                Close();
                return;
            }
            if (target == null || target.IsDisposed)
            {
                return;
            }
            if (key == "清空")
            {
                target.Clear();
                return;
            }
            if (key == "退格")
            {
                // With no selection, this selects the character before the caret. Replacing the
                // selection with "" then deletes either the selection or that one character. At
                // position 0 nothing is deleted.
                if (target.SelectionLength == 0 && target.SelectionStart > 0)
                {
                    target.Select(target.SelectionStart - 1, 1);
                }
                key = "";
            }
            // Typed keys replace any selected text, the same way as typing on a physical keyboard.
            target.SelectedText = key;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Application.Idle -= Track;
            base.OnFormClosed(e);
        }
    }
}
