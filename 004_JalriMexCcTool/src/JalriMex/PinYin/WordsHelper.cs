/*
 * Turns text into a string of upper-case initials. ASCII letters and digits pass through
 * upper-cased, and other ASCII is dropped. Every other character is encoded as GB2312 and looked
 * up in a table of code ranges, one range per initial letter.
 */
using System.Text;

namespace JalriMex.PinYin
{
    /// <summary>
    /// 汉字拼音首字母（按 GB2312 一级汉字的拼音排序区间查找）
    /// </summary>
    public class WordsHelper
    {
        /// <summary>
        /// 各首字母在 GB2312 中的起始区位码，最后一项为一级汉字的结束码
        /// </summary>
        private static readonly int[] starts = { 45217, 45253, 45761, 46318, 46826, 47010, 47297, 47614, 48119, 49062, 49324, 49896, 50371, 50614, 50622, 50906, 51387, 51446, 52218, 52698, 52980, 53689, 54481, 55290 };
        /// <summary>
        /// Has one letter fewer than starts has entries, so starts[i + 1] always stays in range.
        /// </summary>
        private const string letters = "ABCDEFGHJKLMNOPQRSTWXYZ";

        /// <summary>
        /// 取每个字的首字母：汉字取拼音首字母，字母数字原样（大写），其余字符略去
        /// </summary>
        public static string GetFirstPinyin(string text)
        {
            var sb = new StringBuilder();
            if (string.IsNullOrEmpty(text))
            {
                return sb.ToString();
            }
            var gb2312 = Encoding.GetEncoding("gb2312");
            foreach (char ch in text)
            {
                if (ch < 128)
                {
                    if (char.IsLetterOrDigit(ch))
                    {
                        sb.Append(char.ToUpper(ch));
                    }
                    continue;
                }
                var bytes = gb2312.GetBytes(ch.ToString());
                if (bytes.Length != 2)
                {
                    continue;
                }
                // Bytes 0xB0 and 0xF4 give code 45300, which is inside [45253, 45761), so
                // letters[1], 'B', is added; a code below 45217, or 55290 and up, matches nothing
                // and adds no letter.
                int code = bytes[0] * 256 + bytes[1];
                for (int i = 0; i < letters.Length; i++)
                {
                    if (code >= starts[i] && code < starts[i + 1])
                    {
                        sb.Append(letters[i]);
                        break;
                    }
                }
            }
            return sb.ToString();
        }
    }
}
