/*
 * Builds the settings menu in code as a padded, full-size flow panel with one rounded tile.
 * Clicking the tile redirects the main window to a new FrmSettingGeneral.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Utility;

namespace UI
{
    /// <summary>
    /// 设置菜单页（导航“设置”）：点选一项打开其设置页，设置页“返回”回到这里
    /// </summary>
    public class FrmSetting : FormBase
    {
        public FrmSetting()
        {
            Font font = new Font(PublicUtil.DefaultFontName, PublicUtil.DefaultFontSize18, GraphicsUnit.Pixel);
            FlowLayoutPanel menu = new FlowLayoutPanel { Name = "flpSetting", Dock = DockStyle.Fill, Padding = new Padding(30) };
            XLabel general = new XLabel
            {
                Name = "FrmSettingGeneral", Text = "通用设置", Font = font, Size = new Size(200, 120), Margin = new Padding(10),
                TextAlign = ContentAlignment.MiddleCenter, _BackColor = Color.FromArgb(30, 180, 151), _ForeColor = Color.White, _Radius = 8, Cursor = Cursors.Hand
            };
            // Each click creates a new FrmSettingGeneral instance.
            general.Click += (s, e) => new MainController().FrmMain.Redirect(new FrmSettingGeneral());
            menu.Controls.Add(general);
            Controls.Add(menu);
            BackColor = Color.White;
            Name = "FrmSetting";
            Text = "设置";
        }
    }
}
