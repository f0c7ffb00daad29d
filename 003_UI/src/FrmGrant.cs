using BLL;
using Model;
using Model.Enums;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Utility;

namespace UI
{
    /// <summary>
    /// 主管授权：输入有此功能权限的主管的工号与密码，通过时 DialogResult 为 OK
    /// </summary>
    public class FrmGrant : FormBase
    {
        private readonly BmFunction bmgn;
        private readonly TextBox txtCode;
        private readonly TextBox txtPwd;
        private readonly Label lblTip;

        public FrmGrant(BmFunction bmgn)
        {
            this.bmgn = bmgn;
            Font font = new Font(PublicUtil.DefaultFontName, PublicUtil.DefaultFontSizeMedium, GraphicsUnit.Pixel);
            txtCode = new TextBox { Name = "txtCode", Font = font, Location = new Point(110, 20), Size = new Size(200, 28) };
            txtPwd = new TextBox { Name = "txtPwd", Font = font, UseSystemPasswordChar = true, Location = new Point(110, 60), Size = new Size(200, 28) };
            lblTip = new Label { Name = "lblTip", Text = "此功能需要主管授权", ForeColor = Color.Gray, Font = font, Location = new Point(20, 100), Size = new Size(290, 28) };
            Button btnOk = new Button { Name = "btnOk", Text = "授权", Font = font, Location = new Point(110, 140), Size = new Size(90, 34) };
            Button btnCancel = new Button { Name = "btnCancel", Text = "取消", Font = font, DialogResult = DialogResult.Cancel, Location = new Point(220, 140), Size = new Size(90, 34) };
            btnOk.Click += (s, e) => Approve(txtCode.Text, txtPwd.Text);
            Controls.AddRange(new Control[]
            {
                new Label { Text = "主管工号", Font = font, Location = new Point(20, 24), AutoSize = true }, txtCode,
                new Label { Text = "密码", Font = font, Location = new Point(20, 64), AutoSize = true }, txtPwd, lblTip, btnOk, btnCancel
            });
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            ClientSize = new Size(330, 190);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "主管授权";
        }

        /// <summary>
        /// 主管工号与密码相符且有此权限时关闭并返回 OK，否则提示原因
        /// </summary>
        public bool Approve(string code, string pwd)
        {
            BaseResult br = new GrantBLL().Approve(bmgn, code, pwd);
            if (!br.Success)
            {
                lblTip.Text = br.Message.FirstOrDefault();
                lblTip.ForeColor = Color.Red;
                txtPwd.Clear();
                return false;
            }
            DialogResult = DialogResult.OK;
            Close();
            return true;
        }
    }
}
