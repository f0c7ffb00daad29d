namespace Utility
{
    public static partial class LangUtil
    {
        /// <summary>
        /// 界面文字按界面的语言取；本机只有中文词条，文字原样返回
        /// </summary>
        public static string GetLanguageText(string text)
        {
            return text;
        }
    }
}
