/*
 * Plain data for one menu entry: display name, code, icon and a Sort key.
 */
using System.Drawing;

namespace UI
{
    /// <summary>
    /// 导航栏与标题栏的菜单项：Code 为控件名（导航项为页面窗体类名）
    /// </summary>
    public class MenuEntity
    {
        public string Name { get; set; }
        public string Code { get; set; }
        public Image Image { get; set; }
        public int Sort { get; set; }
    }
}
