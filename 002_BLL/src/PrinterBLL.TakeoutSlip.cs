/*
 * Renders a takeout slip for one POS document, either on a printer or into a PNG image. A print
 * template's JSON attribute list decides which sections appear. Print_Wmd reads the head, item
 * lines and tender records from a Hashtable, checks a local print switch and loads template 300,
 * falling back to template 100 when 300 has no printer and flag_online is 0. It sizes fonts from
 * the paper width and repeats the whole layout Count times, building a fresh IPrinter for each
 * copy and ending it with Finish or FinishImage. Problems come back in BaseResult as Success false
 * plus a message.
 */
using BLL;
using Utility;
using System.Collections.Generic;
using System.Linq;
using Model;
using System.Data.SQLite;
using DAL;
using Model.Enums;
using System;
using System.Drawing;
using System.Web;
namespace BLL
{
    public partial class PrinterBLL : BaseBLL
    {
        /// <summary>
        /// Reads these Hashtable keys: _head, _lines, _sks, _refund, output_image, _czk_test and
        /// _title. Each guard that stops early returns a result with Success false and one message;
        /// anything thrown inside the try is caught and reported the same way.
        /// </summary>
        public BaseResult Print_Wmd(System.Collections.Hashtable ht)
        {
            BaseResult result = new BaseResult() { Success = true };
            try
            {
                // The Ts_Local row whose bm is "print" must hold exactly "1". A missing row or any
                // other value returns before the template is even looked up.
                var print_local = new Ts_LocalDAL(dbType).Get().FirstOrDefault(t => t.bm == "print");
                if (print_local?.value != "1")
                {
                    result.Success = false;
                    result.Message.Add("请先开启收款后打印小票");
                    return result;
                }
                //外卖单打印模板
                var template = new Ts_Print_TemplateDAL(dbType).Get(new { id = "300" }).FirstOrDefault();
                if (template == null)
                {
                    result.Success = false;
                    result.Message.Add("未找到外卖单打印模板");
                    return result;
                }
                // Without a _head key the head stays an empty Td_Pos_1 and both lists stay empty.
                // With it, all three values are cast with as, so a value of the wrong type becomes
                // null.
                var refund = string.Empty;
                Td_Pos_1 td_pos_1 = new Td_Pos_1();
                List<Line> Lines = new List<Line>();
                List<Td_Pos_Sk> Tender = new List<Td_Pos_Sk>();
                if (ht.ContainsKey("_head"))
                {
                    td_pos_1 = ht["_head"] as Td_Pos_1;
                    Lines = ht["_lines"] as List<Line>;
                    Tender = ht["_sks"] as List<Td_Pos_Sk>;
                }
                Log.Info($"打印外卖单, 单号:{td_pos_1.dh} ");
                // refund is later compared with "退单" exactly. That match swaps the head title and
                // keeps the sign of the total quantity.
                if (ht.ContainsKey("_refund"))
                {
                    refund = ht["_refund"].ToString();
                }
                // Only the exact string "1" switches to image output, and only "0" takes part in
                // the "no printing" check below.
                string outputImage = "0";
                if (ht.ContainsKey("output_image"))
                {
                    outputImage = ht["output_image"].ToString();
                }
                // The fallback happens before the image override. So image output can also use
                // template 100's layout.
                if (string.IsNullOrEmpty(template.PrintName) && template.flag_online == 0)
                {
                    template = new Ts_Print_TemplateDAL(dbType).Get(new { id = "100" }).FirstOrDefault();
                }

                // Forcing Style to "1" lets the Style check below pass. PrintName becomes a file
                // path of the form BaseDirectory\dh.png, and PrinterFactory receives that path in
                // place of a printer name.
                if (outputImage == "1")
                {
                    template.Style = "1";
                    template.PrintName = AppDomain.CurrentDomain.BaseDirectory + "\\" + td_pos_1.dh + ".png";
                }
                // Style "0" means the template is set not to print. This only stops the call when
                // image output was not requested.
                if (template.Style == "0" && outputImage == "0")
                {
                    result.Success = false;
                    result.Message.Add("设置的打印方式为不打印");
                    return result;
                }

                var payms = new Tb_PayBLL().Get();
                var sharestore = this.mc_shop;
                var jbr = new Tb_UserBLL().GetItem(new { id = td_pos_1.id_jbr });
                // hy feeds the member row, which prints "无" when no member is found.
                var hy = new MemberBLL().GetItem(td_pos_1.id_hy);
                bool testdayin = false;
                // Only the presence of _czk_test matters, not its value. In test mode head1 prints
                // the template text instead of the shop name, and the stored-value balance line
                // can print without a stored-value tender.
                if (ht.ContainsKey("_czk_test")) testdayin = true;
                Td_Ls_Dd_Wm ws = null;
                // For platform orders the head is looked up again by dh in the Zip database. Any
                // exception from that lookup is swallowed, so printing carries on.
                if (IsTakeoutPlatform(td_pos_1.bm_djlx_origin))
                {
                    try
                    {
                        Td_Pos_1DAL td_Pos_1DAL = new Td_Pos_1DAL(FlagDbType.Zip);
                        td_Pos_1DAL.GetItem(new { dh = td_pos_1.dh });
                    }
                    catch { }
                }
                if (ht.ContainsKey("_title"))
                {
                    var printTitle = ht["_title"].ToString();
                }
                // czkid is the id of the first pay method whose flag_type is 储值. The balance is
                // the rounded sum of je_ye over matching tenders; for example, tenders with je_ye
                // 30.5 and 20 give 50.5.
                var czkid = payms.FirstOrDefault(t => t.flag_type == (int)PayFlagType.储值)?.id;
                List<Td_Pos_Sk> czks = Tender.Where(t => t.id_pay == czkid).ToList();
                decimal czkye = 0;
                bool hasczke = false;
                if (czks != null && czks.Count > 0)
                {
                    czkye = DecimalExtension.Digit(czks.Sum(t => t.je_ye), je_print_digit);
                    hasczke = true;
                }
                // The check runs after the image override, so image output always reaches this
                // point with a file path set.
                string PrintName = template.PrintName;
                if (string.IsNullOrEmpty(PrintName))
                {
                    result.Success = false;
                    result.Message.Add("外卖单未设置打印机");
                    return result;
                }
                // Size 58 maps to Width58 and 76 to Width76. Any other value, 0 included, maps to
                // Width80.
                PaperWidth pw = template.Size == 58 ? PaperWidth.Width58 : (template.Size == 76 ? PaperWidth.Width76 : PaperWidth.Width80);
                // Later sections look attributes up by Field, and the first match wins when a
                // Field repeats. A null Attribute makes the deserializer throw, and the outer
                // catch reports that.
                List<TemplateAttribute> attrbs = JsonConvert.DeserializeObject<List<TemplateAttribute>>(template?.Attribute);
                // Body font follows paper size: 9 for 58, 11 for 76, and 12 for anything else.
                int Fontsize = 9;
                if (template.Size == 58)
                {
                    Fontsize = 9;
                }
                else if (template.Size == 76)
                {
                    Fontsize = 11;
                }
                else
                {
                    Fontsize = 12;
                }
                int titleFont = 20;
                if (template.Size == 58)
                {
                    titleFont = 16;
                }
                // A Count that parses to 0 or fails to parse becomes 1 copy. A Count of 2 prints
                // the whole slip twice.
                int.TryParse(template?.Count.ToString(), out int tcount);
                if (tcount == 0)
                {
                    tcount = 1;
                }
                // Sleep is given in seconds and becomes milliseconds, so 3 becomes 3000. The pause
                // only runs before the second and later copies.
                int.TryParse(template?.Sleep.ToString(), out int sleep);
                if (sleep > 0)
                {
                    sleep = 1000 * sleep;
                }
                // blank is the number of dot rows added after the footer of each copy.
                int.TryParse(template?.Blank.ToString(), out int blank);
                for (int index = 0; index < tcount; index++)
                {
                    if (index > 0)
                    {
                        System.Threading.Thread.Sleep(sleep);
                    }
                    // A new printer per copy means each copy is finished on its own. Work done by
                    // an earlier copy stays done even if a later one throws.
                    IPrinter printer = new PrinterFactory().GetPrinter(PrintName, pw);
                    TemplateAttribute head = attrbs.FirstOrDefault(t => t.Field == "headpic");
                    if (head != null && !string.IsNullOrEmpty(head.Text))
                    {
                        // The picture is stored in Text as a URL-token-encoded string and is
                        // decoded to bytes before being turned into an image. Across all template
                        // rows, textalign "1" centres the row and any other value left-aligns it.
                        Image img = ConvertUtil.ToImage(HttpServerUtility.UrlTokenDecode(head.Text));
                        printer.NewRow();
                        printer.PrintImage(img, head.textalign == "1" ? StringAlignment.Center : StringAlignment.Near, head.Width, head.Height);
                    }
                    TemplateAttribute attribute = attrbs.FirstOrDefault(t => t.Field == "head");
                    if (!string.IsNullOrEmpty(attribute?.Text))
                    {
                        printer.NewRow();
                        string tps = string.Empty;
                        // When ws has a thirdSn, the template head text is replaced by the
                        // platform name, "#", the thirdSn and a fixed suffix.
                        if (ws?.thirdSn != null)
                        {
                            tps = (GetTakeoutName(td_pos_1.bm_djlx_origin)) + "#" + ws.thirdSn + "外卖";
                            printer.PrintText(tps ?? "", attribute.FontSize,
                  attribute.textalign == "1" ? StringAlignment.Center : StringAlignment.Near);

                        }
                        else
                        {
                            // This writes the refund title into the attribute object itself. Later
                            // copies in the loop reuse that same object.
                            if (refund == "退单")
                            {
                                attribute.Text = "退单外卖单";
                            }
                            printer.PrintText(attribute.Text ?? "", attribute.FontSize,
                                    attribute.textalign == "1" ? StringAlignment.Center : StringAlignment.Near);

                        }




                    }
                    TemplateAttribute head1 = attrbs.FirstOrDefault(t => t.Field == "head1");
                    if (!string.IsNullOrEmpty(head1?.Text))
                    {
                        printer.NewRow();
                        // The template text only decides whether the row appears. Outside test
                        // mode the row shows this.shop.mc instead.
                        printer.PrintText((testdayin ? head1?.Text : this.shop.mc) ?? "", head1.FontSize,
                            head1.textalign == "1" ? StringAlignment.Center : StringAlignment.Near);
                    }
                    TemplateAttribute head2 = attrbs.FirstOrDefault(t => t.Field == "head2");
                    if (!string.IsNullOrEmpty(head2?.Text))
                    {
                        printer.NewRow();
                        printer.PrintText(head2.Text ?? "", head2.FontSize,
                            head2.textalign == "1" ? StringAlignment.Center : StringAlignment.Near);
                    }
                    TemplateAttribute head3 = attrbs.FirstOrDefault(t => t.Field == "head3");
                    if (!string.IsNullOrEmpty(head3?.Text))
                    {
                        printer.NewRow();
                        printer.PrintText(head3.Text ?? "", head3.FontSize,
                            head3.textalign == "1" ? StringAlignment.Center : StringAlignment.Near);
                    }
                    // Without ws, each header row is controlled only by whether an attribute with
                    // that Field exists; its Text is ignored.
                    if (ws == null)
                    {
                        if (attrbs.FirstOrDefault(t => t.Field == "paihao") != null)
                        {
                            printer.NewRow();
                            string paidan = "牌号:";
                            if (string.IsNullOrEmpty(td_pos_1.paihao))
                            {
                                paidan = "";
                            }
                            // The prefix is dropped when paihao is empty, which leaves a blank
                            // title row.
                            printer.PrintText((paidan) + td_pos_1.paihao, titleFont);
                        }
                        if (attrbs.FirstOrDefault(t => t.Field == "flag_type") != null)
                        {
                            // No NewRow precedes this, so the label is right-aligned on the same
                            // row as paihao. Any flag_type other than 堂食 prints 外卖.
                            printer.PrintText(td_pos_1.flag_type == (int)FlagTypes.堂食 ? "堂食" : (td_pos_1.flag_type == (int)FlagTypes.外卖 ? "外卖" : "外卖"), titleFont,
                    StringAlignment.Far);
                        }
                        if (attrbs.FirstOrDefault(t => t.Field == "dh") != null)
                        {
                            printer.NewRow();
                            // The first four characters of dh are dropped: "ABCD0012" prints as
                            // "0012". A dh shorter than four characters throws, and the outer
                            // catch reports it.
                            printer.PrintText($"单号：{td_pos_1.dh.Substring(4)}", Fontsize, StringAlignment.Near);
                        }
                        if (attrbs.FirstOrDefault(t => t.Field == "mc_jbr") != null)
                        {
                            printer.NewRow();
                            // The name comes from the logged-in user in LogonModel, not from the
                            // document.
                            printer.PrintText($"收银员：{LogonModel.user?.name}", Fontsize, StringAlignment.Near);
                        }
                        if (attrbs.FirstOrDefault(t => t.Field == "rq") != null)
                        {
                            printer.NewRow();
                            printer.PrintText($"时间：{td_pos_1.rq}", Fontsize, StringAlignment.Near);
                        }
                        if (attrbs.FirstOrDefault(t => t.Field == "hy") != null)
                        {
                            printer.NewRow();
                            printer.PrintText($"会员：{hy?.name ?? "无"}", Fontsize, StringAlignment.Near);
                        }
                        // An empty bz prints as "无".
                        var bz = string.IsNullOrEmpty(td_pos_1?.bz) ? "无" : td_pos_1.bz;
                        if (attrbs.FirstOrDefault(t => t.Field == "head_bz") != null && ws == null)
                        {
                            printer.NewRow();
                            printer.PrintText($"整单备注：{bz}", Fontsize, StringAlignment.Near);
                        }
                        printer.NewRow();
                        printer.PrintLine(9);
                    }
                    else
                    {
                        // Platform orders show extOrderNo and the time in place of the
                        // configurable header rows.
                        printer.NewRow();
                        printer.PrintText($"单号：{ws.extOrderNo}", Fontsize, StringAlignment.Near);
                        printer.NewRow();
                        printer.PrintText($"时间：{td_pos_1.rq}", Fontsize, StringAlignment.Near);
                        printer.NewRow();
                    }
                    printer.NewRow();
                    // The three header cells use the same float pairs as the item rows below (0.5;
                    // 0.3 from 0.5; 0.2 from 0.8), so the columns line up.
                    printer.PrintText("商品", Fontsize, StringAlignment.Near, 0.5f);
                    printer.PrintText("数量", Fontsize, StringAlignment.Far, 0.3f, 0.5f);
                    printer.PrintText("金额", Fontsize, StringAlignment.Far, 0.2f, 0.8f);
                    printer.NewRow();
                    printer.PrintLine(9);
                    foreach (var item in Lines)
                    {
                        // An unnamed line borrows bz as its name and clears bz so the note is not
                        // printed a second time. This changes the caller's line object, so later
                        // copies see the already-moved name.
                        if (string.IsNullOrEmpty(item.mc))
                        {
                            item.mc = item.bz;
                            item.bz = null;
                        }
                        printer.NewRow();
                        printer.PrintText(item.mc, Fontsize, StringAlignment.Near, 0.5f);
                        // Quantity is rounded and shown as "0.###". Non-platform orders add "/"
                        // and a unit cut to two characters, or "份" when gg is null; for example,
                        // sl 2 with gg "大杯装" prints "2/大杯".
                        printer.PrintText($"{DecimalExtension.Digit(item.sl, sl_print_digit).ToString("0.###")}{(!IsTakeoutPlatform(td_pos_1.bm_djlx_origin) ? "/" + (item.gg?.Length > 2 ? item.gg?.Substring(0, 2) : item.gg ?? "份") : "")}", Fontsize, StringAlignment.Far, 0.3f, 0.5f);
                        printer.PrintText($"{DecimalExtension.Digit(item.je_ys, je_print_digit)}", Fontsize, StringAlignment.Far, 0.2f, 0.8f);
                        // A null taocan is replaced by an empty string, which deserializes to
                        // null, so plain items skip the set-meal rows.
                        var taocan = JsonConvert.DeserializeObject<List<MealItem>>(item.taocan ?? "");
                        if (taocan != null)
                        {
                            foreach (var meal in taocan)
                            {
                                printer.NewRow();
                                string tastes = string.Empty;
                                if (meal.taste != null && meal.taste.kw != null)
                                {
                                    tastes = string.Join(";", meal.taste?.kw?.Select(t => t.app).ToArray());
                                }
                                // Each set-meal row reads name*quantity, followed by ",tastes"
                                // when tastes exist. For example, name Fries, quantity 1 and
                                // tastes "salt;pepper" give "Fries*1,salt;pepper".
                                printer.PrintText(string.Format("{0}*{1}{2}{3}", meal.name, DecimalExtension.Digit(meal.sl, sl_print_digit), string.IsNullOrEmpty(tastes) ? "" : ",", tastes), Fontsize);
                            }
                        }
                        // Any attribute whose Field contains "body_bz" turns on the per-item note.
                        // The note is item.bz in parentheses and is skipped when empty.
                        if (attrbs.FirstOrDefault(t => !string.IsNullOrEmpty(t.Field) && t.Field.Contains("body_bz")) != null)
                        {
                            var attrstr = new System.Text.StringBuilder();
                            var body_bz = new System.Text.StringBuilder();
                            body_bz.Append(item.bz);
                            if (attrstr.Length > 0)
                            {
                                attrstr.Remove(0, 1);
                            }
                            if (!string.IsNullOrEmpty(attrstr.ToString()))
                            {
                                printer.NewRow();
                                printer.PrintText($"({attrstr.ToString()})", Fontsize);
                            }
                            if (!string.IsNullOrEmpty(body_bz.ToString()))
                            {
                                printer.NewRow();
                                printer.PrintText($"({body_bz.ToString()})", Fontsize);
                            }
                        }
                    }
                    printer.NewRow();
                    printer.PrintLine(9);
                    printer.NewRow();
                    if (ws != null)
                    {
                        // Each entry in ws.discounts prints on its own row in brackets.
                        foreach (var part in ws.discounts)
                        {
                            printer.NewRow();
                            printer.PrintText($"[{part}]", Fontsize, StringAlignment.Near);
                        }
                        printer.NewRow();
                        printer.PrintLine(9);
                        printer.NewRow();
                    }
                    // Refund slips keep the sign of the summed quantity; other slips print its
                    // absolute value. A sum of -3 prints as -3 on a refund and as 3 otherwise.
                    if (refund == "退单")
                    {
                        printer.PrintText($"合计数量 {DecimalExtension.Digit(Lines.Sum(t => t.sl), sl_print_digit)}", Fontsize);
                    }
                    else
                    {
                        printer.PrintText($"合计数量 {Math.Abs(DecimalExtension.Digit(Lines.Sum(t => t.sl), sl_print_digit))}", Fontsize);
                    }
                    // No NewRow precedes this, so the total amount is right-aligned on the
                    // quantity row.
                    printer.PrintText($"合计金额 {DecimalExtension.Digit(td_pos_1.je_mxtotal, je_print_digit)}", Fontsize, StringAlignment.Far);
                    // je_yh_total minus je_yhzd is shown as the whole-order discount. With
                    // je_yh_total 10 and je_yhzd 4 the slip shows 6, then 4, then 10, and each row
                    // appears only when its amount is positive.
                    if ((td_pos_1.je_yh_total - td_pos_1.je_yhzd) > 0)
                    {
                        printer.NewRow();
                        printer.PrintText($"整单打折 {DecimalExtension.Digit(td_pos_1.je_yh_total - td_pos_1.je_yhzd, je_print_digit)}", Fontsize);
                    }
                    if (td_pos_1.je_yhzd > 0)
                    {
                        printer.NewRow();
                        printer.PrintText($"整单优惠 {DecimalExtension.Digit(td_pos_1.je_yhzd, je_print_digit)}", Fontsize);
                    }
                    if (td_pos_1.je_yh_total > 0)
                    {
                        printer.NewRow();
                        printer.PrintText($"优惠总额 {DecimalExtension.Digit(td_pos_1.je_yh_total, je_print_digit)}", Fontsize);
                    }
                    printer.NewRow();
                    printer.PrintText($"应付金额 {DecimalExtension.Digit(td_pos_1.je_ys, je_print_digit)}", Fontsize);
                    printer.NewRow();
                    printer.PrintLine(9);
                    printer.NewRow();
                    // Platform orders print the payment and delivery blocks in head1's font size;
                    // local orders use the body size.
                    int wmFontsize = Fontsize;
                    if (ws != null)
                    {
                        wmFontsize = head1.FontSize;
                        // Platform orders print one line: the sum of every tender's je, rounded to
                        // 2 places.
                        printer.PrintText($"付款 {DecimalExtension.Digit(Tender.Sum(t => t.je), 2)}", wmFontsize);
                        printer.NewRow();
                    }
                    else
                    {
                        printer.PrintText($"付款", Fontsize);
                        printer.NewRow();
                        // Only tenders with flag_sk 1 are listed. Each is right-aligned under the
                        // name of its pay method, and change follows only when je_zh is positive.
                        foreach (var item in Tender.Where(t => t.flag_sk == 1))
                        {
                            printer.PrintText($"{payms.FirstOrDefault(t => t.id == item.id_pay).mc} {DecimalExtension.Digit(item.je, 2)}", Fontsize,
                            StringAlignment.Far);
                            printer.NewRow();
                        }
                        if (td_pos_1.je_zh > 0)
                        {
                            printer.NewRow();
                            printer.PrintText($"找零 {DecimalExtension.Digit(td_pos_1.je_zh, je_print_digit)}", Fontsize,
                            StringAlignment.Far);
                        }
                    }
                    TemplateAttribute czkyeAttr = attrbs.FirstOrDefault(t => t.Field == "hy_czkye");
                    // This row needs both the hy_czkye attribute and at least one stored-value
                    // tender.
                    if (czkyeAttr != null && hasczke)
                    {
                        printer.NewRow();
                        printer.PrintText($"储值卡余额：{DecimalExtension.Digit(czkye, je_print_digit)}", Fontsize,
                        StringAlignment.Near);
                    }
                    // In test mode the balance row prints even without a stored-value tender,
                    // showing 0 in that case.
                    if (testdayin && czkyeAttr != null)
                    {
                        printer.NewRow();
                        printer.PrintText($"储值卡余额：{DecimalExtension.Digit(czkye, je_print_digit)}", Fontsize,
                        StringAlignment.Near);
                    }
                    printer.NewRow();
                    printer.PrintLine(9);
                    if (ws != null)
                    {
                        printer.NewRow();
                        // The delivery block prints shr and shr_address unconditionally. Phone and
                        // send time print only when present.
                        printer.PrintText(ws.shr, wmFontsize, StringAlignment.Near);
                        printer.NewRow();
                        printer.PrintText(ws.shr_address, wmFontsize, StringAlignment.Near);
                        if (!string.IsNullOrEmpty(ws.shr_phone))
                        {
                            printer.NewRow();
                            printer.PrintText(ws.shr_phone ?? "", wmFontsize, StringAlignment.Near);
                        }
                        if (!string.IsNullOrEmpty(ws.sendTime))
                        {
                            printer.NewRow();
                            // An unparsable sendTime leaves del at DateTime.MinValue, which prints
                            // as 00:00:00.
                            DateTime.TryParse(ws.sendTime, out DateTime del);
                            printer.PrintText($"{del.ToString("HH:mm:ss")}送达", wmFontsize, StringAlignment.Near);
                        }
                        // userNote is split on commas, and each part prints on its own row.
                        foreach (string note in ws.userNote.Split(','))
                        {
                            printer.NewRow();
                            printer.PrintText($"{note}", wmFontsize, StringAlignment.Near);
                        }
                    }
                    else
                    {
                        // Local orders end with up to three footer rows and a footer picture,
                        // using the same rules as the header rows and header picture.
                        TemplateAttribute foot1 = attrbs.FirstOrDefault(t => t.Field == "foot1");
                        if (!string.IsNullOrEmpty(foot1?.Text))
                        {
                            printer.NewRow();
                            printer.PrintText(foot1.Text ?? "", foot1.FontSize,
                                foot1.textalign == "1" ? StringAlignment.Center : StringAlignment.Near);
                        }
                        TemplateAttribute foot2 = attrbs.FirstOrDefault(t => t.Field == "foot2");
                        if (!string.IsNullOrEmpty(foot2?.Text))
                        {
                            printer.NewRow();
                            printer.PrintText(foot2.Text ?? "", foot2.FontSize,
                                foot2.textalign == "1" ? StringAlignment.Center : StringAlignment.Near);
                        }
                        TemplateAttribute foot3 = attrbs.FirstOrDefault(t => t.Field == "foot3");
                        if (!string.IsNullOrEmpty(foot3?.Text))
                        {
                            printer.NewRow();
                            printer.PrintText(foot3.Text ?? "", foot3.FontSize,
                                foot3.textalign == "1" ? StringAlignment.Center : StringAlignment.Near);
                        }
                        TemplateAttribute footpic = attrbs.FirstOrDefault(t => t.Field == "footpic");
                        if (footpic != null && !string.IsNullOrEmpty(footpic.Text))
                        {
                            Image img = ConvertUtil.ToImage(HttpServerUtility.UrlTokenDecode(footpic.Text));

                            printer.NewRow();
                            printer.PrintImage(img, footpic.textalign == "1" ? StringAlignment.Center : StringAlignment.Near, footpic.Width, footpic.Height);
                        }
                        printer.NewRow();
                    }
                    // Each extra row holds a single dot at size 9.
                    if (blank > 0)
                    {
                        for (int i = 0; i < blank; i++)
                        {
                            printer.NewRow();
                            printer.PrintText(".", 9);
                        }
                    }
                    // Image output is finished under dh. Any other output goes through Finish on
                    // the printer built for this copy.
                    if (outputImage == "1")
                    {
                        printer.FinishImage(td_pos_1.dh);
                    }
                    else
                    {
                        printer.Finish();
                    }
                }
                // Success is set only after every copy has been finished.
                result.Success = true;
            }
            catch (Exception ex)
            {
                // Copies finished before the exception stay printed. The message and the log
                // record the failure.
                result.Success = false;
                result.Message.Add(ex.Message);
                Log.Error(ex);
            }
            return result;
        }
    }

}
