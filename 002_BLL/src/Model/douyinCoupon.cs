/*
 * Coupon object id with its decimal face value, 0 until set.
 */
namespace Model
{
    /// <summary>
    /// 团购券（平台券）：券对象与面值
    /// </summary>
    public class douyinCoupon
    {
        public string object_id { get; set; }
        public decimal market_price { get; set; }
    }
}
