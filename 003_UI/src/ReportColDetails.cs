using Utility;

namespace UI
{
    /// <summary>
    /// 表格布局收银界面的显示设置（界面配置 UI ini 的 [UISetting]）：theme_color 为 "black" 时深色
    /// </summary>
    public class ReportColDetails
    {
        public string theme_color { get; set; }

        public static ReportColDetails Load()
        {
            return new ReportColDetails { theme_color = new IniUtil(PublicUtil.UISettingIni).GetValue("UISetting", "theme_color") };
        }
    }
}
