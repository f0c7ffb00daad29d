/*
 * Turns image-file bytes into a GDI+ Image through a MemoryStream that is kept alive with the
 * image, as Image.FromStream requires.
 */
using System.Drawing;
using System.IO;

namespace Utility
{
    public static partial class ConvertUtil
    {
        /// <summary>
        /// 图片文件的字节转为图片
        /// </summary>
        public static Image ToImage(byte[] bytes)
        {
            return Image.FromStream(new MemoryStream(bytes));
        }
    }
}
