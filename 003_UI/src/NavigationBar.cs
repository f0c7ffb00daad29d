/*
 * Wires the navigation panel's menu labels to page switching. BindEvent attaches Menu_Click to the
 * children of each direct child named "flpMenu". A click passes the label's Name to Open, which
 * asks a new MainController for that page and redirects the main form to it. Highlights change
 * only when a page was found.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace UI
{
    /// <summary>
    /// 导航栏：点击菜单在 mainBody 中打开其页面（菜单编码即页面窗体类名）
    /// </summary>
    public class NavigationBar
    {
        /// <summary>
        /// Background of unselected menu items; selected is the highlight.
        /// </summary>
        private static readonly Color normal = Color.FromArgb(30, 180, 151);
        private static readonly Color selected = Color.FromArgb(20, 140, 118);
        private readonly Panel _navigationBar;

        public NavigationBar(Panel navigationBar, Panel mainBody)
        {
            _navigationBar = navigationBar;
        }

        public void BindEvent()
        {
            // Passing false to Find searches only the bar's direct children.
            foreach (Control flpMenu in _navigationBar.Controls.Find("flpMenu", false))
            {
                foreach (Control label in flpMenu.Controls)
                {
                    label.Click += Menu_Click;
                }
            }
        }

        private void Menu_Click(object sender, EventArgs e)
        {
            Control label = (Control)sender;
            // When Open returns false, the previous highlight stays as it was.
            if (Open(label.Name))
            {
                foreach (Control item in label.Parent.Controls)
                {
                    // Every sibling is reset, so only the clicked item keeps the highlight.
                    item.BackColor = item == label ? selected : normal;
                }
            }
        }

        /// <summary>
        /// 打开编码对应的页面；没有该页面时返回 false
        /// </summary>
        public static bool Open(string code)
        {
            // Open is static, so a page can be opened by its code alone, without a NavigationBar.
            MainController mainController = new MainController();
            Form page = mainController.Page(code);
            if (page == null)
            {
                return false;
            }
            mainController.FrmMain.Redirect(page);
            return true;
        }
    }
}
