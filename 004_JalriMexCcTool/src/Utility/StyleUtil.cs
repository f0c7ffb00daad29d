/*
 * Keeps the grid style list in a static field and loads it from the grid config file, read as
 * GB2312, the first time the property is read; a null deserialization result becomes an empty
 * list.
 */
using System.Collections.Generic;
using JalriMex.CcTool.Model;

namespace JalriMex.CcTool.Utility
{
    /// <summary>
    /// Grid样式
    /// </summary>
    public class StyleUtil
    {
        public static List<DataGridViewStyle> dgv_style_list;

        public static List<DataGridViewStyle> _dgv_style_list
        {
            get
            {
                if (dgv_style_list == null)
                    dgv_style_list =
                        JsonConvert.DeserializeObject<List<DataGridViewStyle>>(
                            TextUtil.ReadToFile(DirUtil.DgvConfig, null), false) ?? new List<DataGridViewStyle>();
                return dgv_style_list;
            }
            // Setting replaces the cached list; setting null makes the next read reload it from
            // the file.
            set { dgv_style_list = value; }
        }
    }
}
