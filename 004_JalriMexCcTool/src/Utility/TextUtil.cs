/*
 * Text file helpers. WriteToFile appends by default and can overwrite, while both readers decode
 * as GB2312 unless ReadToFile is given another encoding. ReadToFile treats a missing file as empty
 * text, and ReadToFile2 opens with sharing so that a file another process is writing can still be
 * read.
 */
using System.IO;
using System.Text;

namespace JalriMex.CcTool.Utility
{
    /// <summary>
    /// 读取流
    /// </summary>
    public class TextUtil
    {
        /// <summary>
        /// 文本信息记录
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="content"></param>
        /// <param name="isCover"></param>
        /// <param name="encoding"></param>
        public static void WriteToFile(string fileName, string content, bool isCover = false, Encoding encoding = null)
        {
            FileStream fs = null;
            try
            {
                if (encoding == null)
                    encoding = Encoding.UTF8; //支持简体中文

                // By default the content is appended on a new line at the end, and the file is
                // created if it is missing. Unlike StreamUtil.WriteToFile, overwriting does not
                // clear a read-only attribute first.
                if (!isCover)
                {
                    fs = new FileStream(fileName, FileMode.Append, FileAccess.Write); //追加 
                    StreamWriter sw = new StreamWriter(fs, encoding);
                    sw.WriteLine(content);
                    sw.Flush();
                    sw.Close();
                }
                else
                {
                    File.WriteAllText(fileName, content, encoding); //保存  
                }
            }
            finally
            {
                if (fs != null)
                    fs.Close(); //销毁流  
            }
        }

        /// <summary>
        /// 读取
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="encoding"></param>
        /// <returns></returns>
        public static string ReadToFile(string fileName, Encoding encoding = null)
        {
            // A missing file returns an empty string rather than throwing.
            if (!File.Exists(fileName))
            {
                return string.Empty;
            }

            if (encoding == null)
                encoding = Encoding.GetEncoding("gb2312");

            //read
            StreamReader sr = new StreamReader(fileName, encoding);
            string text = sr.ReadToEnd();
            sr.Close();

            return text;
        }

        public static string ReadToFile2(string fileName)
        {
            //read
            FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            StreamReader sr = new StreamReader(fs, Encoding.GetEncoding("gb2312"));
            string text = sr.ReadToEnd();
            sr.Close();

            return text;
        }
    }
}
