/*
 * Builds a sales-style receipt from the data passed in a Hashtable and prints it locally, laid out
 * by a stored print template. The template of kind 2 is looked up first: if it is flagged online,
 * the whole job goes to PrinterOnlineBLL; otherwise it falls back to the kind 1 template and then
 * checks the print style, the printer name and the receipt print config. It then reads the
 * options, picks the paper width and parses the template's layout JSON, or a built-in layout when
 * the template has none. Each copy is rendered in four passes over that layout (head, detail,
 * total, foot) on a fresh printer object from PrinterFactory. The only state it uses beyond its
 * arguments is inherited: dbType, mc_shop and the digit settings sl_print_digit and
 * je_print_digit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Model;
using DAL;
using System.Drawing.Printing;
using System.Drawing;
using System.Linq;
using Utility;
using System.Threading;

namespace BLL
{
    public partial class PrinterBLL : BaseBLL
    {
        /// <summary>
        /// Reads the keys "type", "title", "_title", "_head", "_lines", "_dd_1" and "_member" from
        /// ht. It returns a BaseResult that is false with a message on each refusal below. Any
        /// exception thrown while printing is caught and reported the same way, so callers only
        /// need to check Success and Message.
        /// </summary>
        public BaseResult Print_Gd(Hashtable ht)
        {
            // Success starts true, and each guard below sets it to false before returning early.
            BaseResult result = new BaseResult { Success = true };
            try
            {
                // The PrintDocument is created only to read the system default printer name;
                // nothing is printed through it.
                PrintDocument prtdoc = new PrintDocument();
                string default_printname = prtdoc.PrinterSettings.PrinterName;
                Ts_Print_TemplateDAL templateDAL = new Ts_Print_TemplateDAL(dbType);
                // Kind 2 is the template tried first. FirstOrDefault gives null when no row
                // matches, which the checks below allow for.
                Ts_Print_Template sheet = templateDAL.Get(new { id_kind = 2 }).FirstOrDefault();

                // An online template hands the whole job to Print_OnlineJzd, and its result is
                // returned as is. _title is blanked first so the online printer gets an empty
                // title. None of the local checks or rendering below run in that case.
                if (sheet != null && sheet?.flag_online==1)
                {
                    ht["_title"] = "";
                    PrinterOnlineBLL bLL = new PrinterOnlineBLL();
                    return bLL.Print_OnlineJzd(ht, sheet);
                }

                // Falls back to the kind 1 template. sheet can still be null here, and the
                // null-conditional reads below then give the defaults: 58 mm paper, the built-in
                // layout and one copy.
                if (sheet==null)
                {
                    sheet = templateDAL.Get(new { id_kind = 1 }).FirstOrDefault();
                }


                // Style "0" is the "do not print" setting named in the message, so the method
                // stops before any printer or data lookup.
                if (sheet != null && sheet.Style == "0")
                {
                    result.Success = false;
                    result.Message.Add("设置的打印方式为不打印");
                    return result;
                }

                // Style "2" may go on without a named printer. Any other style needs one: the
                // default printer or the template's own.
                if (string.IsNullOrEmpty(default_printname) && string.IsNullOrEmpty(sheet?.PrintName) && sheet?.Style != "2")
                {
                    result.Success = false;
                    result.Message.Add("未设置打印机");
                    return result;
                }

                Ts_LocalDAL localDAL = new Ts_LocalDAL(dbType);
                string printPreview = localDAL.Get().FirstOrDefault(t => t.bm == "print")?.value;
                // ticket_type stays empty when "type" is absent.
                string ticket_type = "";
                if (ht.ContainsKey("type"))
                {
                    ticket_type = ht["type"].ToString();
                }
                string title = string.Empty;
                if (ht.ContainsKey("title"))
                {
                    title = ht["title"].ToString();
                }
                // "_title" is checked after "title", so when both keys are present "_title" wins,
                // even when it is empty. An empty title leaves the template's own head_title value
                // in place.
                if (ht.ContainsKey("_title"))
                {
                    title = ht["_title"].ToString();
                }
                Ts_Print_ConfigBLL print_configBLL = new Ts_Print_ConfigBLL();
                // The receipt print config row with id "100" must exist, or the method refuses
                // with "请先进行小票打印设置" and logs the same text.
                Ts_Print_Config print_config = print_configBLL.Get(new { id = "100" }).FirstOrDefault();
                if (print_config == null)
                {
                    result.Success = false;
                    result.Message.Add("请先进行小票打印设置");
                    Log.Info("请先进行小票打印设置");
                    return result;
                }
                if (sheet != null && sheet.Style == "0")
                {
                    result.Success = false;
                    result.Message.Add("设置的打印方式为不打印");
                    Log.Info("设置的打印方式为不打印");
                    return result;
                }
                // head starts as an empty Td_Pos_1 and lines as an empty list, so the reads below
                // still work when "_head" is not passed.
                Td_Pos_1 head = new Td_Pos_1();
                List<Line> lines = new List<Line>();
                Td_Ls_Dd_1 ls_dd_1 = null;
                bool isBuda = false;
                if (ht.ContainsKey("_head"))
                {
                    // "_lines" is read only together with "_head"; a "_lines" entry without
                    // "_head" is ignored.
                    head = ht["_head"] as Td_Pos_1;
                    lines = ht["_lines"] as List<Line>;
                }
                if (ht.ContainsKey("_dd_1"))
                {
                    ls_dd_1 = ht["_dd_1"] as Td_Ls_Dd_1;
                }
                // member stays null unless "_member" is passed, or unless it is built below from
                // the head's member id.
                Member member = null;
                if (ht.ContainsKey("_member"))
                {
                    member = ht["_member"] as Member;
                }
                if (ht.ContainsKey("timescards_total"))
                {
                    object timescards_total = ht["timescards_total"];
                }
                if (ht.ContainsKey("_refund"))
                {
                    ht["_refund"].ToString();
                }
                // A "type" of "buda" marks a reprint, which adds a reprint timestamp under the
                // date row in the head section.
                if (ht.ContainsKey("type") && ht["type"].ToString() == "buda") { isBuda = true; }


                // tb_spfls stays null unless the category setting is "1". The per-line check below
                // tests for null before using it.
                List<Tb_Spfl> tb_spfls = null;
                var is_spfl_print_zl = new Ts_ParmBLL().Get("is_spfl_printzldj");  //分类是否单独打印数量单价设置
                //判断分类打印设置单价数量
                if (is_spfl_print_zl == "1")
                {
                    // The category list is loaded only when that setting is on. Lines whose
                    // category has flag_noprintzl 1 then print "-" for quantity and unit price.
                    tb_spfls = new Tb_SpflBLL().GetList();
                }


                Tb_PayBLL payBLL = new Tb_PayBLL();
                List<Tb_Pay> paylist = payBLL.Get();
                string shopName = mc_shop;
                Tb_UserBLL userBLL = new Tb_UserBLL();
                userBLL.GetItem(new { id = head.id_jbr });

                // When the head has a member id but no Member was passed, a Member is built with
                // only baseinfo filled from MemberBLL.GetItem. Other Member parts stay at their
                // defaults for GetTemplateTextValue.
                if (!string.IsNullOrEmpty(head.id_hy) && member == null)
                {
                    member = new Member();
                    MemberBLL memberBLL = new MemberBLL();
                    Baseinfo baseinfo = memberBLL.GetItem(head.id_hy);
                    member.baseinfo = baseinfo;
                }


                // With no system default printer, the template's PrintName is used. If that is
                // empty too, the system default is read again.
                if (string.IsNullOrEmpty(default_printname))
                {
                    default_printname = string.IsNullOrEmpty(sheet?.PrintName) ? prtdoc.PrinterSettings.PrinterName : sheet.PrintName;
                }
                // Repeats the printer-name rule after the fallback, so only style "2" may reach
                // the factory with an empty name.
                if (string.IsNullOrEmpty(default_printname) && sheet.Style != "2")
                {
                    result.Success = false;
                    result.Message.Add("未设置打印机");
                    return result;
                }
                // Template Size 58 maps to w58 and 76 maps to w76; any other size, 0 included,
                // maps to w80. With no template the width stays w58.
                PaperWidth width = PaperWidth.w58;
                if (sheet != null)
                {
                    if (sheet.Size == 58) width = PaperWidth.w58;
                    else if (sheet.Size == 76) width = PaperWidth.w76;
                    else width = PaperWidth.w80;

                }
                var attrjson = "";
                // An empty Attribute or "[]" uses the built-in layout below. Its Text values are
                // samples: the render passes use Text only to spot separators ("------") and blank
                // rows, and print computed values instead of it.
                if (sheet == null || sheet.Attribute == "" || sheet.Attribute == "[]")
                {
                    attrjson = "[{\"Text\":\"前台售货系统\",\"Field\":\"head_title\",\"FontFamily\":\"微软雅黑\",\"FontSize\":16,\"Bold\":false,\"textalign\":\"1\",\"LocationX\":10,\"LocationY\":10,\"Width\":212,\"Height\":31,\"Visible\":true,\"Data\":\"head\",\"Name\":null},{\"Text\":\"单号: 10002502136199\",\"Field\":\"head_dh\",\"FontFamily\":\"微软雅黑\",\"FontSize\":9,\"Bold\":false,\"textalign\":\"0\",\"LocationX\":10,\"LocationY\":41,\"Width\":212,\"Height\":17,\"Visible\":true,\"Data\":\"head\",\"Name\":null},{\"Text\":\"收银员: 张三\",\"Field\":\"head_mc_jbr\",\"FontFamily\":\"微软雅黑\",\"FontSize\":9,\"Bold\":false,\"textalign\":\"0\",\"LocationX\":10,\"LocationY\":58,\"Width\":212,\"Height\":17,\"Visible\":true,\"Data\":\"head\",\"Name\":null},{\"Text\":\"时间: 2020-10-31 13:35:21\",\"Field\":\"head_rq\",\"FontFamily\":\"微软雅黑\",\"FontSize\":9,\"Bold\":false,\"textalign\":\"0\",\"LocationX\":10,\"LocationY\":75,\"Width\":212,\"Height\":17,\"Visible\":true,\"Data\":\"head\",\"Name\":null},{\"Text\":\"会员姓名: 李三四\",\"Field\":\"head_hy_mc\",\"FontFamily\":\"微软雅黑\",\"FontSize\":9,\"Bold\":false,\"textalign\":\"0\",\"LocationX\":10,\"LocationY\":92,\"Width\":212,\"Height\":17,\"Visible\":true,\"Data\":\"head\",\"Name\":null},{\"Text\":\"会员手机: 15688888888\",\"Field\":\"head_hy_phone\",\"FontFamily\":\"微软雅黑\",\"FontSize\":9,\"Bold\":false,\"textalign\":\"0\",\"LocationX\":10,\"LocationY\":109,\"Width\":212,\"Height\":17,\"Visible\":true,\"Data\":\"head\",\"Name\":null},{\"Text\":\"整单备注:无\",\"Field\":\"head_bz\",\"FontFamily\":\"微软雅黑\",\"FontSize\":9,\"Bold\":false,\"textalign\":\"0\",\"LocationX\":10,\"LocationY\":126,\"Width\":212,\"Height\":17,\"Visible\":true,\"Data\":\"head\",\"Name\":null},{\"Text\":\"----------------------------------------------------------------------------------\",\"Field\":\"\",\"FontFamily\":\"微软雅黑\",\"FontSize\":9,\"Bold\":false,\"textalign\":\"0\",\"LocationX\":10,\"LocationY\":143,\"Width\":212,\"Height\":17,\"Visible\":true,\"Data\":\"head\",\"Name\":null},{\"Text\":\"品名\",\"Field\":\"detail_mc\",\"FontFamily\":\"微软雅黑\",\"FontSize\":9,\"Bold\":false,\"textalign\":\"0\",\"LocationX\":10,\"LocationY\":160,\"Width\":84,\"Height\":17,\"Visible\":true,\"Data\":\"detail\",\"Name\":null},{\"Text\":\"数量\",\"Field\":\"detail_sl\",\"FontFamily\":\"微软雅黑\",\"FontSize\":9,\"Bold\":false,\"textalign\":\"0\",\"LocationX\":94,\"LocationY\":160,\"Width\":42,\"Height\":17,\"Visible\":true,\"Data\":\"detail\",\"Name\":null},{\"Text\":\"单价\",\"Field\":\"detail_dj\",\"FontFamily\":\"微软雅黑\",\"FontSize\":9,\"Bold\":false,\"textalign\":\"0\",\"LocationX\":136,\"LocationY\":160,\"Width\":42,\"Height\":17,\"Visible\":true,\"Data\":\"detail\",\"Name\":null},{\"Text\":\"金额\",\"Field\":\"detail_je\",\"FontFamily\":\"微软雅黑\",\"FontSize\":9,\"Bold\":false,\"textalign\":\"0\",\"LocationX\":178,\"LocationY\":160,\"Width\":42,\"Height\":17,\"Visible\":true,\"Data\":\"detail\",\"Name\":null},{\"Text\":\"----------------------------------------------------------------------------------\",\"Field\":\"\",\"FontFamily\":\"微软雅黑\",\"FontSize\":9,\"Bold\":false,\"textalign\":\"0\",\"LocationX\":10,\"LocationY\":177,\"Width\":212,\"Height\":17,\"Visible\":true,\"Data\":\"detail\",\"Name\":null},{\"Text\":\"臻浓牛奶\",\"Field\":\"detail_mc1\",\"FontFamily\":\"微软雅黑\",\"FontSize\":9,\"Bold\":false,\"textalign\":\"0\",\"LocationX\":10,\"LocationY\":194,\"Width\":84,\"Height\":17,\"Visible\":true,\"Data\":\"detail\",\"Name\":null},{\"Text\":\"1\",\"Field\":\"detail_sl1\",\"FontFamily\":\"微软雅黑\",\"FontSize\":9,\"Bold\":false,\"textalign\":\"0\",\"LocationX\":94,\"LocationY\":194,\"Width\":42,\"Height\":17,\"Visible\":true,\"Data\":\"detail\",\"Name\":null},{\"Text\":\"49.9\",\"Field\":\"detail_dj1\",\"FontFamily\":\"微软雅黑\",\"FontSize\":9,\"Bold\":false,\"textalign\":\"0\",\"LocationX\":136,\"LocationY\":194,\"Width\":42,\"Height\":17,\"Visible\":true,\"Data\":\"detail\",\"Name\":null},{\"Text\":\"49.9\",\"Field\":\"detail_je1\",\"FontFamily\":\"微软雅黑\",\"FontSize\":9,\"Bold\":false,\"textalign\":\"0\",\"LocationX\":178,\"LocationY\":194,\"Width\":42,\"Height\":17,\"Visible\":true,\"Data\":\"detail\",\"Name\":null},{\"Text\":\"----------------------------------------------------------------------------------\",\"Field\":\"\",\"FontFamily\":\"微软雅黑\",\"FontSize\":9,\"Bold\":false,\"textalign\":\"0\",\"LocationX\":10,\"LocationY\":211,\"Width\":212,\"Height\":17,\"Visible\":true,\"Data\":\"detail\",\"Name\":null},{\"Text\":\"您已享受(品类满减)促销\",\"Field\":\"total_cx\",\"FontFamily\":\"微软雅黑\",\"FontSize\":9,\"Bold\":false,\"textalign\":\"0\",\"LocationX\":10,\"LocationY\":228,\"Width\":212,\"Height\":17,\"Visible\":true,\"Data\":\"total\",\"Name\":null},{\"Text\":\"优惠金额: 2.00\",\"Field\":\"total_cx\",\"FontFamily\":\"微软雅黑\",\"FontSize\":9,\"Bold\":false,\"textalign\":\"0\",\"LocationX\":10,\"LocationY\":245,\"Width\":212,\"Height\":17,\"Visible\":true,\"Data\":\"total\",\"Name\":null},{\"Text\":\"----------------------------------------------------------------------------------\",\"Field\":\"\",\"FontFamily\":\"微软雅黑\",\"FontSize\":9,\"Bold\":false,\"textalign\":\"0\",\"LocationX\":10,\"LocationY\":262,\"Width\":212,\"Height\":17,\"Visible\":true,\"Data\":\"total\",\"Name\":null},{\"Text\":\"整单优惠: 2.00\",\"Field\":\"total_yh\",\"FontFamily\":\"微软雅黑\",\"FontSize\":9,\"Bold\":false,\"textalign\":\"0\",\"LocationX\":10,\"LocationY\":279,\"Width\":212,\"Height\":17,\"Visible\":true,\"Data\":\"total\",\"Name\":null},{\"Text\":\"原零售价总额: 58.90\",\"Field\":\"total_old_je\",\"FontFamily\":\"微软雅黑\",\"FontSize\":9,\"Bold\":false,\"textalign\":\"0\",\"LocationX\":10,\"LocationY\":296,\"Width\":212,\"Height\":17,\"Visible\":true,\"Data\":\"total\",\"Name\":null},{\"Text\":\"件数: 2\",\"Field\":\"total_sl\",\"FontFamily\":\"微软雅黑\",\"FontSize\":9,\"Bold\":false,\"textalign\":\"0\",\"LocationX\":10,\"LocationY\":313,\"Width\":212,\"Height\":17,\"Visible\":true,\"Data\":\"total\",\"Name\":null},{\"Text\":\"应收: 56.90\",\"Field\":\"total_ys\",\"FontFamily\":\"微软雅黑\",\"FontSize\":9,\"Bold\":false,\"textalign\":\"0\",\"LocationX\":10,\"LocationY\":330,\"Width\":212,\"Height\":17,\"Visible\":true,\"Data\":\"total\",\"Name\":null},{\"Text\":\"现金: 100.00\",\"Field\":\"total_pay\",\"FontFamily\":\"微软雅黑\",\"FontSize\":9,\"Bold\":false,\"textalign\":\"0\",\"LocationX\":10,\"LocationY\":347,\"Width\":212,\"Height\":17,\"Visible\":true,\"Data\":\"total\",\"Name\":null},{\"Text\":\"找零: 43.10\",\"Field\":\"total_pay\",\"FontFamily\":\"微软雅黑\",\"FontSize\":9,\"Bold\":false,\"textalign\":\"0\",\"LocationX\":10,\"LocationY\":364,\"Width\":212,\"Height\":17,\"Visible\":true,\"Data\":\"total\",\"Name\":null},{\"Text\":\"储值卡余额: 100.00\",\"Field\":\"total_czkye\",\"FontFamily\":\"微软雅黑\",\"FontSize\":9,\"Bold\":false,\"textalign\":\"0\",\"LocationX\":10,\"LocationY\":381,\"Width\":212,\"Height\":17,\"Visible\":true,\"Data\":\"total\",\"Name\":null},{\"Text\":\"----------------------------------------------------------------------------------\",\"Field\":\"\",\"FontFamily\":\"微软雅黑\",\"FontSize\":9,\"Bold\":false,\"textalign\":\"0\",\"LocationX\":10,\"LocationY\":398,\"Width\":212,\"Height\":17,\"Visible\":true,\"Data\":\"total\",\"Name\":null},{\"Text\":\"本单积分: 128.00\",\"Field\":\"foot_jf\",\"FontFamily\":\"微软雅黑\",\"FontSize\":9,\"Bold\":false,\"textalign\":\"0\",\"LocationX\":10,\"LocationY\":415,\"Width\":212,\"Height\":17,\"Visible\":true,\"Data\":\"foot\",\"Name\":null},{\"Text\":\"总积分: 821.39\",\"Field\":\"foot_jf_total\",\"FontFamily\":\"微软雅黑\",\"FontSize\":9,\"Bold\":false,\"textalign\":\"0\",\"LocationX\":10,\"LocationY\":432,\"Width\":212,\"Height\":17,\"Visible\":true,\"Data\":\"foot\",\"Name\":null},{\"Text\":\"谢谢惠顾!\",\"Field\":\"foot_title\",\"FontFamily\":\"微软雅黑\",\"FontSize\":9,\"Bold\":false,\"textalign\":\"0\",\"LocationX\":10,\"LocationY\":449,\"Width\":212,\"Height\":17,\"Visible\":true,\"Data\":\"foot\",\"Name\":null}]";
                }
                else
                {
                    attrjson = sheet.Attribute;
                }
                // Each layout item carries Field, Data (the section: head, detail, total or foot),
                // Visible, FontSize, Bold and textalign. For textalign, "1" centers, "0" aligns
                // near, and any other value aligns far. Malformed JSON throws here and is reported
                // by the catch below.
                List<TemplateAttribute> templateArr = JsonConvert.DeserializeObject<List<TemplateAttribute>>(attrjson);
                int count=0;
                // With no template, sheet?.Count.ToString() is null, TryParse fails and count is
                // 0; that case and an explicit 0 both give one copy.
                int.TryParse(sheet?.Count.ToString(),out count);
                if (count == 0) { count = 1; }
                int sleep =0;
                // Sleep is in seconds and becomes milliseconds, for example 2 becomes 2000. It is
                // waited only between copies, never before the first.
                int.TryParse(sheet?.Sleep.ToString(), out sleep);
                if (sleep > 0) { sleep = 1000 * sleep; }
                int blank=0;
                // Blank is the number of empty rows added before and after each copy. Zero or a
                // negative value adds none.
                int.TryParse(sheet?.Blank.ToString(), out blank);


                // The log line records the bill number from the head.
                Log.Info(string.Format("打印挂单, 单号:{0} ", head.dh));

                // Each copy builds its own printer object and calls Finish on it at the end of the
                // copy, so no printer state carries over between copies.
                for (int r = 0; r < count; r++)
                {
                    if (r>0) {
                        Thread.Sleep(sleep);
                    }
                    PrinterFactory factory = new PrinterFactory();
                    // The factory gets the printer name, the paper width and the template's Style
                    // and FontFamily. The factory decides how style "2" is handled with an empty
                    // printer name.
                    IPrinter printer = factory.GetPrinter(default_printname, width, null, sheet?.Style, sheet?.FontFamily);
                    if (blank > 0)
                    {
                        for (int k = 0; k < blank; k++)
                        {
                            printer.NewRow();
                            printer.PrintText(" ", 9, StringAlignment.Near, 1, 0, false, true, "");
                        }
                    }

                    // Head items are printed in template order. A Text containing "------" prints
                    // a rule, blank Text prints an empty row, and anything else prints the value
                    // from GetTemplateTextValue when the item is visible and that value is
                    // non-empty.
                    foreach (var h in templateArr.Where(a=>a.Data=="head"))
                    {

                        if (h.Text.Contains("------"))
                        {
                            printer.NewRow();
                            printer.PrintLine(9);
                        }
                        else if (h.Text.Trim() == "")
                        {
                            printer.NewRow();
                            printer.PrintText(" ", 9, StringAlignment.Near, 1, 0, false, true, "");
                        }
                        else {
                            if (h.Visible)
                            {
                                string tvalue = this.GetTemplateTextValue(head, lines, null, h, member,false,false, 0M);
                                if (tvalue!="")
                                {
                                    // When a title was passed, it replaces the head_title value
                                    // and is printed in brackets. For example, title "X" prints
                                    // "【X】" with the item's font, alignment and bold setting.
                                    if (h.Field == "head_title" && title != "")
                                    {
                                        tvalue = "【" + title + "】";
                                        printer.NewRow();
                                        printer.PrintText(tvalue, h.FontSize, h.textalign == "1" ? StringAlignment.Center : h.textalign == "0" ? StringAlignment.Near : StringAlignment.Far, 1, 0, h.Bold,true,"");
                                    }
                                    else {
                                        printer.NewRow();
                                        printer.PrintText(tvalue, h.FontSize, h.textalign == "1" ? StringAlignment.Center : h.textalign == "0" ? StringAlignment.Near : StringAlignment.Far, 1, 0, h.Bold, true, "");
                                    }
                                }

                                // On a reprint, the current local time is printed right after the
                                // head_rq item. This happens even when the date value itself came
                                // back empty, as long as the item is visible.
                                if (h.Field == "head_rq"&&isBuda)
                                {
                                    printer.NewRow();
                                    printer.PrintText("补打时间:"+ DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), h.FontSize, h.textalign == "1" ? StringAlignment.Center : h.textalign == "0" ? StringAlignment.Near : StringAlignment.Far, 1, 0, h.Bold, true, "");
                                }


                            }
                            // The head_hy_zk item also marks where the delivery order block goes:
                            // order number, receiver, phone and address. It prints whether or not
                            // the item is visible, but only when "_dd_1" was passed.
                            if (h.Field == "head_hy_zk" && ls_dd_1 != null)
                            {
                                printer.NewRow();
                                printer.PrintText("订单号:" + ls_dd_1.dh, h.FontSize, h.textalign == "1" ? StringAlignment.Center : h.textalign == "0" ? StringAlignment.Near : StringAlignment.Far, 1, 0, h.Bold,true,"");
                                printer.NewRow();
                                printer.PrintText("收货人:" + ls_dd_1.shr, h.FontSize, h.textalign == "1" ? StringAlignment.Center : h.textalign == "0" ? StringAlignment.Near : StringAlignment.Far, 1, 0, h.Bold, true, "");
                                printer.NewRow();
                                printer.PrintText("电话:" + ls_dd_1.shr_phone, h.FontSize, h.textalign == "1" ? StringAlignment.Center : h.textalign == "0" ? StringAlignment.Near : StringAlignment.Far, 1, 0, h.Bold, true, "");
                                printer.NewRow();
                                printer.PrintText("地址:" + ls_dd_1.shr_address, h.FontSize, h.textalign == "1" ? StringAlignment.Center : h.textalign == "0" ? StringAlignment.Near : StringAlignment.Far, 1, 0, h.Bold, true, "");
                                // The delivery fee row is added only for a positive fee.
                                if (ls_dd_1.je_fy_ps > 0)
                                {
                                    printer.NewRow();
                                    printer.PrintText(string.Format("配送费:{0} ", ls_dd_1.je_fy_ps), h.FontSize, h.textalign == "1" ? StringAlignment.Center : h.textalign == "0" ? StringAlignment.Near : StringAlignment.Far, 1, 0, h.Bold, true, "");
                                }


                            }
                        }
                    }



                    // The four column items are looked up across the whole layout, not only the
                    // detail section. Their visibility sets the column shares used for both the
                    // header row and each goods line.
                    var lp_mcAttr = templateArr.FirstOrDefault(t => t.Field == "detail_mc");
                    var lp_slAttr = templateArr.FirstOrDefault(t => t.Field == "detail_sl");
                    var lp_djAttr = templateArr.FirstOrDefault(t => t.Field == "detail_dj");
                    var lp_jeAttr = templateArr.FirstOrDefault(t => t.Field == "detail_je");
                    // total_cnt starts at 1 and gains one per visible column, because the name
                    // column takes two shares. With all four visible it is 5, width2 is 0.2, and
                    // the columns sit at offsets 0, 0.4, 0.6 and 0.8 of the row, with name 0.4
                    // wide and the others 0.2 each. With only the name visible it is 2, and the
                    // name fills the row.
                    int total_cnt = 1;
                    float width1 = 0;
                    float width2 = 0;
                    // newline makes the first content item open a single row, so the column
                    // headers that follow share one line.
                    bool newline = true;
                    if (lp_mcAttr != null && lp_mcAttr.Visible) { total_cnt += 1; }
                    if (lp_slAttr != null && lp_slAttr.Visible) { total_cnt += 1; }
                    if (lp_djAttr != null && lp_djAttr.Visible) { total_cnt += 1; }
                    if (lp_jeAttr != null && lp_jeAttr.Visible) { total_cnt += 1; }
                    width2 = float.Parse((1.0 / (total_cnt)).ToString());
                    //detail
                    foreach (var l in templateArr.Where(a => a.Data == "detail"))
                    {
                        // The sample value items of the built-in layout (detail_sl1, detail_dj1,
                        // detail_je1) are passed over. detail_mc1 alone marks where the goods
                        // lines are printed.
                        if (l.Field == "detail_sl1" || l.Field == "detail_dj1" || l.Field == "detail_je1")
                        {

                        }
                        else
                        {
                            if (l.Text.Contains("------"))
                            {
                                printer.NewRow();
                                printer.PrintLine(9);
                            }
                            else if (l.Text.Trim() == "")
                            {
                                printer.NewRow();
                                printer.PrintText(" ", 9, StringAlignment.Near, 1, 0, false, true, "");
                            }
                            else
                            {
                                if (total_cnt > 1 && newline) { 
                                    newline = false;
                                    printer.NewRow();
                                }
                                // The header labels are fixed text, whatever the item's Text says.
                                // width1 is the running x offset, as a fraction of the row, where
                                // the next column starts.
                                if (l.Field == "detail_mc" && l.Visible)
                                {
                                    printer.PrintText("品名", l.FontSize, l.textalign == "1" ? StringAlignment.Center : l.textalign == "0" ? StringAlignment.Near : StringAlignment.Far, width2 * 2, 0, l.Bold, true, "");
                                    width1 = width2 * 2;
                                }
                                if (l.Field == "detail_sl" && l.Visible)
                                {
                                    printer.PrintText("数量", l.FontSize, l.textalign == "1" ? StringAlignment.Center : l.textalign == "0" ? StringAlignment.Near : StringAlignment.Far, width2, width1, l.Bold, true, "");
                                    width1 = width1 + width2;
                                }
                                if (l.Field == "detail_dj" && l.Visible)
                                {
                                    printer.PrintText("单价", l.FontSize, l.textalign == "1" ? StringAlignment.Center : l.textalign == "0" ? StringAlignment.Near : StringAlignment.Far, width2, width1, l.Bold, true, "");
                                    width1 = width1 + width2;
                                }
                                if (l.Field == "detail_je" && l.Visible)
                                {
                                    printer.PrintText("金额", l.FontSize, l.textalign == "1" ? StringAlignment.Center : l.textalign == "0" ? StringAlignment.Near : StringAlignment.Far, width2, width1, l.Bold, true, "");
                                    width1 = width1 + width2;


                                }
                                // At the detail_mc1 item every goods line is printed, each on a
                                // new row when any column is visible, with the offset reset to 0
                                // for each line.
                                if (l.Field == "detail_mc1")
                                {
                                    foreach (var line in lines)
                                    {
                                        if (total_cnt > 1)
                                        {
                                            printer.NewRow();
                                        }
                                        width1 = 0;
                                        if (lp_mcAttr != null && lp_mcAttr.Visible)
                                        {
                                            
                                            string spmc = line.mc;
                                            // Only one prefix is added, in this order: "(特)" for a
                                            // special price that is set and differs from the list
                                            // price, then "(促)" for a promotion discount, then
                                            // "(赠)" for a gift line.
                                            if (line.dj_tj > 0 && line.dj_tj != line.dj_ls)
                                            {
                                                spmc = "(特)" + spmc;
                                            }
                                            else if (line.je_yh_cx > 0)
                                            {
                                                spmc = "(促)" + spmc;
                                            }
                                            else if (line.flag_zs)
                                            {
                                                spmc = "(赠)" + spmc;
                                            }
                                            // The font and alignment come from the header's column
                                            // item, but Bold comes from the detail_mc1 item for
                                            // every column of the goods line.
                                            printer.PrintText(spmc, lp_mcAttr.FontSize, lp_mcAttr.textalign == "1" ? StringAlignment.Center : lp_mcAttr.textalign == "0" ? StringAlignment.Near : StringAlignment.Far, width2 * 2, 0, l.Bold, true, "");
                                            width1 = width2 * 2;
                                        }
                                        // Quantity and price are hidden only when all three hold:
                                        // the category setting is "1", the line's flag_czfs is 1
                                        // or 2, and its category has flag_noprintzl 1. Each hidden
                                        // value prints as "-" so the columns stay aligned.
                                        bool sfdypricenum = true;
                                        if (is_spfl_print_zl == "1")
                                        {
                                            if (line.flag_czfs == 1 || line.flag_czfs == 2)
                                            {
                                                if (tb_spfls != null)
                                                {

                                                    Tb_Spfl spfl = tb_spfls.FirstOrDefault(a => a.id == line.id_spfl);
                                                    if (spfl != null && spfl.flag_noprintzl == 1)
                                                    {
                                                        sfdypricenum = false;
                                                        Log.Info(string.Concat(new object[]
                                                        {
                                                            "分类 ",
                                                            spfl.mc,
                                                            "设置不打印单价数量"
                                                        }));
                                                    }
                                                }
                                                
                                            }
                                        }

                                        if (lp_slAttr != null && lp_slAttr.Visible)
                                        {
                                            if (sfdypricenum)
                                            {
                                                // The quantity is rounded to sl_print_digit. For any
                                                // flag_czfs other than 1, the format "0.####" drops
                                                // trailing zeros and shows at most four decimals.
                                                var numstr = DecimalExtension.Digit(line.sl, sl_print_digit).ToString();
                                                if (line.flag_czfs != 1)
                                                {
                                                    numstr = DecimalExtension.Digit(line.sl, sl_print_digit).ToString("0.####");
                                                }
                                                // The quantity uses the name column's font size,
                                                // with its own column's alignment.
                                                printer.PrintText(numstr, lp_mcAttr.FontSize, lp_slAttr.textalign == "1" ? StringAlignment.Center : lp_slAttr.textalign == "0" ? StringAlignment.Near : StringAlignment.Far, width2, width1, l.Bold, true, "");
                                            }
                                            else {
                                                printer.PrintText("-", lp_mcAttr.FontSize, lp_slAttr.textalign == "1" ? StringAlignment.Center : lp_slAttr.textalign == "0" ? StringAlignment.Near : StringAlignment.Far, width2, width1, l.Bold, true, "");

                                            }
                                            width1 = width1 + width2;
                                        }
                                        if (lp_djAttr != null && lp_djAttr.Visible)
                                        {
                                            if (sfdypricenum)
                                            {
                                                // The unit price shows the special price dj_tj when
                                                // it is non-zero, and otherwise dj; both are rounded
                                                // to je_print_digit.
                                                printer.PrintText((line.dj_tj == 0 ? DecimalExtension.Digit(line.dj, je_print_digit).ToString() : DecimalExtension.Digit(line.dj_tj, je_print_digit).ToString()), lp_djAttr.FontSize, lp_djAttr.textalign == "1" ? StringAlignment.Center : lp_djAttr.textalign == "0" ? StringAlignment.Near : StringAlignment.Far, width2, width1, l.Bold, true, "");
                                            }
                                            else {
                                                printer.PrintText("-", lp_djAttr.FontSize, lp_djAttr.textalign == "1" ? StringAlignment.Center : lp_djAttr.textalign == "0" ? StringAlignment.Near : StringAlignment.Far, width2, width1, l.Bold, true, "");

                                            }
                                            width1 = width1 + width2;

                                        }
                                        // The amount je_ys is printed even when the category hides
                                        // quantity and price.
                                        if (lp_jeAttr != null && lp_jeAttr.Visible)
                                        {
                                            printer.PrintText(DecimalExtension.Digit(line.je_ys, je_print_digit).ToString(), lp_jeAttr.FontSize, lp_jeAttr.textalign == "1" ? StringAlignment.Center : lp_jeAttr.textalign == "0" ? StringAlignment.Near : StringAlignment.Far, width2, width1, l.Bold, true, "");
                                            width1 = width1 + width2;

                                        }

                                        // For bill type LS030, an extra full-width row shows the
                                        // list price and the absolute value of the line's points,
                                        // jf_sp. It uses the amount column's font and alignment.
                                        if (head.bm_djlx == "LS030")
                                        {
                                            printer.NewRow();
                                            printer.PrintText("原价:" + line.dj_ls + " 扣减积分:" + Math.Abs(line.jf_sp).ToString(), lp_jeAttr.FontSize, lp_jeAttr.textalign == "1" ? StringAlignment.Center : lp_jeAttr.textalign == "0" ? StringAlignment.Near : StringAlignment.Far, 1, 0, l.Bold, true, "");
                                            
                                        }
                                    }


                                }

                            }

                        }
                    }

                    // The total section prints rules and blank rows until its first content item.
                    // At that item it prints the piece count, the receivable and a closing rule,
                    // then stops, so later total items are never printed.
                    foreach (var t in templateArr.Where(a => a.Data == "total"))
                    {
                        if (t.Text.Contains("------"))
                        {
                            printer.NewRow();
                            printer.PrintLine(9);
                        }
                        else if (t.Text.Trim() == "")
                        {
                            printer.NewRow();
                            printer.PrintText(" ", 9, StringAlignment.Near, 1, 0, false, true, "");
                        }
                        else
                        {
                            printer.NewRow();
                            // Lines with flag_czfs 0 add their quantity, and every other line adds
                            // 1. For example, quantities 1 and 2 plus a flag_czfs 1 line of 0.35
                            // give 1 + 2 + 1 = 4.
                            printer.PrintText("件数:" + lines.Sum(ln => (ln.flag_czfs == 0 ? ln.sl : 1)).ToString("0.####"), t.FontSize, t.textalign == "1" ? StringAlignment.Center : t.textalign == "0" ? StringAlignment.Near : StringAlignment.Far, 1, 0, t.Bold,true,"");
                            printer.NewRow();
                            // The receivable is printed with the decimal's own formatting, not
                            // rounded to je_print_digit.
                            printer.PrintText("应收:" + head.je_ys, t.FontSize, t.textalign == "1" ? StringAlignment.Center : t.textalign == "0" ? StringAlignment.Near : StringAlignment.Far, 1, 0, t.Bold, true, "");
                            printer.NewRow();
                            printer.PrintLine(9);

                            break;
                        }
                    }



                    // The foot section prints rules and blank rows until its first visible content
                    // item. There it prints a fixed thank-you line and stops; content items that
                    // are not visible are passed over.
                    foreach (var f in templateArr.Where(a => a.Data == "foot"))
                    {
                        if (f.Text.Contains("------"))
                        {
                            printer.NewRow();
                            printer.PrintLine(9);
                        }
                        else if (f.Text.Trim() == "")
                        {
                            printer.NewRow();
                            printer.PrintText(" ", 9, StringAlignment.Near, 1, 0, false, true, "");
                        }
                        else if (f.Visible)
                        {                        
                            printer.NewRow();
                            printer.PrintText("谢谢惠顾", f.FontSize, f.textalign == "1" ? StringAlignment.Center : f.textalign == "0" ? StringAlignment.Near : StringAlignment.Far, 1, 0, f.Bold, true, "");
                            break;
                        }
                    }


                    // The same number of blank rows as at the top follows each copy.
                    if (blank > 0)
                    {
                        for (int k = 0; k < blank; k++)
                        {
                            printer.NewRow();
                            printer.PrintText(" ", 9, StringAlignment.Near, 1, 0, false, true, "");
                        }
                    }




                    // Finish is called once per copy, after every row has been added.
                    printer.Finish();
                    
                }
                // Success is set only after every copy has been rendered and finished.
                result.Success = true;
            }
            catch (Exception ex)
            {
                // Any exception from the DAL, the JSON or the printer ends the copies still to
                // come. Its message is returned, and it is logged. Copies already finished are not
                // affected.
                result.Success = false;
                result.Message.Add(ex.Message);
                Log.Error(ex);
            }
            return result;
        }

    }
}
