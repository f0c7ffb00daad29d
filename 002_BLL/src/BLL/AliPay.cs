namespace BLL
{
    /// <summary>
    /// 支付宝付款码支付（PayType.AliPay）
    /// </summary>
    public class AliPay : ScanPayBLL
    {
    }
}
