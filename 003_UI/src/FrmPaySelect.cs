/*
 * Lists every pay method from Tb_PayBLL.GetAllList in a checklist, displayed by name. The methods
 * whose ids appear in the comma-separated ids string start checked. OK raises TransfEvent with the
 * checked Tb_Pay objects in list order, then sets DialogResult.OK.
 */
using BLL;
using Model;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Utility;

namespace UI
{
    /// <summary>
    /// 选择支付方式：列出全部支付方式，ids（以逗号分隔的 id）中的先勾上；确定时以勾选的支付方式引发 TransfEvent
    /// </summary>
    public class FrmPaySelect : Form
    {
        public event Action<List<Tb_Pay>> TransfEvent;

        public FrmPaySelect(string ids)
        {
            Font font = new Font(PublicUtil.DefaultFontName, PublicUtil.DefaultFontSizeMedium, GraphicsUnit.Pixel);
            // Ids are matched exactly without trimming, so "1, 2" checks id "1" but not "2",
            // because the second entry is " 2".
            List<string> selected = ids.Split(',').ToList();
            CheckedListBox list = new CheckedListBox { Name = "lstPay", Dock = DockStyle.Fill, Font = font, CheckOnClick = true, DisplayMember = "mc" };
            foreach (Tb_Pay pay in new Tb_PayBLL().GetAllList())
            {
                list.Items.Add(pay, selected.Contains(pay.id));
            }
            Button btnOk = new Button { Name = "btnOk", Text = "确定", Font = font, Dock = DockStyle.Bottom, Height = 40 };
            btnOk.Click += (s, e) =>
            {
                TransfEvent?.Invoke(list.CheckedItems.Cast<Tb_Pay>().ToList());
                // Setting DialogResult closes the form when it was opened with ShowDialog.
                DialogResult = DialogResult.OK;
            };
            // The Fill list is added before the bottom button, so the button keeps its 40 pixels.
            Controls.Add(list);
            Controls.Add(btnOk);
            ClientSize = new Size(320, 400);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "选择支付方式";
        }
    }
}
