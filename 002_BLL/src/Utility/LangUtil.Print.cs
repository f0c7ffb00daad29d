/*
 * Keeps the receipt language in a static setting shared by all callers, empty by default, beside a
 * receipt-text extension that returns its input unchanged.
 */
namespace Utility
{
    public static partial class LangUtil
    {
        /// <summary>
        /// 小票的语言（模板的 id_lang），空为中文
        /// </summary>
        public static string Lang_print { get; set; } = "";

        /// <summary>
        /// 小票上的文字按小票的语言取；本机只有中文词条，文字原样返回
        /// </summary>
        public static string GetLanguageText_print(this string text, string lang = null)
        {
            return text;
        }
    }
}
