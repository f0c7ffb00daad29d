using System.Drawing;
using System.Resources;

namespace UI.Properties
{
    /// <summary>
    /// 强类型资源类（Properties\Resources.resx）：菜单与标题栏图标、标志、勾选与单选图
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager => resourceMan ?? (resourceMan = new ResourceManager("UI.Properties.Resources", typeof(Resources).Assembly));
        internal static Bitmap ScanIcon => (Bitmap)ResourceManager.GetObject("ScanIcon");
        internal static Bitmap _lock => (Bitmap)ResourceManager.GetObject("_lock");
        internal static Bitmap btn_more => (Bitmap)ResourceManager.GetObject("btn_more");
        internal static Bitmap btn_radio => (Bitmap)ResourceManager.GetObject("btn_radio");
        internal static Bitmap btn_radio_on => (Bitmap)ResourceManager.GetObject("btn_radio_on");
        internal static Bitmap check_off => (Bitmap)ResourceManager.GetObject("check_off");
        internal static Bitmap check_on => (Bitmap)ResourceManager.GetObject("check_on");
        internal static Bitmap download => (Bitmap)ResourceManager.GetObject("download");
        internal static Bitmap exit => (Bitmap)ResourceManager.GetObject("exit");
        internal static Bitmap icon_hy => (Bitmap)ResourceManager.GetObject("icon_hy");
        internal static Bitmap icon_yyy => (Bitmap)ResourceManager.GetObject("icon_yyy");
        internal static Bitmap logo_light => (Bitmap)ResourceManager.GetObject("logo_light");
        internal static Bitmap menu_dinner => (Bitmap)ResourceManager.GetObject("menu_dinner");
        internal static Bitmap menu_kc => (Bitmap)ResourceManager.GetObject("menu_kc");
        internal static Bitmap menu_member => (Bitmap)ResourceManager.GetObject("menu_member");
        internal static Bitmap menu_order => (Bitmap)ResourceManager.GetObject("menu_order");
        internal static Bitmap menu_report => (Bitmap)ResourceManager.GetObject("menu_report");
        internal static Bitmap menu_setting => (Bitmap)ResourceManager.GetObject("menu_setting");
        internal static Bitmap menu_tj => (Bitmap)ResourceManager.GetObject("menu_tj");
        internal static Bitmap minimize => (Bitmap)ResourceManager.GetObject("minimize");
        internal static Bitmap print => (Bitmap)ResourceManager.GetObject("print");
        internal static Bitmap tips_count => (Bitmap)ResourceManager.GetObject("tips_count");
        internal static Bitmap updateCount_Image => (Bitmap)ResourceManager.GetObject("updateCount_Image");
        internal static Bitmap upload => (Bitmap)ResourceManager.GetObject("upload");
        internal static Bitmap wlan => (Bitmap)ResourceManager.GetObject("wlan");
        internal static Bitmap yiwen => (Bitmap)ResourceManager.GetObject("yiwen");
    }
}
