namespace Model.Enums
{
    /// <summary>
    /// 支付类型：数值与 tb_pay.flag_type 相同，名称为处理它的 BasePayBLL 类名
    /// </summary>
    public enum PayType
    {
        Cash = 1,
        /// <summary>
        /// 会员储值卡
        /// </summary>
        Coupon = 3,
        /// <summary>
        /// 支付宝付款码
        /// </summary>
        AliPay = 4,
        /// <summary>
        /// 微信付款码
        /// </summary>
        WxPay = 5
    }
}
