/*
 * Holds translation pairs keyed by source text; the langs list of this MultiLang class, unlike the
 * enum of the same name, starts empty.
 */
using System.Collections.Generic;

namespace JalriMex.CcTool.Model
{
  /// <summary>
  /// 语言文件（Lang.xlsx）的一行：中文原文与译文
  /// </summary>
  public class Lang
  {
    public string key { get; set; }

    public string value { get; set; }
  }

  /// <summary>
  /// 运行中收集到的待翻译文字
  /// </summary>
  public class MultiLang
  {
    public List<Lang> langs = new List<Lang>();
  }
}
