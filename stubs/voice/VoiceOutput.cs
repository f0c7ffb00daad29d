// 替身：声音输出（声卡、Windows 语音合成与语音文件播放）。此机没有，要播的声音逐行记入
// 程序目录下的 Log/voice.log：时间、播报方式、内容。编入 BLL（002_BLL/BLL.csproj）。
using System;
using System.IO;
using System.Text;

namespace Utility
{
    public static class VoiceOutput
    {
        public static string LogFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", "voice.log");

        private static readonly object locker = new object();

        public static void Play(string text, string mode = "提示音")
        {
            lock (locker)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
                File.AppendAllText(LogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + mode + "\t" + text + Environment.NewLine, Encoding.UTF8);
            }
        }
    }
}
