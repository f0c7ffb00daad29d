using System;
using System.IO;
using AForge.Video.DirectShow;

namespace JalriMex.AI
{
    /// <summary>
    /// 全局
    /// </summary>
    public class Global
    {
        /// <summary>AI\Config\Setting.ini 的节点</summary>
        public const string IniKey = "AI";

        /// <summary>AI\Config\Setting.ini（与 FrmMain 读写的同一文件）</summary>
        public static IniUtil Ini = new IniUtil($@"{AppDomain.CurrentDomain.BaseDirectory}AI\Config\Setting.ini");

        /// <summary>识别图片目录</summary>
        public static string AIImageDirectory => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AI", "Image") + Path.DirectorySeparatorChar;

        /// <summary>商品图片目录（每个商品一个子目录，销售时存入识别图片）</summary>
        public static string AIPictureDirectory => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AI", "Picture") + Path.DirectorySeparatorChar;

        /// <summary>摄像头列表</summary>
        public static FilterInfoCollection _FilterInfoCollection;

        /// <summary>当前摄像头</summary>
        public static VideoCaptureDevice _VideoCaptureDevice;
    }
}
