/*
 * Names the keys that may appear as #{key} in an online print template. Each constant's value is
 * exactly its own name, so code can refer to a key without a bare string literal, and a template
 * key matches only when spelled the same way.
 */
namespace Model.Enums
{
    /// <summary>
    /// 在线打印模板的占位符（#{键} 中的键）
    /// </summary>
    public static class EnumPlaceholder
    {
        /// <summary>
        /// Kept in alphabetical order; a new key is a new const whose value is the text between #{
        /// and }.
        /// </summary>
        public const string ck_name = "ck_name";
        public const string dh = "dh";
        public const string dj = "dj";
        public const string dj_ls_total = "dj_ls_total";
        public const string flag_type = "flag_type";
        public const string fwy = "fwy";
        public const string hy_kh = "hy_kh";
        public const string hy_name = "hy_name";
        public const string hy_phone = "hy_phone";
        public const string je = "je";
        public const string je_cxmj_detail = "je_cxmj_detail";
        public const string je_cxyh_detail = "je_cxyh_detail";
        public const string je_qm_czk = "je_qm_czk";
        public const string je_ys = "je_ys";
        public const string je_zd_yh = "je_zd_yh";
        public const string je_zfxj_detail = "je_zfxj_detail";
        public const string je_zfzl_detail = "je_zfzl_detail";
        public const string jf_tz = "jf_tz";
        public const string jf_tzh = "jf_tzh";
        public const string jf_tzq = "jf_tzq";
        public const string js = "js";
        public const string rq = "rq";
        public const string sl = "sl";
        public const string sl_total = "sl_total";
        public const string sy_times = "sy_times";
        public const string syy = "syy";
        public const string ticket_name = "ticket_name";
        public const string times = "times";
        public const string xh = "xh";
    }
}
