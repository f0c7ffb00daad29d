/*
 * Translates interface text from Chinese when the chosen language is English, using key/value rows
 * read from an Excel file, and records untranslated Chinese strings seen at run time into
 * multiLang. The language comes from the settings file, then the app config, then Chinese, and is
 * cached in _Lang; the translation rows are loaded into langs on first lookup.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using JalriMex.CcTool.Model;
using MultiLang = JalriMex.CcTool.Model.Enums.MultiLang;
using MiniExcelLibs;

namespace JalriMex.CcTool.Utility
{
  public class LangUtil : BaseUtil
  {
    public static List<Lang> langs;
    private static MultiLang _Lang;

    public static MultiLang Lang
    {
      get
      {
        // Zero means not yet resolved; a stored value that fails to parse leaves _Lang at zero, so
        // the lookup runs again on the next read.
        if (_Lang == 0)
        {
          string value = ini.GetValue("Remember", "LANG");
          if (string.IsNullOrEmpty(value))
          {
            // The resolved choice is written back so later reads find it in the settings file.
            value = (ConfigurationManager.AppSettings["Lang"] ?? MultiLang.zh_cn.ToString());
            ini.SetValue("Remember", "LANG", value);
          }

          Enum.TryParse<MultiLang>(value, out _Lang);
        }

        return _Lang;
      }
      set
      {
        _Lang = value;
      }
    }

    public static JalriMex.CcTool.Model.MultiLang multiLang = new JalriMex.CcTool.Model.MultiLang();

    public static string Translator(string value)
    {
      if (string.IsNullOrEmpty(value))
      {
        return value;
      }

      switch (Lang)
      {
        case MultiLang.zh_cn:
          return value;
        case MultiLang.en_us:
          // Recording runs on a thread-pool task under a lock on multiLang so the caller does not
          // wait; keys are compared with CRLF removed and trimmed, so "X\r\n" and "X" count as one
          // entry.
          Task.Run(delegate
          {
            lock (multiLang)
            if (VerifyUtil.HasChinese(value) && !multiLang.langs.Exists((Lang t) => t.key.Replace("\r\n", "").Trim() == value.Replace("\r\n", "").Trim()))
            {
              multiLang.langs.Add(new Lang
              {
                key = value.Replace("\r\n", "").Trim(),
              });
            }
          });
          return ToLanguage(value);
      }

      // Any other language returns the text untranslated.
      return value;
    }

    private static string ToLanguage(string str)
    {
      if (string.IsNullOrEmpty(str))
      {
        return str;
      }

      try
      {
        // If the Excel file is missing, langs stays null and the check repeats on every call until
        // the file appears.
        if (langs == null)
        {
          string langExcel = DirUtil.LangExcel;
          if (File.Exists(langExcel))
          {
            using (FileStream stream = File.OpenRead(langExcel))
            {
              langs = stream.Query<Lang>().ToList();
            }
          }
        }

        if (langs != null)
        {
          Lang lang = langs.FirstOrDefault((Lang t) => t.key.Replace("\r\n", "").Trim() == str.Replace("\r\n", "").Trim());
          if (lang != null)
          {
            // A value of #### hides the text by returning an empty string.
            if (lang.value == "####")
              return string.Empty;
            string text = "";
            // Leading spaces are kept in front of the translation: "  X" splits into "", "", "X",
            // giving two spaces before the value.
            if (str.StartsWith(" "))
            {
              string[] array = str.Split(new char[]
                  {
                  ' '
                  });
              for (int i = 0; i < array.Length && !(array[i] != ""); i++)
              {
                text += " ";
              }
            }

            // An empty value falls back to the source text, leading spaces included.
            str = (string.IsNullOrEmpty(lang.value) ? str : (text + lang.value));
            return str;
          }
        }

        return str;
      }
      catch (Exception ex)
      {
        // Any failure, such as an unreadable Excel file, returns the source text unchanged.
        return str;
      }
    }
  }
}
