namespace BLL
{
    /// <summary>
    /// 微信付款码支付（PayType.WxPay）
    /// </summary>
    public class WxPay : ScanPayBLL
    {
    }
}
