/*
 * Prints the laid-out receipt through System.Drawing.Printing on a page whose length fits the
 * content. Finish renders twice with the same left offset and printable width. The first pass has
 * no Graphics, and its returned height sizes the custom paper. The second pass runs inside the
 * PrintPage handler and draws on the printer's Graphics in points.
 */
using System.Drawing;
using System.Drawing.Printing;

namespace Utility
{
    /// <summary>
    /// 驱动打印：经系统打印机（PrintDocument）打印，纸长按内容
    /// </summary>
    public class DriverPrint : PaperPrinter
    {
        /// <summary>
        /// A null or empty name keeps the system default printer.
        /// </summary>
        private readonly string printerName;

        public DriverPrint(string printerName, PaperWidth width, string fontFamily = null) : base(width, fontFamily)
        {
            this.printerName = printerName;
        }

        public override void Finish(string param = "")
        {
            // Printable width in points, using 72 points per inch and 25.4 mm per inch.
            float paper = PrintableMm * 72 / 25.4f;
            // Half of the unused paper width becomes the left offset, centring the printable area.
            // For example, if (int)width is 80 and PrintableMm is 72, the offset is 4 mm, about
            // 11.3 points.
            float left = ((int)width - PrintableMm) / 2 * 72 / 25.4f;
            float height = Render(null, true, left, paper);
            using (var doc = new PrintDocument())
            {
                if (!string.IsNullOrEmpty(printerName))
                {
                    doc.PrinterSettings.PrinterName = printerName;
                }
                // 纸张以 1/100 英寸计
                doc.DefaultPageSettings.PaperSize = new PaperSize("Receipt", (int)((int)width / 25.4f * 100), (int)((height + 18) / 72 * 100));
                doc.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
                // StandardPrintController prints without the progress dialog that the default
                // controller shows.
                doc.PrintController = new StandardPrintController();
                doc.PrintPage += (sender, e) =>
                {
                    // Drawing in points matches the units used for left, paper and the measured
                    // height.
                    e.Graphics.PageUnit = GraphicsUnit.Point;
                    Render(e.Graphics, true, left, paper);
                    // There is only one page, because the paper was sized to hold the whole
                    // receipt.
                    e.HasMorePages = false;
                };
                doc.Print();
            }
        }
    }
}
