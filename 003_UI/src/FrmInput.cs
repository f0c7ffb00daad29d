/*
 * Builds a modal form with one caption label and one text box per caption, each row 45 pixels
 * below the last, with OK and Cancel buttons under the last row. Ask creates the form, shows it
 * modally and disposes it, then returns the trimmed box texts in caption order, or null when the
 * dialog is cancelled.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Utility;

namespace UI
{
    /// <summary>
    /// 输入框：每个标题一行（txt0、txt1…；“密码”不显示字符），“确定”交回各行文字
    /// </summary>
    public class FrmInput : FormBase
    {
        /// <summary>
        /// Kept in caption order so that Ask can return the texts in the same order as the captions
        /// it was given.
        /// </summary>
        private readonly TextBox[] boxes;

        private FrmInput(string title, string[] captions)
        {
            Font font = new Font(PublicUtil.DefaultFontName, PublicUtil.DefaultFontSizeBig, GraphicsUnit.Pixel);
            // Row i sits at y = 20 + 45i, so the third caption (i = 2) is at y = 110. Only the
            // label text is translated, so the password mask depends on the caption exactly
            // matching "密码" before translation.
            boxes = captions.Select((c, i) => new TextBox { Name = "txt" + i, Font = font, Location = new Point(100, 20 + i * 45), Size = new Size(220, 30), UseSystemPasswordChar = c == "密码" }).ToArray();
            Controls.AddRange(captions.Select((c, i) => new Label { Text = LangUtil.GetLanguageText(c), Font = font, Location = new Point(20, 23 + i * 45), Size = new Size(80, 30) }).ToArray());
            Controls.AddRange(boxes);
            // With two captions, the buttons go at y = 110 and the dialog is 166 pixels high.
            int y = 20 + captions.Length * 45;
            Button btnOk = new Button { Name = "btnOk", Text = LangUtil.GetLanguageText("确定"), Font = font, Location = new Point(100, y), Size = new Size(105, 36), DialogResult = DialogResult.OK };
            Button btnCancel = new Button { Name = "btnCancel", Text = LangUtil.GetLanguageText("取消"), Font = font, Location = new Point(215, y), Size = new Size(105, 36), DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { btnOk, btnCancel });
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            Dialog(title, new Size(340, y + 56));
        }

        /// <summary>
        /// 问 captions 各项，取消时为 null
        /// </summary>
        public static string[] Ask(IWin32Window owner, string title, params string[] captions)
        {
            using (FrmInput frm = new FrmInput(title, captions))
            {
                // The texts are read before the using block disposes the form.
                return frm.ShowDialog(owner) == DialogResult.OK ? frm.boxes.Select(t => t.Text.Trim()).ToArray() : null;
            }
        }
    }
}
