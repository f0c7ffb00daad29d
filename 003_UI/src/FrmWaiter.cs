/*
 * Salesperson picker that hands back its choice through TransfEvent. The list holds all users from
 * Tb_UserBLL and preselects the one whose id matches the passed user. OK or a double-click raises
 * the event with the selected user, "None" raises it with null, and both then close with
 * DialogResult.OK. Cancel closes without raising it.
 */
using BLL;
using Model;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Utility;

namespace UI
{
    /// <summary>
    /// 选择营业员（tb_user）：“确定”交回选中的，“无”交回 null
    /// </summary>
    public class FrmWaiter : FormBase
    {
        /// <summary>
        /// Handlers must be attached before the dialog is shown; a null argument means "None" was
        /// chosen.
        /// </summary>
        public delegate void TransfDelegate(Tb_User user);
        public event TransfDelegate TransfEvent;

        public FrmWaiter(Tb_User user)
        {
            Font font = new Font(PublicUtil.DefaultFontName, PublicUtil.DefaultFontSizeBig, GraphicsUnit.Pixel);
            ListBox lstUser = new ListBox { Name = "lstUser", Font = font, Location = new Point(20, 20), Size = new Size(300, 200), DisplayMember = "name" };
            lstUser.Items.AddRange(new Tb_UserBLL().GetList().ToArray());
            // For a null user, user?.id is null, so normally no item matches and nothing is
            // preselected.
            lstUser.SelectedItem = lstUser.Items.Cast<Tb_User>().FirstOrDefault(t => t.id == user?.id);
            Button btnOk = new Button { Name = "btnOk", Text = LangUtil.GetLanguageText("确定"), Font = font, Location = new Point(20, 235), Size = new Size(90, 36) };
            Button btnNone = new Button { Name = "btnNone", Text = LangUtil.GetLanguageText("无"), Font = font, Location = new Point(125, 235), Size = new Size(90, 36) };
            Button btnCancel = new Button { Name = "btnCancel", Text = LangUtil.GetLanguageText("取消"), Font = font, Location = new Point(230, 235), Size = new Size(90, 36), DialogResult = DialogResult.Cancel };
            btnOk.Click += (s, e) =>
            {
                // With no selection, OK does nothing and the dialog stays open.
                if (lstUser.SelectedItem != null)
                {
                    Transf((Tb_User)lstUser.SelectedItem);
                }
            };
            lstUser.DoubleClick += (s, e) => btnOk.PerformClick();
            btnNone.Click += (s, e) => Transf(null);
            Controls.AddRange(new Control[] { lstUser, btnOk, btnNone, btnCancel });
            CancelButton = btnCancel;
            Dialog("选择营业员", new Size(340, 290));
        }

        /// <summary>
        /// The event is raised before Close, so handlers run while the dialog still exists. With no
        /// subscriber the choice is dropped, but the dialog still closes with OK.
        /// </summary>
        private void Transf(Tb_User user)
        {
            TransfEvent?.Invoke(user);
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
