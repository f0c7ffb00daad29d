namespace UI
{
    /// <summary>
    /// 界面参数（ts_local），由 FrmMain.ParamLoad 读取
    /// </summary>
    public static class ParamController
    {
        /// <summary>
        /// "1"：结账用简易收款界面
        /// </summary>
        public static string payment_ui_type = "0";

        /// <summary>
        /// 练习模式
        /// </summary>
        public static bool test_model = false;
    }
}
