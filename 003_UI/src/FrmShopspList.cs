/*
 * Builds a product-picking dialog in code: an "all products" checkbox on top, a checked list of
 * store products filling the middle, and an OK button at the bottom. The products from
 * Tb_ShopspBLL are loaded once in the constructor, and each one is pre-checked when its id is in
 * ids. When multiSelect is false, the ItemCheck handler unchecks the other items as one is
 * checked, so at most one stays checked. Ticking the all-products box only disables the list and
 * keeps its checks. On OK both states are copied into the public fields and DialogResult becomes
 * OK.
 */
using BLL;
using Model;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Utility;

namespace UI
{
    /// <summary>
    /// 选择商品：勾选门店商品（ids 中的先勾上）或选“全部商品”；确定后 _Isdefaultall 为是否全部商品，_listsptj2 为勾选的商品
    /// </summary>
    public class FrmShopspList : Form
    {
        /// <summary>
        /// Set only when OK is clicked. It is true when the all-products box was ticked, and in
        /// that case _listsptj2 may still hold the checks left in the disabled list.
        /// </summary>
        public bool _Isdefaultall;
        /// <summary>
        /// Empty until OK; then replaced, not appended to, by the checked items in list order.
        /// </summary>
        public List<Tb_Shopsp> _listsptj2 = new List<Tb_Shopsp>();

        /// <param name="multiSelect">可勾选多个商品（否则只留最后勾的一个）</param>
        /// <param name="reserved1">调用方都传 false，不用（reserved2、reserved3 同）</param>
        /// <param name="defaultall">打开时“全部商品”已选</param>
        public FrmShopspList(List<string> ids, bool multiSelect, bool reserved1, bool reserved2, bool reserved3, bool defaultall)
        {
            Font font = new Font(PublicUtil.DefaultFontName, PublicUtil.DefaultFontSizeMedium, GraphicsUnit.Pixel);
            CheckBox chkAll = new CheckBox { Name = "chkAll", Text = "全部商品", Font = font, Dock = DockStyle.Top, Height = 36, Checked = defaultall };
            // Starts disabled when defaultall is true, matching the CheckedChanged rule that the
            // list is enabled only while chkAll is unticked.
            CheckedListBox list = new CheckedListBox { Name = "lstSp", Dock = DockStyle.Fill, Font = font, CheckOnClick = true, DisplayMember = "mc", Enabled = !defaultall };
            foreach (Tb_Shopsp sp in new Tb_ShopspBLL().GetList(null))
            {
                // ids.Contains is called on ids, so callers must pass a list, even an empty one.
                list.Items.Add(sp, ids.Contains(sp.id));
            }
            list.ItemCheck += (s, e) =>
            {
                if (!multiSelect && e.NewValue == CheckState.Checked)
                {
                    // ItemCheck fires before the new state is applied, so CheckedIndices does not
                    // yet hold e.Index. The indices are copied with ToList first because
                    // SetItemChecked changes CheckedIndices. Example: item 1 is checked, and
                    // clicking item 3 unchecks 1, leaving only 3.
                    list.CheckedIndices.Cast<int>().Where(i => i != e.Index).ToList().ForEach(i => list.SetItemChecked(i, false));
                }
            };
            chkAll.CheckedChanged += (s, e) => list.Enabled = !chkAll.Checked;
            Button btnOk = new Button { Name = "btnOk", Text = "确定", Font = font, Dock = DockStyle.Bottom, Height = 40 };
            btnOk.Click += (s, e) =>
            {
                _Isdefaultall = chkAll.Checked;
                _listsptj2 = list.CheckedItems.Cast<Tb_Shopsp>().ToList();
                DialogResult = DialogResult.OK;
            };
            // The Fill list is added first, so it is docked last and takes the space left by the
            // Top checkbox and the Bottom button.
            Controls.Add(list);
            Controls.Add(chkAll);
            Controls.Add(btnOk);
            ClientSize = new Size(360, 480);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "选择商品";
        }
    }
}
