// Stand-in for the recording device (microphone) and the speech recognition engine that FrmWave
// uses, neither of which can be had here. The speaker is a UTF-8 text file named by the setting
// (environment variable) SPEECH_TEXT: when that file exists there is one recording device, and
// listening hears the file's text, read anew each time.
using System;
using System.IO;

namespace JalriMex.AI.Stubs
{
    public static class Speech
    {
        private static string File => Environment.GetEnvironmentVariable("SPEECH_TEXT");

        /// <summary>录音设备数</summary>
        public static int DeviceCount => !string.IsNullOrEmpty(File) && System.IO.File.Exists(File) ? 1 : 0;

        /// <summary>录一句话并识别为文字</summary>
        public static string Listen() => System.IO.File.ReadAllText(File).Trim();
    }
}
