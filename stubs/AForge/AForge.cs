// Stand-in for the AForge.NET camera libraries (AForge.Video, AForge.Video.DirectShow,
// AForge.Controls), which are not served here and need DirectShow. Only the members the
// callers use. The "camera" is an image file named by the setting (environment variable)
// CAMERA_IMAGE: when it is set there is one video input device, and each frame is that
// file read anew, so replacing the file puts another thing in front of the camera.
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace AForge.Video
{
    /// <summary>视频源</summary>
    public interface IVideoSource
    {
        bool IsRunning { get; }

        void Start();

        void Stop();

        /// <summary>当前帧（未运行或无图像时为 null）</summary>
        Bitmap GetFrame();
    }
}

namespace AForge.Video.DirectShow
{
    using AForge.Video;

    /// <summary>设备类别</summary>
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11d0-BD3B-00A0C911CE86");
    }

    /// <summary>设备</summary>
    public class FilterInfo
    {
        public FilterInfo(string name, string monikerString)
        {
            Name = name;
            MonikerString = monikerString;
        }

        public string Name { get; }

        public string MonikerString { get; }
    }

    /// <summary>某类别下的设备：设置 CAMERA_IMAGE 时有一个摄像头</summary>
    public class FilterInfoCollection : CollectionBase
    {
        public const string Setting = "CAMERA_IMAGE";

        public FilterInfoCollection(Guid category)
        {
            var image = Environment.GetEnvironmentVariable(Setting);
            if (category == FilterCategory.VideoInputDevice && !string.IsNullOrEmpty(image))
            {
                InnerList.Add(new FilterInfo("Camera " + Path.GetFileName(image), image));
            }
        }

        public FilterInfo this[int index] => (FilterInfo)InnerList[index];
    }

    /// <summary>摄像头：每帧读取设备名所指的图片文件</summary>
    public class VideoCaptureDevice : IVideoSource
    {
        private readonly string file;

        public VideoCaptureDevice(string deviceMoniker)
        {
            file = deviceMoniker;
        }

        public bool IsRunning { get; private set; }

        public void Start() => IsRunning = true;

        public void Stop() => IsRunning = false;

        public Bitmap GetFrame()
        {
            if (!IsRunning || !File.Exists(file))
            {
                return null;
            }
            using (var stream = new MemoryStream(File.ReadAllBytes(file)))
            using (var image = Image.FromStream(stream))
            {
                return new Bitmap(image);
            }
        }
    }
}

namespace AForge.Controls
{
    using AForge.Video;

    /// <summary>显示视频源的控件</summary>
    public class VideoSourcePlayer : Control
    {
        public IVideoSource VideoSource { get; set; }

        public bool IsRunning => VideoSource != null && VideoSource.IsRunning;

        public void Start() => VideoSource?.Start();

        public void Stop() => VideoSource?.Stop();

        public Bitmap GetCurrentVideoFrame() => VideoSource?.GetFrame();
    }
}
