/*
 * Checks the checkout receipt on each output path: raw port, driver PDF and PNG image, plus the
 * cases where nothing may print. Every test saves a bill of 2 × 12.5 plus 1.5 × 3, so the expected
 * total is 25 + 4.5 = 29.5. Template 100 is pointed at the chosen output before each print.
 */
using BLL;
using Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Utility;
using Xunit;

namespace JalriMex.Tests.Pos.Print
{
    /// <summary>
    /// 结账单：收银后打印（无驱）、补打最近一张（驱动）、输出图片；模板为不打印时不打
    /// </summary>
    public class ReceiptTests : PrintStore
    {
        public ReceiptTests()
        {
            // Two products for the bill lines that Saved builds; one has an empty barcode.
            Sql("insert into tb_shopsp (id, id_sp, mc, barcode, dw, dj_ls) values ('sp0', 'sp0', '臻浓牛奶', '6901234567892', '盒', 12.5), ('sp1', 'sp1', '苹果', '', '斤', 3)");
        }

        private (Td_Pos_1 head, List<Td_Pos_2> body, List<Td_Pos_Sk> sks) Saved(string dh)
        {
            // Saving must succeed, so no print assertion runs on an unsaved bill.
            var bill = Bill(dh, (12.5m, 2), (3m, 1.5m));
            Assert.True(new SaveBillBLL().Save(bill.head, bill.body, bill.sks).Success);
            return bill;
        }

        [Fact]
        public void Checkout_receipt_goes_to_the_raw_port()
        {
            Template("100", "2", "", RawPrinter());
            var bill = Saved("D10001");

            // Prints straight from the bill parts; the stub records the cut marker at the end of
            // the receipt.
            new PrinterBLL().JZ_Print(new List<Line>(), bill.head, bill.body, bill.sks, null, null);

            string text = Job();
            Assert.Contains("前台售货系统", text);
            Assert.Contains("单号:D10001", text);
            Assert.Contains("臻浓牛奶", text);
            Assert.Contains("苹果", text);
            Assert.Contains("应收:29.5", text);
            Assert.Contains("现金 29.5", text);
            Assert.Contains("[cut]", text);
        }

        [Fact]
        public void Reprint_of_the_last_bill_prints_through_the_driver()
        {
            // Style 1 with printer PDF sends the reprint through the cups-pdf driver, and Pdf then
            // finds the file by its bill number.
            Template("100", "1", "PDF");
            Saved("D10002");

            var result = new PrinterBLL().Print_LastBill();

            Assert.True(result.Success, string.Join(",", result.Message));
            string text = Pdf("D10002");
            Assert.Contains("补打时间", text);
            Assert.Contains("29.5", text);
        }

        [Fact]
        public void Receipt_as_image_is_a_png_named_by_bill()
        {
            Template("100", "1", "");
            var bill = Saved("D10003");
            string png = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "D10003.png");
            // Deleted first so a file left by an earlier run cannot pass the check.
            File.Delete(png);

            var result = new PrinterBLL().Print_Jzd(new Hashtable { { "_head", bill.head }, { "_lines", Lines(bill.body) }, { "_sks", bill.sks }, { "output_image", "1" } });

            Assert.True(result.Success, string.Join(",", result.Message));
            // The bitmap is disposed before the file is deleted, because an open Bitmap keeps its
            // file locked.
            using (var image = new Bitmap(png))
            {
                Assert.InRange(image.Width, 380, 386);
                Assert.True(image.Height > 400);
                int dark = 0;
                // Samples every second pixel in both directions and counts those with red below
                // 128 as dark; more than 500 shows that text was drawn and the image is not blank.
                for (int y = 0; y < image.Height; y += 2)
                    for (int x = 0; x < image.Width; x += 2)
                        if (image.GetPixel(x, y).R < 128) dark++;
                Assert.True(dark > 500);
            }
            File.Delete(png);
        }

        [Fact]
        public void Style_0_prints_nothing()
        {
            // Starts the stub even though nothing should print, so HasJob can confirm that no job
            // arrived.
            string port = RawPrinter();
            Template("100", "0", "", port);
            var bill = Saved("D10004");

            var result = new PrinterBLL().Print_Jzd(new Hashtable { { "_head", bill.head }, { "_lines", Lines(bill.body) }, { "_sks", bill.sks } });

            Assert.False(result.Success);
            Assert.Contains("设置的打印方式为不打印", result.Message);
            Assert.False(HasJob());
        }

        [Fact]
        public void Receipt_is_not_printed_until_printing_is_turned_on()
        {
            // Overrides the base constructor's setting while the template alone is still set to
            // print.
            Local("print", "0");
            Template("100", "2", "", RawPrinter());
            var bill = Saved("D10005");

            var result = new PrinterBLL().Print_Jzd(new Hashtable { { "_head", bill.head }, { "_lines", Lines(bill.body) }, { "_sks", bill.sks } });

            Assert.False(result.Success);
            Assert.False(HasJob());
        }

        [Fact]
        public void Printing_to_a_printer_that_cannot_be_reached_fails()
        {
            // 结账单模板的端口无人监听，外卖单模板的打印机未安装
            string closed = "127.0.0.1:" + FreePort();
            // A FreePort address with nothing listening, so the raw connection fails.
            Template("100", "2", "", closed);
            Template("300", "1", "NoSuchPrinter");
            var bill = Saved("D10006");
            var receipt = new Hashtable { { "_head", bill.head }, { "_lines", Lines(bill.body) }, { "_sks", bill.sks } };
            var handover = new Hashtable { { "_head", new Td_Ls_Jb_1 { rq = "2025-06-01 08:00:00" } }, { "_body", new List<Td_Ls_Jb_2>() }, { "_user", "收银员" }, { "_rq", "2025-06-01 08:00:00" } };
            var printer = new PrinterBLL();

            // All five print kinds must fail and report a message rather than throw.
            foreach (var result in new[] { printer.Print_Jzd(receipt), printer.Print_Gd(receipt), printer.Print_Wmd(receipt), printer.Print_Jb(handover), printer.Print_JbSpSale(handover) })
            {
                Assert.False(result.Success);
                Assert.NotEmpty(result.Message);
            }
        }

        private static List<Line> Lines(List<Td_Pos_2> body)
        {
            // Copies the bill lines into print lines and names each one after its product id, so
            // printed names do not depend on the product table.
            var lines = body.Mapper<Line, Td_Pos_2>();
            lines.ForEach(l => l.mc = "商品" + l.id_shopsp);
            return lines;
        }
    }
}
