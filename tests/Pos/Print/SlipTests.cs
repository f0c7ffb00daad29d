/*
 * Covers member slips, handover lists and labels. Top-up and points slips go through the raw stub,
 * with templates 100 and 202 on the same port. The handover tests give Print_Jb hand-built head
 * and body rows and read the amounts back from the job text. Labels go through the PDF driver
 * printer. The online template test stores a JSON layout in tb_print_template and links template
 * 202 to it, so the placeholders in that layout decide what is printed.
 */
using BLL;
using Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace JalriMex.Tests.Pos.Print
{
    /// <summary>
    /// 会员小票、交班单、在线模板、标签
    /// </summary>
    public class SlipTests : PrintStore
    {
        private static Hashtable TopUp()
        {
            // Amounts are strings: 10 before, 100 topped up, 20 given and 130 after, since 10 +
            // 100 + 20 = 130. The single cash payment of 100 becomes the payment line.
            return new Hashtable
            {
                { "member", new Member { baseinfo = new Baseinfo { name = "欧阳明", phone = "13812345678", membercard = "12345678", zk = 0.9m } } },
                { "dh", "CZ20001" }, { "je_pre", "10" }, { "je_cz", "100" }, { "je_zs", "20" }, { "je_qm", "130" },
                { "sks", new List<Td_Pos_Sk> { new Td_Pos_Sk { id_pay = "cash", je = 100, flag_sk = 1 } } }
            };
        }

        [Fact]
        public void Member_top_up_slip_masks_name_phone_and_card()
        {
            // 会员小票送到默认的无驱端口：结账单模板的 Param
            string port = RawPrinter();
            // Template 202 needs a raw style of its own to print at all; both rows carry the port,
            // so the job lands on the stub.
            Template("100", "2", "", port);
            Template("202", "2", "", port);

            var result = new PrinterBLL().Print_Hycz(TopUp());

            Assert.True(result.Success, string.Join(",", result.Message));
            string text = Job();
            Assert.Contains("会员充值单", text);
            Assert.Contains("单号：CZ20001", text);
            // Masking keeps the first and last character of the name, the first three and last
            // four digits of the phone and the last four characters of the card.
            Assert.Contains("会员姓名：欧*明", text);
            Assert.Contains("会员电话：138****5678", text);
            Assert.Contains("会员卡号：****5678", text);
            Assert.Contains("充值后余额：130", text);
            Assert.Contains("现金:100", text);
        }

        [Fact]
        public void Member_top_up_slip_prints_for_a_member_without_a_name()
        {
            string port = RawPrinter();
            Template("100", "2", "", port);
            Template("202", "2", "", port);
            var ht = TopUp();
            ((Member)ht["member"]).baseinfo.name = null;

            var result = new PrinterBLL().Print_Hycz(ht);

            Assert.True(result.Success, string.Join(",", result.Message));
            Assert.Contains("会员电话：138****5678", Job());
        }

        [Fact]
        public void Member_top_up_slip_as_image_needs_no_template()
        {
            // With no 202 row the slip can still render as an image, written as a PNG named after
            // bill number CZ20001.
            Sql("delete from ts_print_template where id='202'");
            var ht = TopUp();
            ht["output_image"] = "1";
            string png = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CZ20001.png");
            File.Delete(png);

            var result = new PrinterBLL().Print_Hycz(ht);

            Assert.True(result.Success, string.Join(",", result.Message));
            Assert.True(File.Exists(png));
            File.Delete(png);
        }

        [Fact]
        public void Member_gift_slip_shows_the_cash_paid()
        {
            Template("100", "2", "", RawPrinter());
            // 50 is paid against 30 due, so the change is 50 − 30 = 20. The payment list is empty,
            // so the cash line comes from je_ss.
            var head = new Td_Pos_1 { dh = "ZS20001", je_yhzd = 5, je_ys_mxtotal = 35, je_ys = 30, je_ss = 50, je_zh = 20 };
            var lines = new List<Line> { new Line { mc = "赠品", sl = 1, je = 30 } };

            var result = new PrinterBLL().Print_HyczZs(new Hashtable { { "_head", head }, { "_lines", lines }, { "_sks", new List<Td_Pos_Sk>() } });

            Assert.True(result.Success, string.Join(",", result.Message));
            string text = Job();
            Assert.Contains("现金：50", text);
            Assert.Contains("找零：20", text);
        }

        [Fact]
        public void Member_slip_with_style_0_is_not_printed()
        {
            // Only template 202 is set to style 0, and that alone must stop the slip.
            Template("202", "0", "", RawPrinter());

            var result = new PrinterBLL().Print_Hycz(TopUp());

            Assert.False(result.Success);
            Assert.False(HasJob());
        }

        [Fact]
        public void Online_template_prints_its_components()
        {
            string port = RawPrinter();
            Template("100", "2", "", port);
            Template("202", "2", "", port);
            // flag_online together with id_online makes template 202 print from the row T202
            // inserted below.
            Sql("update ts_print_template set flag_online=1, id_online='T202' where id='202'");
            // Builds one layout entry with one row holding one text component. The placeholder
            // names the value as #{name}, ischeck asks for the masked form and size is the font
            // size.
            string text(string placeholder, string value = "", bool ischeck = false, string size = "1") =>
                "{\"rows\":[{\"components\":[{\"type\":\"text\",\"isShow\":true,\"ischeck\":" + (ischeck ? "true" : "false") + ",\"user_label\":\"\",\"placeholder\":\"#{" + placeholder
                + "}\",\"value\":\"" + value + "\",\"valueStyle\":{\"fontSize\":\"" + size + "\",\"align\":\"left\"}}]}]}";
            // hy_name appears twice, once masked and once plain, so the job must hold both forms;
            // the title uses size 3.
            string attribute = "[" + string.Join(",", text("title", "储值充值凭证", size: "3"), text("dh"), text("hy_name", ischeck: true), text("hy_name"), text("je_qm_czh_czk"), text("je_zfxj_detail")) + "]";
            Sql("insert into tb_print_template (id, name, attribute, style, nlast, rq_create) values ('T202', '充值', @attribute, '1', 0, '2025-01-01')", new { attribute });

            var result = new PrinterBLL().Print_Hycz(TopUp());

            Assert.True(result.Success, string.Join(",", result.Message));
            string job = Job();
            Assert.Contains("储值充值凭证", job);
            // In the online layout the bill number prints under its own label with a plain colon.
            Assert.Contains("订单号:CZ20001", job);
            Assert.Contains("会员姓名:欧*明", job);
            Assert.Contains("会员姓名:欧阳明", job);
            Assert.Contains("充值后余额:130", job);
            Assert.Contains("现金:100", job);
        }

        [Fact]
        public void Handover_slip_lists_takings_and_hides_cash_when_asked()
        {
            Template("100", "2", "", RawPrinter());
            // jb_noshow_je set to 1 shows the sales amount and the cash line as ***, while the
            // card line keeps its 100.
            Sql("insert into ts_parm_pos (id_masteruser, id, parmcode, parmvalue) values ('m', 'p1', 'jb_noshow_je', '1')");
            var ht = new Hashtable
            {
                { "_head", new Td_Ls_Jb_1 { rq = "2025-06-01 08:00:00", rq_create = "2025-06-01 20:00:00", sl_sum = 12, je_xs = 300, bs_xs = 5, je_cl = 2, je_backup = 100 } },
                { "_body", new List<Td_Ls_Jb_2> { new Td_Ls_Jb_2 { id_pay = "cash", flag_type = 1, je = 200, bs = 3 }, new Td_Ls_Jb_2 { id_pay = "czk", flag_type = 1, je = 100, bs = 2 } } }
            };

            var result = new PrinterBLL().Print_Jb(ht);

            Assert.True(result.Success, string.Join(",", result.Message));
            string text = Job();
            Assert.Contains("收银交班清单", text);
            Assert.Contains("门店:一号店", text);
            Assert.Contains("销售金额:*** 笔数:5", text);
            Assert.Contains("现金:***", text);
            Assert.Contains("储值卡:100", text);
            // je_backup is set on the head, but the backup amount line must not appear.
            Assert.DoesNotContain("备用金", text);
        }

        [Fact]
        public void Handover_top_up_total_is_net_of_every_card_return()
        {
            Template("100", "2", "", RawPrinter());
            // Adds a pay method so a return row can name one other than cash.
            Sql("insert into tb_pay (id, mc, flag_type) values ('wx', '微信', 5)");
            var ht = new Hashtable
            {
                { "_head", new Td_Ls_Jb_1 { rq = "2025-06-01 08:00:00", rq_create = "2025-06-01 20:00:00" } },
                { "_body", new List<Td_Ls_Jb_2> { new Td_Ls_Jb_2 { id_pay = "wx", flag_type = 3, je = 200, bs = 2 },
                    new Td_Ls_Jb_2 { id_pay = "cash", flag_type = 7, je = -50, bs = 1 }, new Td_Ls_Jb_2 { id_pay = "wx", flag_type = 7, je = -20, bs = 1 } } }
            };

            // The two flag_type 7 rows are summed across pay methods: −50 + −20 = −70 in 2 slips.
            // The top-up total is then 200 − 70 = 130.
            var result = new PrinterBLL().Print_Jb(ht);

            Assert.True(result.Success, string.Join(",", result.Message));
            string text = Job();
            Assert.Contains("退卡金额:-70 笔数:2", text);
            Assert.Contains("充值总额:130", text);
        }

        [Fact]
        public void Labels_print_name_and_price_through_the_driver()
        {
            // Points config row 400 at the PDF printer so Pdf can read the label output.
            Sql("update ts_print_config set printername='PDF' where id='400'");
            var items = new List<Tb_Shopsp_Query> { new Tb_Shopsp_Query { mc = "LBL30001", bm = "30001", barcode = "6901234567892", dj_ls = 3.5m } };

            // print returns a bool, not a result object; the product name is the marker used to
            // find the PDF.
            Assert.True(new PrinterLableBLL(items).print());

            string text = Pdf("LBL30001");
            Assert.Contains("售价 3.5", text);
        }
    }
}
