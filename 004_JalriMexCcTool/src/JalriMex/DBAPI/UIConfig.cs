/*
 * Builds the interface colour scheme from the STYLE section of the ini settings and caches it.
 * UIConfig.GetColor calls UIColorBusiness.Load on first use, and Load reads four keys through
 * Read. Read falls back to a built-in colour for any key that is empty or cannot be parsed.
 * Because the result is kept in a static field, changes to the ini after the first read are not
 * seen until the process restarts.
 */
using System.Drawing;
using JalriMex.CcTool.Utility;
using JalriMex.DBAPI.Business;
using JalriMex.DBAPI.Model;

namespace JalriMex.DBAPI.Model
{
    /// <summary>
    /// 界面配色
    /// </summary>
    public class UIColor
    {
        public Color FontColor { get; set; }

        public Color BtnBackColor { get; set; }

        public Color BtnFontColor { get; set; }

        public Color HeadBackColor { get; set; }
    }
}

namespace JalriMex.DBAPI.Business
{
    /// <summary>
    /// 读取配色：Setting.ini [STYLE] 下 FONTCOLOR、BTNBACKCOLOR、BTNFONTCOLOR、HEADBACKCOLOR（"R,G,B" 或颜色名），缺省为程序原有配色
    /// </summary>
    public class UIColorBusiness
    {
        public UIColor Load()
        {
            return new UIColor
            {
                FontColor = Read("FONTCOLOR", Color.FromArgb(94, 94, 94)),
                BtnBackColor = Read("BTNBACKCOLOR", Color.FromArgb(101, 133, 243)),
                BtnFontColor = Read("BTNFONTCOLOR", Color.White),
                HeadBackColor = Read("HEADBACKCOLOR", Color.FromArgb(101, 133, 243)),
            };
        }

        private static Color Read(string key, Color def)
        {
            string value = BaseUtil.ini.GetValue("STYLE", key);
            if (string.IsNullOrEmpty(value))
            {
                return def;
            }
            try
            {
                // ConvertFromInvariantString accepts forms such as "101,133,243" or a known colour
                // name; text it cannot convert throws, and the catch returns def instead.
                return (Color)new ColorConverter().ConvertFromInvariantString(value);
            }
            catch (System.Exception)
            {
                return def;
            }
        }
    }
}

namespace JalriMex.DBAPI.Utility
{
    /// <summary>
    /// 当前配色（首次读取时加载）
    /// </summary>
    public class UIConfig
    {
        private static UIColor color;

        public static UIColor GetColor => color ?? (color = new UIColorBusiness().Load());
    }
}
