/*
 * Translates UI text through LangUtil.Translator: ToLang exposes it as a string extension, and
 * SetControlLanguageText walks a control and all nested children depth-first, replacing each Text.
 * LangComparer matches language items by key only.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using JalriMex.CcTool.Model;

namespace JalriMex.CcTool.Utility
{
    /// <summary>
    /// 界面文字翻译
    /// </summary>
    public static class MultiLangUtil
    {
        public static string ToLang(this string value)
        {
            return LangUtil.Translator(value);
        }

        /// <summary>
        /// 翻译窗体及其所有子控件的文字
        /// </summary>
        public static void SetControlLanguageText(Control ctrl)
        {
            ctrl.Text = ctrl.Text.ToLang();
            foreach (Control child in ctrl.Controls)
            {
                SetControlLanguageText(child);
            }
        }
    }

    /// <summary>
    /// 按原文比较语言项
    /// </summary>
    public class LangComparer : IEqualityComparer<Lang>
    {
        public bool Equals(Lang x, Lang y)
        {
            return Key(x) == Key(y);
        }

        public int GetHashCode(Lang obj)
        {
            return Key(obj)?.GetHashCode() ?? 0;
        }

        private static string Key(Lang lang)
        {
            // Line breaks are removed and ends trimmed, so " Save\r\n" and "Save" match; a null
            // item or key gives null, so two such items count as equal.
            return lang?.key?.Replace("\r\n", "").Trim();
        }
    }
}
