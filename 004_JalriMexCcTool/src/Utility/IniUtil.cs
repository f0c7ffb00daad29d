/*
 * Reads and writes one INI file through the Win32 profile-string functions, upper-casing section
 * and key names on both paths so callers may pass any case.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace JalriMex.CcTool.Utility
{
  /// <summary>
  /// INI读写
  /// </summary>
  public class IniUtil
  {
    /// <summary>
    /// Set only by the path constructor; the parameterless constructor leaves it null.
    /// </summary>
    private readonly string INIPATH;
    [DllImport("kernel32")]
    private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
    [DllImport("kernel32")]
    private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

    public IniUtil() { }

    public IniUtil(string INIPath)
    {
      if (string.IsNullOrEmpty(INIPath))
      {
        // A null or empty path falls back to Setting.ini in DirUtil.CacheDir, joined with no
        // separator added.
        INIPath = DirUtil.CacheDir + "Setting.ini";
      }

      INIPATH = INIPath;
    }

    public void SetValue(string Section, string Key, string Value)
    {
      if (!string.IsNullOrEmpty(Value))
      {
        Value = Value.Replace("\r", "");
      }
      else
      {
        // Passing null to WritePrivateProfileString deletes the key, so an empty value removes the
        // entry instead of storing an empty one.
        Value = null;
      }

      WritePrivateProfileString(Section.ToUpper(), Key.ToUpper(), Value, INIPATH);
    }

    public string GetValue(string Section, string Key)
    {
      if (File.Exists(INIPATH))
      {
        StringBuilder stringBuilder = new StringBuilder(500);
        // The 500-character buffer includes the terminator, so longer values come back cut to 499
        // characters; a missing key yields the empty default.
        GetPrivateProfileString(Section.ToUpper(), Key.ToUpper(), string.Empty, stringBuilder, 500, INIPATH);
        return stringBuilder.ToString();
      }

      return string.Empty;
    }
  }
}
