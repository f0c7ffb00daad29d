/*
 * Holds one IniUtil, built with a null argument, shared by all callers.
 */
namespace JalriMex.CcTool.Utility
{
  /// <summary>
  /// 工具基类：程序设置（Cache\Setting.ini）
  /// </summary>
  public class BaseUtil
  {
    public static IniUtil ini = new IniUtil(null);
  }
}
