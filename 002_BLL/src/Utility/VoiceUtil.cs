namespace Utility
{
    /// <summary>
    /// 按键提示音
    /// </summary>
    public static class VoiceUtil
    {
        /// <summary>
        /// 界面配置 [Voice] base_button_voice 为 "1"（或 force）时响一声
        /// </summary>
        public static void Send(bool force = false)
        {
            if (force || new IniUtil(PublicUtil.UISettingIni).GetValue("Voice", "base_button_voice") == "1")
            {
                VoiceOutput.Play("嘀");
            }
        }
    }
}
