/*
 * Gives scan-to-pay types a Pay method that posts the request hashtable to the MicroPay API.
 */
using Model;
using System.Collections;

namespace BLL
{
    /// <summary>
    /// 扫码支付：总部按顾客的付款码（auth_code）收 je_pay，交易号为 dh
    /// </summary>
    public abstract class ScanPayBLL : BasePayBLL
    {
        public override BaseResult Pay(Hashtable hs) => Post(BLL.ApiUrl.MicroPay, hs);
    }
}
