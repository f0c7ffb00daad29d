using Model;
using System.Collections;

namespace BLL
{
    /// <summary>
    /// 支付处理：类名为 Model.Enums.PayType 的成员名，由 SaveBillBLL.Pay 按支付类型创建
    /// </summary>
    public abstract class BasePayBLL : BaseBLL
    {
        /// <summary>
        /// hs：je_pay、auth_code、pay_type、dh、id_bill、id_hy … 见 SaveBillBLL.Pay
        /// </summary>
        public abstract BaseResult Pay(Hashtable hs);
    }

    /// <summary>
    /// 现金：收银员当面收取，无第三方，收下即成功
    /// </summary>
    public class Cash : BasePayBLL
    {
        public override BaseResult Pay(Hashtable hs)
        {
            BaseResult br = new BaseResult();
            br.Success = true;
            br.Data = hs["je_pay"];
            return br;
        }
    }
}
