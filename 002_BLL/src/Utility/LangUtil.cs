namespace Utility
{
    /// <summary>
    /// 多语言：交给 004 的 JalriMex.CcTool.Utility.LangUtil（按 Lang.xlsx 翻译，中文原样返回）
    /// </summary>
    public static partial class LangUtil
    {
        public static string GetLanguageText(string text)
        {
            return JalriMex.CcTool.Utility.LangUtil.Translator(text);
        }
    }
}
