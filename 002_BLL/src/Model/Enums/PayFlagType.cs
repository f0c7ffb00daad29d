/*
 * Names two tb_pay.flag_type values; checkout receipts use 储值 to find card payments.
 */
namespace Model.Enums
{
    /// <summary>
    /// 支付方式类型（tb_pay.flag_type）
    /// </summary>
    public enum PayFlagType
    {
        现金 = 1,
        储值 = 3,
    }
}
