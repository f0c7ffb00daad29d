/*
 * Per-card deduction outcome: member id, the amount consumed and the two remaining balances, all
 * decimals.
 */
namespace Model
{
    /// <summary>
    /// 储值卡扣款结果：本次消费与扣后余额（本金、赠送）
    /// </summary>
    public class hyPayResult
    {
        public string id_hy { get; set; }
        public decimal xf_je { get; set; }
        public decimal je_qm { get; set; }
        public decimal je_qm_zs { get; set; }
    }
}
