/*
 * Builds the classic checkout layout inside one white ticket_area panel. A top flow bar holds the
 * salesperson label, the member label and the barcode box. A bottom bar holds the total and two
 * colored panels used as pay buttons. The total label goes to LineTableBuild, which draws the cart
 * into ticket_area. Retail then receives the finished panel and this form and binds the events.
 * UpdateInfo draws the empty cart.
 */
using System.Drawing;
using System.Windows.Forms;
using Utility;

namespace UI
{
    /// <summary>
    /// 收银（经典布局）：营业员、会员、条码输入在上，购物车居中，合计、扫码支付与结账在下；事件由 Retail 绑定
    /// </summary>
    public class FrmLs : FrmLsBase
    {
        public FrmLs()
        {
            Font font = new Font(PublicUtil.DefaultFontName, PublicUtil.DefaultFontSizeBig, GraphicsUnit.Pixel);
            Font big = new Font(PublicUtil.DefaultFontName, 20F, FontStyle.Bold, GraphicsUnit.Pixel);
            Panel ticket_area = new Panel { Name = "ticket_area", Dock = DockStyle.Fill, BackColor = Color.White };
            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 50, Padding = new Padding(8) };
            // Labels styled as buttons. Their names matter, because BindMember finds the member
            // label by the name "btnMember" and updates its text and Tag.
            top.Controls.Add(new Label { Name = "btnyyy", Text = LangUtil.GetLanguageText("选择营业员"), Font = font, Size = new Size(140, 32), BorderStyle = BorderStyle.FixedSingle, TextAlign = ContentAlignment.MiddleCenter, Cursor = Cursors.Hand });
            top.Controls.Add(new Label { Name = "btnMember", Text = LangUtil.GetLanguageText("选择会员"), Font = font, Size = new Size(140, 32), BorderStyle = BorderStyle.FixedSingle, TextAlign = ContentAlignment.MiddleCenter, Cursor = Cursors.Hand });
            top.Controls.Add(BarcodeBox());

            Panel bottom = new Panel { Dock = DockStyle.Bottom, Height = 64 };
            bottom.Controls.Add(new Label { Text = LangUtil.GetLanguageText("合计:"), Font = big, Location = new Point(10, 18), AutoSize = true });
            // The same label is passed to LineTableBuild, which writes the cart total into it.
            Label lblAmountTotal = new Label { Name = "lblAmountTotal", Text = "0.00", Font = big, ForeColor = Color.FromArgb(243, 150, 26), Location = new Point(80, 18), Size = new Size(140, 30), Cursor = Cursors.Hand };
            bottom.Controls.Add(lblAmountTotal);
            // A Panel with child labels that acts as a button. Retail looks up these controls by
            // their names.
            Panel btnScanPay = new Panel { Name = "btnScanPay", BackColor = Color.FromArgb(30, 180, 152), Location = new Point(240, 5), Size = new Size(180, 54), Cursor = Cursors.Hand };
            btnScanPay.Controls.Add(new Label { Name = "lblScanIcon", Image = Properties.Resources.ScanIcon, Location = new Point(3, 11), Size = new Size(32, 32) });
            btnScanPay.Controls.Add(new Label { Name = "lblScanText", Text = LangUtil.GetLanguageText("扫码支付"), Font = big, ForeColor = Color.White, Location = new Point(40, 13), AutoSize = true });
            Panel btnPayment = new Panel { Name = "btnPayment", BackColor = Color.FromArgb(243, 150, 26), Location = new Point(430, 5), Size = new Size(220, 54), Cursor = Cursors.Hand };
            btnPayment.Controls.Add(new Label { Name = "btnPayment_JZ", Text = LangUtil.GetLanguageText("结账"), Font = big, ForeColor = Color.White, Location = new Point(60, 13), Size = new Size(100, 28), TextAlign = ContentAlignment.MiddleCenter });
            bottom.Controls.Add(btnScanPay);
            bottom.Controls.Add(btnPayment);

            // Must be assigned before UpdateInfo below, and before any AddBarcode or BindMember
            // call, since they all call buildLine.Fill.
            buildLine = new LineTableBuild(ticket_area, lblAmountTotal);
            ticket_area.Controls.Add(top);
            ticket_area.Controls.Add(bottom);
            Controls.Add(ticket_area);
            Text = LangUtil.GetLanguageText("收银");
            // Created last so that every named control it binds already exists inside ticket_area.
            new Retail(ticket_area, this).BindEvent();
            UpdateInfo();
        }
    }
}
