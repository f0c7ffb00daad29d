namespace Model
{
    /// <summary>
    /// 微信支付结果（有此结果时小票输出为图片）
    /// </summary>
    public class WxPayResult
    {
        public string out_trade_no { get; set; }
    }

    /// <summary>
    /// 通联支付查询结果：coupon_fee 为支付优惠（分）
    /// </summary>
    public class PayResultQuery
    {
        public string coupon_fee { get; set; }
    }
}
