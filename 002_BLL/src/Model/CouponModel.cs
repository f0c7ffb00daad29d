/*
 * A coupon id paired with the amount it covers on this bill.
 */
namespace Model
{
    /// <summary>
    /// 会员优惠券：券号与本单使用金额
    /// </summary>
    public class CouponModel
    {
        public string couponId { get; set; }
        public decimal je_use { get; set; }
    }
}
