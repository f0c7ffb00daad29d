/*
 * Loads images either from a local file or, for formats GDI+ cannot decode, from a URL piped
 * through an ImageMagick process that returns PNG. Both paths end in ConvertUtil.ToImage, so the
 * Image is backed by an in-memory copy rather than by the source.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;

namespace Utility
{
    public static partial class StreamUtil
    {
        /// <summary>
        /// 读图片文件（不占用文件）
        /// </summary>
        public static Image ReadImageFile(string path)
        {
            // ReadAllBytes closes the file before decoding, so the file can be replaced or deleted
            // while the image is in use.
            return ConvertUtil.ToImage(File.ReadAllBytes(path));
        }
    }

    public static class ImageConvertUtil
    {
        /// <summary>
        /// 下载 GDI+ 读不了的图片（如 webp），用 ImageMagick（magick 或 convert 命令）转为 PNG
        /// </summary>
        public static Image ConvertWithImageMagick(string url)
        {
            // The download gives up after 3000 ms per request, and a failure throws before any
            // process starts.
            byte[] data = new NewWebClient(3000).DownloadData(url);
            // Windows runs the magick command and other platforms run convert; either one must be
            // on the PATH.
            string tool = Environment.OSVersion.Platform == PlatformID.Win32NT ? "magick" : "convert";
            // "- png:-" makes ImageMagick read the image from standard input and write PNG to
            // standard output, so no temporary files are needed.
            var info = new ProcessStartInfo(tool, "- png:-") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            using (var process = Process.Start(info))
            using (var output = new MemoryStream())
            {
                process.StandardInput.BaseStream.Write(data, 0, data.Length);
                // Closing input marks the end of the data; without it the tool would keep waiting
                // and the read below would never finish.
                process.StandardInput.Close();
                // All output is read before WaitForExit, so the process cannot stall on a full
                // output pipe.
                process.StandardOutput.BaseStream.CopyTo(output);
                process.WaitForExit();
                return ConvertUtil.ToImage(output.ToArray());
            }
        }
    }
}
