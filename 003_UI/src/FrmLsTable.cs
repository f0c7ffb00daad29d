/*
 * Builds the table checkout layout in a fixed 1024×698 client area, colored by the theme in
 * ReportColDetails. The head and pay panels are docked at the top and bottom, and HeadTableBuild
 * and PayTableBuild fill them. The center panel holds the barcode box, the total and the cart,
 * which buildLine draws. buildLine is set before the builders and UpdateInfo run.
 */
using System.Drawing;
using System.Windows.Forms;
using Utility;

namespace UI
{
    /// <summary>
    /// 收银（表格布局）：表头（营业员、会员、上一单）由 HeadTableBuild 建，条码输入与购物车居中，扫码支付与结账由 PayTableBuild 建
    /// </summary>
    public class FrmLsTable : FrmLsBase
    {
        public ReportColDetails _reportColDetails = ReportColDetails.Load();
        public Panel panel_head_area;

        public FrmLsTable()
        {
            ClientSize = new Size(1024, 698);
            // Only the exact value "black" selects the dark theme. Any other value gives white.
            bool black = _reportColDetails.theme_color == "black";
            BackColor = black ? Color.FromArgb(30, 30, 30) : Color.White;
            panel_head_area = new Panel { Name = "panel_head_area", Dock = DockStyle.Top, Height = 65 };
            Panel panel_pay_area = new Panel { Name = "panel_pay_area", Dock = DockStyle.Bottom, Height = 64 };
            Panel panel_line_area = new Panel { Name = "panel_line_area", Dock = DockStyle.Fill };
            FlowLayoutPanel input = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 46, Padding = new Padding(8, 6, 8, 0) };
            Font big = new Font(PublicUtil.DefaultFontName, 20F, FontStyle.Bold, GraphicsUnit.Pixel);
            Label lblAmountTotal = new Label { Name = "lblAmountTotal", Text = "0.00", Font = big, ForeColor = Color.FromArgb(243, 150, 26), Size = new Size(160, 30) };
            input.Controls.Add(BarcodeBox());
            input.Controls.Add(new Label { Text = LangUtil.GetLanguageText("合计:"), Font = big, ForeColor = black ? Color.White : Color.Black, AutoSize = true, Margin = new Padding(30, 3, 0, 0) });
            input.Controls.Add(lblAmountTotal);
            // The cart is drawn into panel_line_area, below the input bar, and the total is
            // written into lblAmountTotal.
            buildLine = new LineTableBuild(panel_line_area, lblAmountTotal);
            panel_line_area.Controls.Add(input);
            // The Fill panel is added before the top and bottom panels, so it is docked last and
            // takes only the space they leave.
            Controls.Add(panel_line_area);
            Controls.Add(panel_head_area);
            Controls.Add(panel_pay_area);
            Text = LangUtil.GetLanguageText("收银");
            // The builders receive this form and their own panel. They run after buildLine is set.
            new HeadTableBuild(this, panel_head_area).Builder();
            new PayTableBuild(this, panel_pay_area).Builder();
            UpdateInfo();
        }
    }
}
