/*
 * Takes a scanned payment code, checks its shape with CodeType and calls SaveBillBLL.Pay to
 * collect the bill's je_ys through that pay type. Only after Pay succeeds does it select the
 * matching tender and run the base Tender and Finish. A failure is logged and shown, and the form
 * stays open for another scan. The base form's controls are hidden and replaced by an amount
 * label, a code box and a Cancel button.
 */
using BLL;
using Model;
using Model.Enums;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Utility;

namespace UI
{
    /// <summary>
    /// 扫码支付：读顾客的付款码（微信 10～15 开头 18 位，支付宝 25～30 开头 16～24 位），按其类型经 SaveBillBLL.Pay
    /// 由总部收应收，收到后如 FrmPayment 保存、会员支付、转入零售表并打印；未收到时提示，单据不保存
    /// </summary>
    public class FrmPaymentScan : FrmPayment
    {
        private readonly ThirdPartyHy _thirdPartyHy;
        private readonly TextBox txtCode;
        private readonly Label lblAmount;

        public FrmPaymentScan(List<Line> lines, Member member, ThirdPartyHy thirdPartyHy, Tb_User user, string id_bill_origin, string rqCode, string id_bill, string dh)
            : base(lines, member, user, id_bill_origin, rqCode, true, "", id_bill: id_bill, dh: dh)
        {
            _thirdPartyHy = thirdPartyHy;
            // Hides every inherited control so that only the three added here are seen.
            foreach (Control control in Controls)
            {
                control.Visible = false;
            }
            Font font = new Font(PublicUtil.DefaultFontName, PublicUtil.DefaultFontSize18, GraphicsUnit.Pixel);
            lblAmount = new Label { Name = "lblAmount", Font = font, Location = new Point(20, 20), Size = new Size(360, 30) };
            txtCode = new TextBox { Name = "txtCode", Font = font, Location = new Point(20, 60), Size = new Size(360, 30) };
            // Enter ends a code entry and starts the payment.
            txtCode.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Enter)
                {
                    ScanPay();
                }
            };
            Button btnClose = new Button { Name = "btnClose", Text = LangUtil.GetLanguageText("取消"), Font = font, Location = new Point(260, 105), Size = new Size(120, 40), DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { lblAmount, txtCode, btnClose });
            // With no accept button, Enter reaches the text box handler instead of a default
            // button.
            AcceptButton = null;
            CancelButton = btnClose;
            Dialog("扫码支付", new Size(400, 160));
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // The amount shown is the sum of je_ys over the lines.
            lblAmount.Text = LangUtil.GetLanguageText("应收") + " " + _lines.Sum(t => t.je_ys).ToString("0.00") + "  " + LangUtil.GetLanguageText("请扫顾客付款码");
            txtCode.Focus();
        }

        /// <summary>
        /// 付款码的支付类型，认不出时为 null
        /// </summary>
        public static PayType? CodeType(string code)
        {
            // All digits and at least 16 long. An 18-digit code starting 13 gives WxPay, a
            // 20-digit code starting 28 gives AliPay, and a code starting 20 gives null.
            if (!code.All(char.IsDigit) || code.Length < 16)
            {
                return null;
            }
            int prefix = int.Parse(code.Substring(0, 2));
            return code.Length == 18 && prefix >= 10 && prefix <= 15 ? PayType.WxPay : (code.Length <= 24 && prefix >= 25 && prefix <= 30 ? PayType.AliPay : (PayType?)null);
        }

        private void ScanPay()
        {
            string code = txtCode.Text.Trim();
            // The box is cleared first so that a failed scan leaves it empty for the next one.
            txtCode.Text = "";
            PayType? type = CodeType(code);
            if (type == null)
            {
                Tip("付款码无效");
                return;
            }
            // Prepares _head and _body before they are passed to Pay.
            BuildBill();
            BaseResult result = new SaveBillBLL().Pay(_head, _body, _lines, _head.je_ys, type.Value, code, _dh, false, _member, _thirdPartyHy, "");
            if (!result.Success)
            {
                Log.Info("扫码支付未收到 " + _dh + ":" + string.Join(";", result.Message));
                Tip(string.Join("\r\n", result.Message));
                return;
            }
            // Picks the first tender whose flag_type equals the pay type's value.
            SelectPay(_allpays.First(t => t.flag_type == (int)type.Value));
            if (Tender(_head.je_ys))
            {
                Finish();
            }
        }
    }
}
