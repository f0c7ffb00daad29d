/*
 * File-writing, image-encoding and image-download helpers. WriteToFile either appends a line or
 * replaces the whole file, and WriteByteToFile writes a byte array and reports success as a bool.
 * The two bitmap methods convert between a URL, a Bitmap and JPEG bytes.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Text;

namespace JalriMex.CcTool.Utility
{
    /// <summary>
    /// 读取流
    /// </summary>
    public class StreamUtil
    {
        /// <summary>
        /// 文件
        /// </summary>
        /// <param name="fileName">路径</param>
        /// <param name="content">内容</param>
        /// <param name="cover">覆盖?</param>
        /// <param name="encoding">默认：UTF8</param>
        public static void WriteToFile(string fileName, string content, bool cover = true, Encoding encoding = null)
        {
            FileStream fs = null;
            try
            {
                if (encoding == null)
                    encoding = Encoding.UTF8; //支持简体中文

                // Append mode creates the file if it is missing and adds a line break after the
                // content; overwrite mode writes the content as is.
                if (!cover)
                {
                    fs = new FileStream(fileName, FileMode.Append, FileAccess.Write); //追加 
                    StreamWriter sw = new StreamWriter(fs, encoding);
                    sw.WriteLine(content);
                    sw.Flush();
                    sw.Close();
                }
                else
                {
                    if (File.Exists(fileName))
                    {
                        // Clears attributes such as read-only first, which would otherwise make
                        // WriteAllText throw.
                        File.SetAttributes(fileName, FileAttributes.Normal); //如果文件存在 便把他的文件属性改变成正常  
                    }

                    File.WriteAllText(fileName, content, encoding); //保存  
                }
            }
            finally
            {
                if (fs != null)
                    fs.Close(); //销毁流  
            }
        }

        public static bool WriteByteToFile(byte[] bytes, string fileName)
        {
            FileStream fileStream = null;
            try
            {
                // Create truncates an existing file; any failure, including a null array, returns
                // false.
                fileStream = new FileStream(fileName, FileMode.Create);
                fileStream.Write(bytes, 0, bytes.Length);
            }
            catch
            {
                return false;
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }

            return true;
        }

        /// <summary>
        /// 图片转JPEG字节
        /// </summary>
        public static byte[] BitmapByte(Bitmap bitmap)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // Encodes with the default JPEG settings, so the bytes are lossy.
                bitmap.Save(ms, ImageFormat.Jpeg);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// 下载网络图片，失败返回null
        /// </summary>
        public static Bitmap UrlToBitmap(string url)
        {
            try
            {
                using (WebClient client = new WebClient())
                using (MemoryStream ms = new MemoryStream(client.DownloadData(url)))
                using (Image image = Image.FromStream(ms))
                {
                    // Copying into a new Bitmap detaches the result from the stream and the image,
                    // which are disposed when the using blocks end; GDI+ needs the source stream
                    // to stay open for an image loaded from it.
                    return new Bitmap(image);
                }
            }
            catch (System.Exception ex)
            {
                // Download, decode and copy failures all end here and give null.
                Log.Error("StreamUtil=>UrlToBitmap=>" + ex.Message);
                return null;
            }
        }
    }
}
