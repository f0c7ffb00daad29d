/*
 * Shift-handover shapes: a header with quantity, sales, return and discount totals plus int
 * counts. Summary rows are keyed by id_pay and an int flag_type, each carrying an amount and an
 * int count.
 */
namespace Model
{
    /// <summary>
    /// 交班单头（td_ls_jb_1）
    /// </summary>
    public class Td_Ls_Jb_1
    {
        public string id { get; set; }
        public string rq { get; set; }
        public string rq_create { get; set; }
        public decimal sl_sum { get; set; }
        public decimal je_xs { get; set; }
        public int bs_xs { get; set; }
        public decimal je_xsth { get; set; }
        public int bs_xsth { get; set; }
        public decimal je_yhtotal { get; set; }
        public decimal je_cl { get; set; }
        public decimal je_backup { get; set; }
    }

    /// <summary>
    /// 交班收款汇总（td_ls_jb_2）：flag_type 1 销售，2 退货，3 充值，4 次卡，5 会员等级，6 换现，7 退卡
    /// </summary>
    public class Td_Ls_Jb_2
    {
        public string id { get; set; }
        public string id_pay { get; set; }
        /// <summary>
        /// flag_type takes the codes listed on the class. Nothing here rejects other values, and an
        /// unset row reads as 0.
        /// </summary>
        public int flag_type { get; set; }
        public decimal je { get; set; }
        public int bs { get; set; }
    }
}
