/*
 * Reuses FrmPayment unchanged except that both constructors call Simple. Simple sets the simple
 * flag, hides lstSks and retitles the form with the language text for the simple-payment title.
 */
using Model;
using System.Collections.Generic;
using Utility;

namespace UI
{
    /// <summary>
    /// 简易收款（ParamController.payment_ui_type 为 "1"）：点支付方式即按输入的金额收款，收齐即结账
    /// </summary>
    public class FrmPaymentSimple : FrmPayment
    {
        public FrmPaymentSimple()
        {
            Simple();
        }

        public FrmPaymentSimple(List<Line> lines, Member member, Tb_User user, string id_bill_origin, string rqCode, bool isPay, string pay_key,
            List<CouponModel> coupons_select = null, List<douyinCoupon> douyincoupon = null, bool isprint = true, string id_bill = "", string dh = "")
            : base(lines, member, user, id_bill_origin, rqCode, isPay, pay_key, coupons_select, douyincoupon, isprint, id_bill, dh)
        {
            Simple();
        }

        private void Simple()
        {
            simple = true;
            lstSks.Visible = false;
            Text = LangUtil.GetLanguageText("简易收款");
        }
    }
}
