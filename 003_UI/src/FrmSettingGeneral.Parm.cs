using System.Collections.Generic;
using System.Linq;

namespace UI
{
    public partial class FrmSettingGeneral
    {
        /// <summary>
        /// 总部收银参数编码（ts_parm_pos.parmcode）→ 本页控件的 Tag：总部锁定（flag_allowedit 为 "0"）的参数其控件不可改。
        /// 编码与本机参数编码（ts_local.bm）相同；二维码单价乘数的开关与乘数同属 hycl
        /// </summary>
        private static readonly Dictionary<string, string> Parm_Pos_Code = new[]
        {
            "is_auto_wlddjd", "base_tj_scale", "pos_pay_cssptm", "base_auto_printlable", "base_lx_auto_printlable", "billnumberrule",
            "orderzdml", "spzdml", "need_yyy", "noxjzdml", "czspzdml", "sk_show_yhj", "ls_bak_flag", "ls_bak_path", "ls_bak_time",
            "sp_orderby", "base_gd_auto_print", "base_payfail_canhand", "base_onlinepay_first", "base_seach_paycode", "base_only_seach_cz",
            "base_cp_autosearch", "not_original_refund", "base_jfdx_canjf", "base_hy_yh_tx", "money_symbol", "base_noshow_updateprice",
            "base_spgiveinfo", "pos_notallow_czfuje", "pos_gd_maxcount", "wmsp_nozk", "is_czknoje_auto_cash", "barcode_type", "barcode_type2",
            "dzc_bs", "barcode_zl_digit", "barcode_sl_digit", "barcode_dj_digit", "barcode_je_digit", "barcode_13_tj", "unit_type", "hycl"
        }.ToDictionary(t => t, t => t);
    }
}
