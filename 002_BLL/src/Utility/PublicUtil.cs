using System;
using System.IO;

namespace Utility
{
    /// <summary>
    /// 界面公用参数：字体（可由界面配置 UI ini 的 [UISetting] fontname 指定）、界面配置文件与商品图片目录
    /// </summary>
    public static class PublicUtil
    {
        public static string DefaultFontName = "微软雅黑";
        public static float DefaultFontSizeSmall = 12F;
        public static float DefaultFontSizeMedium = 14F;
        public static float DefaultFontSizeBig = 16F;
        public static float DefaultFontSize18 = 18F;

        /// <summary>
        /// 界面配置（UI ini）
        /// </summary>
        public static string UISettingIni = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CACHE", "UISetting.ini");

        /// <summary>
        /// 商品图片缓存目录
        /// </summary>
        public static string PicPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Pic");

        /// <summary>
        /// 读取界面配置中的字体
        /// </summary>
        public static void Load()
        {
            // Only fontname is read; the font sizes stay at their defaults. A blank or missing
            // value keeps 微软雅黑.
            string fontname = new IniUtil(UISettingIni).GetValue("UISetting", "fontname");
            if (!string.IsNullOrEmpty(fontname))
            {
                DefaultFontName = fontname;
            }
        }
    }
}
