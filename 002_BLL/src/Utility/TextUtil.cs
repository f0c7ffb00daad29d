using System.IO;
using System.Text;

namespace Utility
{
    /// <summary>
    /// 文本文件：交给 004 的 JalriMex.CcTool.Utility.TextUtil
    /// </summary>
    public static class TextUtil
    {
        /// <summary>
        /// 以 UTF-8 写文件（isCover 为 true 时覆盖，否则追加一行）；所在目录不在时先建立
        /// </summary>
        public static void WriteToFileUTF8(string fileName, string content, bool isCover = false)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fileName)));
            JalriMex.CcTool.Utility.TextUtil.WriteToFile(fileName, content, isCover, Encoding.UTF8);
        }
    }
}
