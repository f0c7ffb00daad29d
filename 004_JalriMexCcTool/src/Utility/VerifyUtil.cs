using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace JalriMex.CcTool.Utility
{
    /// <summary>
    /// 效验
    /// </summary>
    public class VerifyUtil
    {
        /// <summary>
        /// 判断传入的字符串是否为数字
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsNumeric(string value)
        {
            // Every part is optional, so "", "+", "." and "-." match, as do "1.5" and "-.5". \d
            // also matches non-ASCII Unicode digits.
            return Regex.IsMatch(value, @"^[+-]?\d*[.]?\d*$");
        }

        /// <summary>
        /// 判断是否int
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsInt(string value)
        {
            // At least one digit, after an optional sign.
            return Regex.IsMatch(value, @"^[+-]?\d+$");
        }

        /// <summary>
        /// 判断传入的字符串是否为无符号非负整数
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsUnsign(string value)
        {
            // A decimal point is allowed, e.g. "3.5", and the empty string matches.
            return Regex.IsMatch(value, @"^\d*[.]?\d*$");
        }

        /// <summary>
        /// 判断字符串是否为电话号码
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsTel(string value)
        {
            // Not anchored, so any text containing the pattern matches, e.g. "x010-12345678y".
            return Regex.IsMatch(value, @"\d{3}-\d{8}|\d{4}-\d{7}");
        }

        /// <summary>     
        /// 判断字符是否为汉字
        /// </summary>     
        /// <param name="str"></param>     
        /// <returns></returns>     
        public static bool IsHanZi(string str)
        {
            // Only the first character is checked. An ASCII letter gives false; a character
            // outside \x00-\xff gives true.
            Regex nonLatin1 = new Regex(@"^[^\x00-\xff]");//只匹配中文 
            Regex letter = new Regex(@"^[a-zA-Z]");
            if (letter.IsMatch(str))
            {
                return false;
            }

            return nonLatin1.IsMatch(str);
        }

        /// <summary>
        /// 判断是否有中文
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static bool HasChinese(string str)
        {
            // Only the basic CJK range U+4E00 to U+9FA5 is covered.
            return Regex.IsMatch(str, @"[\u4e00-\u9fa5]");
        }


        /// <summary>
        /// 判断IP格式是否正确
        /// </summary>
        /// <param name="strIP"></param>
        /// <returns></returns>
        public static bool CheckIPValid(string strIP)
        {
            if (string.IsNullOrEmpty(strIP))
            {
                return false;
            }

            string[] sIP = strIP.Split('.');
            if (sIP.Length != 4)
            {
                return false;
            }

            short sValue = 255;

            foreach (string str in sIP)
            {
                // Each part must have at most 3 characters, all digits, and be at most 255. "01"
                // passes; a sign, a space or an empty part fails.
                if (str.Length > 3)
                {
                    return false;
                }

                int part;
                if (!int.TryParse(str, NumberStyles.None, CultureInfo.InvariantCulture, out part) || part > sValue)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
