namespace Utility
{
    /// <summary>
    /// INI 读写：即 004 的 JalriMex.CcTool.Utility.IniUtil
    /// </summary>
    public class IniUtil : JalriMex.CcTool.Utility.IniUtil
    {
        public IniUtil(string path) : base(path)
        {
        }
    }
}
