/*
 * Plain row shapes for deposit and pickup slips: text columns plus decimal quantities, so sl,
 * sl_qm and sl_qh read as 0 when not filled.
 */
namespace Model
{
    /// <summary>
    /// 寄货单明细
    /// </summary>
    public class Td_Ls_Jc_2_Query
    {
        public string shopspName { get; set; }
        public decimal sl { get; set; }
        public string dw { get; set; }
        public string bz { get; set; }
    }

    /// <summary>
    /// 取货单明细：sl_qm 寄存余量，sl_qh 本次取货
    /// </summary>
    public class Td_Ls_Jc_Zb_Query
    {
        public string mc { get; set; }
        public string gg { get; set; }
        public string dw { get; set; }
        public decimal sl_qm { get; set; }
        public decimal sl_qh { get; set; }
        public string bz { get; set; }
    }
}
