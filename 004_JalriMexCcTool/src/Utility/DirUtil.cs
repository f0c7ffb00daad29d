/*
 * Builds the program's folder and file paths under the app's base directory. Every read of a
 * folder property calls Directory.CreateDirectory, which also makes missing parents and does
 * nothing when the folder already exists, so callers can write there at once. Folder paths end in
 * a separator, which lets the file properties append a name directly, e.g. CacheDir +
 * "IPConfig.json" gives a path inside Cache.
 */
using System;
using System.IO;

namespace JalriMex.CcTool.Utility
{
  /// <summary>
  /// 程序目录与文件（目录在首次读取时创建）
  /// </summary>
  public class DirUtil
  {
    public static string BaseDirectory => AppDomain.CurrentDomain.BaseDirectory;

    public static string CacheDir => Dir(BaseDirectory, "Cache");

    public static string TempDir => Dir(CacheDir, "Temp");

    public static string DllDir => Dir(CacheDir, "Dll");

    public static string DigiDir => Dir(DllDir, "SCALE", "SG110");

    public static string TldNewDir => Dir(DllDir, "SCALE", "TLDNEW");

    public static string ItemsDir => Dir(CacheDir, "Items");

    public static string LogDir => Dir(BaseDirectory, "Log");

    public static string IPConfig => CacheDir + "IPConfig.json";

    public static string DgvConfig => CacheDir + "DgvConfig.json";

    public static string LangExcel => BaseDirectory + "Lang.xlsx";

    public static string AuxiliaryToolUpdate => BaseDirectory + "AuxiliaryToolUpdate.exe";

    private static string Dir(params string[] parts)
    {
      string dir = Path.Combine(parts) + Path.DirectorySeparatorChar;
      Directory.CreateDirectory(dir);
      return dir;
    }
  }
}
