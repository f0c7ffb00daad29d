/*
 * Maps a bill's source code to a takeout platform name through a fixed two-entry table.
 * GetTakeoutName checks membership first, so a null or unknown code yields an empty string.
 */
using System.Collections.Generic;

namespace BLL
{
    public partial class PrinterBLL
    {
        /// <summary>
        /// 外卖平台：单据来源编码（bm_djlx_origin）与平台名称
        /// </summary>
        private static readonly Dictionary<string, string> takeoutPlatforms = new Dictionary<string, string>
        {
            { "MT", "美团" },
            { "ELM", "饿了么" },
        };

        /// <summary>
        /// 单据是否来自外卖平台
        /// </summary>
        private static bool IsTakeoutPlatform(string bm_djlx_origin)
        {
            // The null test must come first because Dictionary.ContainsKey throws on a null key.
            // Matching is case-sensitive, so "mt" is not recognised.
            return bm_djlx_origin != null && takeoutPlatforms.ContainsKey(bm_djlx_origin);
        }

        private static string GetTakeoutName(string bm_djlx_origin)
        {
            // Any code that is not in the table, including null, returns "".
            return IsTakeoutPlatform(bm_djlx_origin) ? takeoutPlatforms[bm_djlx_origin] : "";
        }
    }
}
