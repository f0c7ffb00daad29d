namespace Utility
{
    /// <summary>
    /// 按键提示音。替身：本机没有提示音设备，不出声
    /// </summary>
    public static class VoiceUtil
    {
        public static void Send(bool test = false)
        {
        }
    }
}
