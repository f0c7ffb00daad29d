/*
 * Member picker dialog. Search, which Enter also triggers, calls MemberBLL.Find with the trimmed
 * text, stores the result in _member and shows it. OK raises TransfEvent with _member only when
 * there is one. Clear raises it with null. Both then close with DialogResult.OK. Cancel closes
 * without raising the event.
 */
using BLL;
using Model;
using System.Drawing;
using System.Windows.Forms;
using Utility;

namespace UI
{
    /// <summary>
    /// 选择会员：按会员卡号或手机号查本机会员，“确定”交回找到的会员，“清除会员”交回 null
    /// </summary>
    public class FrmMember : FormBase
    {
        public delegate void TransfDelegate(Member member);
        /// <summary>
        /// Raised before the dialog closes. Because both OK and Clear end with DialogResult.OK,
        /// subscribers tell the two apart by whether the argument is null.
        /// </summary>
        public event TransfDelegate TransfEvent;

        /// <summary>
        /// Starts as the member passed in, so pressing OK without searching returns the current
        /// member.
        /// </summary>
        private Member _member;
        /// <summary>
        /// 打开处："0" 收银
        /// </summary>
        private readonly string _type;
        private readonly TextBox txtKey;
        private readonly Label lblInfo;

        public FrmMember(Member member, string type)
        {
            _member = member;
            _type = type;
            Font font = new Font(PublicUtil.DefaultFontName, PublicUtil.DefaultFontSizeBig, GraphicsUnit.Pixel);
            txtKey = new TextBox { Name = "txtKey", Font = font, Location = new Point(20, 20), Size = new Size(250, 30) };
            Button btnSearch = new Button { Name = "btnSearch", Text = LangUtil.GetLanguageText("查询"), Font = font, Location = new Point(280, 18), Size = new Size(90, 32) };
            lblInfo = new Label { Name = "lblInfo", Font = font, Location = new Point(20, 65), Size = new Size(350, 60), Text = Info() };
            Button btnOk = new Button { Name = "btnOk", Text = LangUtil.GetLanguageText("确定"), Font = font, Location = new Point(20, 140), Size = new Size(110, 36) };
            Button btnClear = new Button { Name = "btnClear", Text = LangUtil.GetLanguageText("清除会员"), Font = font, Location = new Point(140, 140), Size = new Size(110, 36) };
            Button btnCancel = new Button { Name = "btnCancel", Text = LangUtil.GetLanguageText("取消"), Font = font, Location = new Point(260, 140), Size = new Size(110, 36), DialogResult = DialogResult.Cancel };
            btnSearch.Click += (s, e) =>
            {
                // A failed search sets _member to null, so OK then does nothing until a search
                // succeeds or Clear is pressed.
                _member = new MemberBLL().Find(txtKey.Text.Trim());
                lblInfo.Text = _member == null ? LangUtil.GetLanguageText("没有此会员") : Info();
            };
            btnOk.Click += (s, e) =>
            {
                if (_member != null)
                {
                    Transf(_member);
                }
            };
            btnClear.Click += (s, e) => Transf(null);
            Controls.AddRange(new Control[] { txtKey, btnSearch, lblInfo, btnOk, btnClear, btnCancel });
            // Enter runs the search, not OK.
            AcceptButton = btnSearch;
            CancelButton = btnCancel;
            Dialog("选择会员", new Size(390, 195));
        }

        private string Info()
        {
            // Shows the name, card number and phone, separated by two spaces.
            return _member == null ? LangUtil.GetLanguageText("输入会员卡号或手机号") : _member.baseinfo.name + "  " + _member.baseinfo.membercard + "  " + _member.baseinfo.phone;
        }

        private void Transf(Member member)
        {
            TransfEvent?.Invoke(member);
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
