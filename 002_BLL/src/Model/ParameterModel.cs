/*
 * Carries local settings handed to label printing as plain values; dj_digit is the only numeric
 * one.
 */
namespace Model
{
    /// <summary>
    /// 标签打印时的本机参数
    /// </summary>
    public class ParameterModel
    {
        public string dzc_code { get; set; }
        public string mc_shop { get; set; }
        public string bm_user { get; set; }
        public int dj_digit { get; set; }
        public string unit_type { get; set; }
        public string cc_unit_type { get; set; }
    }
}
