/*
 * Tests how template items become text. Value calls GetTemplateTextValue with a fixed member and a
 * single attribute, so masking can be checked without printing. Online switches a template to a
 * generated online layout. Slip builds the input for a top-up (202) or points (207) slip, and
 * PrintSlip sends it to the matching print method; those tests then read the stub's jobs or check
 * for a PNG. The last test prints two labels through the PDF printer with a label format that has
 * no column or row count.
 */
using BLL;
using DAL;
using Model;
using Model.Enums;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace JalriMex.Tests.Pos.Print
{
    /// <summary>
    /// 模板项的取值：结账单模板文字含 "*" 时会员资料打码；在线模板（后台模板）与标签格式的打印
    /// </summary>
    public class TemplateTextTests : PrintStore
    {
        private static string Value(string field, string text, string name = "欧阳明", string phone = "13812345678", string card = "12345678")
        {
            // Defaults are an 11-digit phone and an 8-character card, so each case changes only
            // one field.
            var member = new Member { baseinfo = new Baseinfo { name = name, phone = phone, membercard = card } };
            var attr = new TemplateAttribute { Field = field, Text = text };
            // Bill number D1 with empty lines and payments leaves the member fields as the only
            // input that matters.
            return new PrinterBLL().GetTemplateTextValue(new Td_Pos_1 { dh = "D1" }, new List<Line>(), new List<Td_Pos_Sk>(), attr, member, false);
        }

        [Fact]
        public void Member_fields_are_masked_only_when_the_text_has_a_star()
        {
            // The label before the value is kept from Text, and the sample name is replaced by the
            // member's name. A star asks for masking, which here keeps the first and last
            // character.
            Assert.Equal("会员姓名:欧*明", Value("head_hy_mc", "会员姓名:李*四"));
            Assert.Equal("会员姓名:欧阳明", Value("head_hy_mc", "会员姓名:李三四"));
            // A two-character name keeps its first character and ends in a single star.
            Assert.Equal("会员姓名:张*", Value("head_hy_mc", "会员姓名:*", "张三"));
            // With a null name only the label remains.
            Assert.Equal("会员姓名:", Value("head_hy_mc", "会员姓名:李*四", null));
            // An 11-digit phone keeps 3 digits, four stars and 4 digits whatever the star count in
            // Text; a 7-digit phone prints unmasked.
            Assert.Equal("会员手机:138****5678", Value("head_hy_phone", "会员手机:1***"));
            Assert.Equal("会员手机:1381234", Value("head_hy_phone", "会员手机:1***", phone: "1381234"));
            // An 8-character card shows four stars and its last four characters; a 4-character
            // card prints as it is.
            Assert.Equal("卡号:****5678", Value("head_hy_card", "卡号:**"));
            Assert.Equal("卡号:5678", Value("head_hy_card", "卡号:**", card: "5678"));
        }

        /// <summary>
        /// 模板 id 改用在线模板 T+id：每项一行文字
        /// </summary>
        private static void Online(string id, params string[] placeholders)
        {
            // Wraps all rows in one layout entry with one text component per placeholder; ischeck
            // is false, so values print unmasked.
            string attribute = "[{\"rows\":[" + string.Join(",", placeholders.Select(p => "{\"components\":[{\"type\":\"text\",\"isShow\":true,\"ischeck\":false,\"user_label\":\"\",\"placeholder\":\"#{"
                + p + "}\",\"value\":\"\",\"valueStyle\":{\"fontSize\":\"1\",\"align\":\"left\"}}]}")) + "]}]";
            // Links the template row to T+id and then inserts that layout under the template id's
            // name.
            Sql("update ts_print_template set flag_online=1, id_online=@online where id=@id", new { id, online = "T" + id });
            Sql("insert into tb_print_template (id, name, attribute, style, nlast, rq_create) values (@online, @id, @attribute, '1', 0, '2025-01-01')", new { id, online = "T" + id, attribute });
        }

        private static Hashtable Slip(string kind, params object[] more)
        {
            var ht = new Hashtable { { "member", new Member { baseinfo = new Baseinfo { name = "欧阳明", phone = "13812345678", membercard = "12345678" } } } };
            // 202 is a top-up, with 10 + 100 + 0 = 110 after. Any other kind is a points change
            // from 10, up 5, to 15.
            if (kind == "202")
            {
                ht["dh"] = "CZ31001";
                ht["je_pre"] = "10"; ht["je_cz"] = "100"; ht["je_zs"] = "0"; ht["je_qm"] = "110";
                ht["sks"] = new List<Td_Pos_Sk> { new Td_Pos_Sk { id_pay = "cash", je = 100, flag_sk = 1 } };
            }
            else
            {
                ht["beforeVal"] = "10"; ht["jf"] = "5"; ht["afterVal"] = "15";
            }
            // more is read as key and value pairs, so it needs an even length; each pair
            // overwrites the defaults above.
            for (int i = 0; i < more.Length; i += 2)
            {
                ht[more[i]] = more[i + 1];
            }
            return ht;
        }

        private static BaseResult PrintSlip(string kind, Hashtable ht)
        {
            // 202 goes to the top-up print and every other kind to the points adjustment print.
            return kind == "202" ? new PrinterBLL().Print_Hycz(ht) : new PrinterBLL().Print_HyJfTz(ht);
        }

        [Fact]
        public void Online_points_slip_prints_without_bill_number_or_payments()
        {
            // 会员小票送到结账单模板的端口
            string port = RawPrinter();
            Template("100", "2", "", port);
            Template("207", "2", "", port);
            // Slip("207") has no dh and no sks, yet the name and a payment heading must still
            // print.
            Online("207", "hy_name", "je_zfxj_detail");

            var result = PrintSlip("207", Slip("207"));

            Assert.True(result.Success, string.Join(",", result.Message));
            string job = Job();
            Assert.Contains("会员姓名:欧阳明", job);
            Assert.Contains("付款", job);
        }

        [Theory]
        [InlineData("100")]
        [InlineData("202")]
        [InlineData("207")]
        public void Online_slip_for_a_printer_that_is_off_reports_failure(string kind)
        {
            string off = "127.0.0.1:" + FreePort();
            Template("100", "2", "", off);
            Template(kind, "2", "", off);
            // Only the bill number is in the layout; what matters is that the unreachable address
            // is reported as a failure.
            Online(kind, "dh");

            BaseResult result;
            if (kind == "100")
            {
                // Template 100 is read back from the local SQLite store and printed through the
                // online receipt path, which takes the bill head, lines and payments rather than a
                // slip table.
                var template = new Ts_Print_TemplateDAL(FlagDbType.Self_SQLite).Get(new { id = "100" }).Single();
                var ht = new Hashtable { { "_head", new Td_Pos_1 { dh = "D31001" } }, { "_lines", new List<Line>() }, { "_sks", new List<Td_Pos_Sk>() } };
                result = new PrinterOnlineBLL().Print_OnlineJzd(ht, template, false);
            }
            else
            {
                result = PrintSlip(kind, Slip(kind, "dh", "CZ31001"));
            }

            Assert.False(result.Success);
        }

        [Theory]
        [InlineData("202")]
        [InlineData("207")]
        public void Online_slip_with_image_output_writes_the_picture(string kind)
        {
            string port = RawPrinter();
            Template("100", "2", "", port);
            Template(kind, "2", "", port);
            Online(kind, "hy_name");
            string png = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CZ31001.png");
            File.Delete(png);

            // output_image "1" writes CZ31001.png, named after the dh passed in, and HasJob then
            // shows that nothing went to the printer.
            var result = PrintSlip(kind, Slip(kind, "dh", "CZ31001", "output_image", "1"));

            Assert.True(result.Success, string.Join(",", result.Message));
            Assert.True(File.Exists(png));
            File.Delete(png);
            Assert.False(HasJob());
        }

        [Fact]
        public void Label_format_without_column_or_row_count_prints_one_label_a_page()
        {
            Sql("update ts_print_config set printername='PDF' where id='400'");
            // Column_num 0 with a null Row_num is the no-count case this test covers.
            Sql("update ts_labelformat set Column_num='0', Row_num=null where id='1'");
            var items = new List<Tb_Shopsp_Query>
            {
                new Tb_Shopsp_Query { mc = "LBL31001", bm = "31001", barcode = "6901234567892", dj_ls = 3.5m },
                new Tb_Shopsp_Query { mc = "LBL31002", bm = "31002", barcode = "6901234567892", dj_ls = 4.5m }
            };

            bool printed = false;
            // Printing runs on a background thread joined with a 60-second limit, so a hang fails
            // the test instead of blocking it, and the stuck thread cannot keep the process alive.
            var print = new Thread(() => printed = new PrinterLableBLL(items).print()) { IsBackground = true };
            print.Start();

            Assert.True(print.Join(TimeSpan.FromSeconds(60)) && printed);
            // Both labels must land in the PDF that holds the first one, together with the second
            // label's price.
            string text = Pdf("LBL31001");
            Assert.Contains("LBL31002", text);
            Assert.Contains("售价 4.5", text);
        }
    }
}
