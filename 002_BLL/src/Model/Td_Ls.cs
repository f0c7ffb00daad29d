/*
 * Defines the retail bill shapes as plain property classes: a header (Td_Ls_1), detail rows
 * (Td_Ls_2) and payment rows (Td_Ls_Sk). Each of the two row types carries id_shop, id, id_bill
 * and an int xh. The POS classes derive from these. Td_Pos_1 therefore has exactly the header's
 * properties, while Td_Pos_2 and Td_Pos_Sk add POS-only fields on top. Td_Ls_2c is a distinct type
 * with the same properties as Td_Ls_2. Amounts are non-nullable decimals and dates are strings, so
 * any date format is set by whoever fills them.
 */
namespace Model
{
    /// <summary>
    /// 零售单头（td_ls_1；c 为已上传，_tmp 为导入表）
    /// </summary>
    public class Td_Ls_1
    {
        public string id_shop { get; set; }
        public string id { get; set; }
        public string dh { get; set; }
        /// <summary>
        /// rq is a string here but a DateTime on Td_Ls_Dd_1, and flag_type and je_ys are nullable
        /// there. EntityUtil.Mapper skips properties whose types differ, so these do not carry over
        /// between the two headers.
        /// </summary>
        public string rq { get; set; }
        public string id_bill_origin { get; set; }
        public string id_lszd { get; set; }
        public string id_lsjb { get; set; }
        public string id_hy { get; set; }
        public decimal zk { get; set; }
        public decimal je_yhzd { get; set; }
        public decimal je_yh_mxtotal { get; set; }
        public decimal je_yh_total { get; set; }
        public decimal je_ys_mxtotal { get; set; }
        public decimal je_mxtotal { get; set; }
        public decimal je_ys { get; set; }
        public decimal je_ss { get; set; }
        public decimal je_zh { get; set; }
        public decimal jf_sp_mxtotal { get; set; }
        public decimal jf_yd_mxtotal { get; set; }
        public string id_user { get; set; }
        public string bz { get; set; }
        public string rq_create { get; set; }
        public string bm_djlx { get; set; }
        public string bm_djlx_origin { get; set; }
        /// <summary>
        /// flag_type is an int that reads as 0 when unset. No set of allowed values is defined in
        /// this class.
        /// </summary>
        public int flag_type { get; set; }
        public string paihao { get; set; }
        public decimal je_cl { get; set; }
        public string id_jbr { get; set; }
        public string softversion { get; set; }
        public decimal je_fy_ps { get; set; }
    }

    /// <summary>
    /// 零售单明细（td_ls_2）
    /// </summary>
    public class Td_Ls_2
    {
        public string id_shop { get; set; }
        public string id { get; set; }
        public string id_bill { get; set; }
        public int xh { get; set; }
        public string id_shopsp { get; set; }
        public string id_sp { get; set; }
        public decimal sl { get; set; }
        public decimal dj { get; set; }
        public decimal dj_ls { get; set; }
        public decimal dj_hy { get; set; }
        public decimal dj_tj { get; set; }
        /// <summary>
        /// zk is a plain decimal here but decimal? on Td_Ls_Dd_2, so EntityUtil.Mapper between
        /// those types leaves it unset.
        /// </summary>
        public decimal zk { get; set; }
        public decimal je { get; set; }
        public decimal je_zk { get; set; }
        public decimal je_yh { get; set; }
        public decimal je_yh_total { get; set; }
        public decimal je_yh_fp { get; set; }
        public decimal je_ys { get; set; }
        public decimal jf_sp { get; set; }
        public decimal jf_yd { get; set; }
        public string bz { get; set; }
        public string dw { get; set; }
        /// <summary>
        /// sl_cx, je_yh_cx, sl_cx_zsz and je_yh_cx_zsz are non-nullable here but nullable on
        /// Td_Ls_Dd_2. A Mapper copy between those types therefore skips them and they stay 0.
        /// </summary>
        public decimal sl_cx { get; set; }
        public string id_billcx { get; set; }
        public string rulename_cx { get; set; }
        public decimal je_yh_cx { get; set; }
        public decimal sl_cx_zsz { get; set; }
        public string id_billcx_zsz { get; set; }
        public decimal je_yh_cx_zsz { get; set; }
        public string rulename_cx_zsz { get; set; }
        public string id_timecard { get; set; }
        public decimal je_payyh_fp { get; set; }
        public string rq_create { get; set; }
    }

    /// <summary>
    /// Td_Ls_2c declares nothing of its own, so EntityUtil.Mapper from Td_Ls_2 fills every
    /// property.
    /// </summary>
    public class Td_Ls_2c : Td_Ls_2
    {
    }

    /// <summary>
    /// 零售单收款（td_ls_sk）
    /// </summary>
    public class Td_Ls_Sk
    {
        public string id_shop { get; set; }
        public string id { get; set; }
        public string id_bill { get; set; }
        public int xh { get; set; }
        public string id_pay { get; set; }
        public decimal je { get; set; }
        /// <summary>
        /// flag_sk is a byte, unlike the int flags elsewhere. A mapping target that declares it as
        /// int would not receive it, because Mapper skips differing types.
        /// </summary>
        public byte flag_sk { get; set; }
        public string id_hy { get; set; }
        public string membercard { get; set; }
        public decimal je_ye { get; set; }
        public string dh_pay { get; set; }
        public string id_yhq { get; set; }
        public string bm_yhq { get; set; }
        public string rq_create { get; set; }
    }

    /// <summary>
    /// POS 单头（td_pos_1）：收银保存处，转移后进入 td_ls_1
    /// </summary>
    public class Td_Pos_1 : Td_Ls_1
    {
    }

    /// <summary>
    /// POS 单明细（td_pos_2）
    /// </summary>
    public class Td_Pos_2 : Td_Ls_2
    {
        /// <summary>
        /// 1：不参与整单折扣
        /// </summary>
        public int flag_nozk { get; set; }
    }

    /// <summary>
    /// POS 单收款（td_pos_sk）
    /// </summary>
    public class Td_Pos_Sk : Td_Ls_Sk
    {
        /// <summary>
        /// 支付方式编码（tb_pay.bm）
        /// </summary>
        public string bm_pay { get; set; }
        /// <summary>
        /// 本笔付款金额与其中的返利
        /// </summary>
        public decimal je_pay { get; set; }
        /// <summary>
        /// je_rebate pairs with je_pay above. Both default to 0, so a payment without a rebate
        /// needs no assignment.
        /// </summary>
        public decimal je_rebate { get; set; }
        /// <summary>
        /// 1：扣款（按负数计）
        /// </summary>
        public int flag_kc { get; set; }
    }
}
