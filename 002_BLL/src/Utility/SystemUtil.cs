using Microsoft.Win32;

namespace Utility
{
    /// <summary>
    /// 系统：本机参数存注册表（当前用户 Software\JalriMex\POS），网卡与重启交给 004 的 JalriMex.CcTool.Utility.SystemUtil
    /// </summary>
    public static class SystemUtil
    {
        private const string RegistryKey = @"Software\JalriMex\POS";

        public static string ReadFromRegistry(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKey))
            {
                return key?.GetValue(name)?.ToString() ?? "";
            }
        }

        public static void WriteToRegistry(string name, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryKey))
            {
                key.SetValue(name, value ?? "");
            }
        }

        public static string GetMacLocal()
        {
            return JalriMex.CcTool.Utility.SystemUtil.GetMacLocal();
        }

        public static void Restart()
        {
            JalriMex.CcTool.Utility.SystemUtil.Restart();
        }
    }
}
