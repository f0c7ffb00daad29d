namespace JalriMex.CcTool.Model.Enums
{
  /// <summary>
  /// 界面语言（0 表示尚未读取）
  /// </summary>
  public enum MultiLang
  {
    zh_cn = 1,
    en_us = 2
  }
}
