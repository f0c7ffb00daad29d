/*
 * Appends one line per call, stamped with the time to the millisecond and a level tag, to the
 * current day's file in the log folder. The lock keeps threads of this process from interleaving
 * lines, and any failure is swallowed.
 */
using System;
using System.Text;

namespace JalriMex.CcTool.Utility
{
  /// <summary>
  /// 日志：按天写入 Log\yyyyMMdd.txt
  /// </summary>
  public class Log
  {
    private static readonly object locker = new object();

    public static void Debug(object msg) => Write("DEBUG", msg);

    public static void Info(object msg) => Write("INFO", msg);

    public static void Error(object msg) => Write("ERROR", msg);

    private static void Write(string level, object msg)
    {
      try
      {
        lock (locker)
        {
          TextUtil.WriteToFile(DirUtil.LogDir + DateTime.Now.ToString("yyyyMMdd") + ".txt",
            $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {msg}", false, Encoding.UTF8);
        }
      }
      catch
      {
        // 日志失败不影响业务
      }
    }
  }
}
