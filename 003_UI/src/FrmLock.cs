/*
 * Covers the primary screen with a borderless, topmost form that holds a centered panel for the
 * password. Unlock compares the entered text with the logged-on user's password. On a match it
 * closes the form with OK; otherwise it shows an error and clears the box. OnFormClosing cancels
 * user-initiated closes until Unlock has succeeded.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Utility;

namespace UI
{
    /// <summary>
    /// 锁屏：铺满屏幕，输入当前登录用户的密码才能关闭
    /// </summary>
    public class FrmLock : FormBase
    {
        private readonly TextBox txtPwd;
        private readonly Label lblTip;
        /// <summary>
        /// Set only by Unlock and read by OnFormClosing.
        /// </summary>
        private bool unlocked;

        public FrmLock()
        {
            Font font = new Font(PublicUtil.DefaultFontName, PublicUtil.DefaultFontSize18, GraphicsUnit.Pixel);
            Panel box = new Panel { Size = new Size(360, 200), BackColor = Color.White, Anchor = AnchorStyles.None };
            // When no user is logged on, the cashier name is shown as blank.
            Label lblUser = new Label { Text = "已锁屏  收银员：" + LogonModel.user?.name, Font = font, Location = new Point(20, 20), Size = new Size(320, 30) };
            txtPwd = new TextBox { Name = "txtPwd", UseSystemPasswordChar = true, Font = font, Location = new Point(20, 60), Size = new Size(320, 30) };
            lblTip = new Label { Name = "lblTip", Text = "请输入密码解锁", ForeColor = Color.Gray, Font = font, Location = new Point(20, 100), Size = new Size(320, 30) };
            Button btnOk = new Button { Name = "btnOk", Text = "解锁", Font = font, Location = new Point(240, 145), Size = new Size(100, 38) };
            btnOk.Click += (s, e) => Unlock(txtPwd.Text);
            box.Controls.AddRange(new Control[] { lblUser, txtPwd, lblTip, btnOk });
            Controls.Add(box);
            AcceptButton = btnOk;
            BackColor = Color.FromArgb(43, 173, 143);
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            Bounds = Screen.PrimaryScreen.Bounds;
            ShowInTaskbar = false;
            TopMost = true;
            Text = "锁屏";
            // Centered on Load, once the full-screen ClientSize is known. On a 1920×1080 screen
            // the panel lands at (780, 440).
            Load += (s, e) => box.Location = new Point((ClientSize.Width - box.Width) / 2, (ClientSize.Height - box.Height) / 2);
        }

        /// <summary>
        /// 密码与登录用户的相同时解锁并关闭
        /// </summary>
        public bool Unlock(string pwd)
        {
            // When no user is logged on, the expected password is the empty string.
            unlocked = pwd == (LogonModel.user?.pwd ?? "");
            if (!unlocked)
            {
                Log.Info("锁屏解锁密码错误");
                lblTip.Text = "密码错误";
                lblTip.ForeColor = Color.Red;
                txtPwd.Clear();
                return false;
            }
            // unlocked is already true at this point, so OnFormClosing lets this Close through.
            DialogResult = DialogResult.OK;
            Close();
            return true;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Only UserClosing is blocked (the close button or Alt+F4). Other close reasons, such
            // as application exit, are let through.
            e.Cancel = !unlocked && e.CloseReason == CloseReason.UserClosing;
            base.OnFormClosing(e);
        }
    }
}
