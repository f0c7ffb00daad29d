/*
 * Prints the shift handover receipt. Print_Jb loads the print config with id "100", its template
 * and the pay methods, and checks each before printing. It reads the shift header, detail rows and
 * pending POS records from the hashtable, then builds the receipt once per copy. Each copy goes
 * through a new printer from PrinterFactory, section by section: header, sales, discounts, card
 * top-ups and returns, the flag_type 4, 5 and 6 sections, change, pending write-offs, backup cash
 * and per-pay-type payments. Any exception is caught and returned as a failed BaseResult.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using DAL;
using Model;
using Model.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Utility;

namespace BLL
{
    public partial class PrinterBLL: BaseBLL
    {
        /// <summary>
        /// ht may carry "_head" with "_body", "_title" and "_exceptionpos". Missing keys leave the
        /// defaults set below. The result fails with a message when the config or template is
        /// missing, when Style is "0", or when no printer name is set and Style is not "2".
        /// </summary>
        public BaseResult Print_Jb(Hashtable ht)
        {
            BaseResult result=new BaseResult();

            // Success starts true, and each early return sets it to false itself.
            result.Success = true;
            try
            {
                // The config row with id "100" supplies id_template, which selects the template
                // used for style, printer, paper size, font, copies and blank lines.
                var pt = new Ts_Print_ConfigBLL().Get(new { id = "100" }).FirstOrDefault();

                if (pt == null)
                {
                    Log.Info("请先进行小票打印设置");
                    result.Success = false;
                    result.Message.Add("请先进行小票打印设置");
                    Log.Info("请先进行小票打印设置");
                    return result;
                }

                var PrintTemplate = new Ts_Print_TemplateDAL(dbType).Get(new {id=pt.id_template}).FirstOrDefault();

                if (PrintTemplate == null)
                {
                    Log.Info("未找到小票打印模板");
                    result.Success = false;
                    result.Message.Add("未找到结账单打印模板");
                    Log.Info("未找到结账单打印模板");
                    return result;
                }

                // Style "0" returns a failure here, before any printer is created.
                if (PrintTemplate != null && PrintTemplate.Style == "0")
                {
                    Log.Info("交班打印设置为不打印");
                    result.Success = false;
                    result.Message.Add("设置的打印方式为不打印");
                    return result;
                }

                string printtime= DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                // These defaults apply only when ht lacks the matching keys. "_body" is read only
                // inside the "_head" branch, so a caller passing detail rows must also pass a
                // head.
                var head = new Td_Ls_Jb_1();
                var body= new List<Td_Ls_Jb_2>();
                var exceptionHeads=new List<Td_Pos_1>();
                string title = "收银交班清单";
                string czymc = LogonModel.user.name;
                if (ht.ContainsKey("_head"))
                {
                    head = ht["_head"] as Td_Ls_Jb_1;
                    body = ht["_body"] as List<Td_Ls_Jb_2>;
                }

                if (ht.ContainsKey("_title"))
                {
                    title = ht["_title"].ToString();
                }

                if (ht.ContainsKey("_exceptionpos"))
                {
                    exceptionHeads = ht["_exceptionpos"] as List<Td_Pos_1>;
                }

                // pays turns each row's id_pay into a display name and a flag_type. The cash
                // masking and the payment totals at the end depend on it.
                var pays = new Tb_PayBLL().GetAllList();


                string printName = PrintTemplate.PrintName;
                // An empty printer name is allowed only for Style "2". Every other style fails
                // here before anything prints.
                if (string.IsNullOrEmpty(printName) && PrintTemplate.Style != "2")
                {
                    Log.Info("交班打印设置未设置打印机");
                    result.Success = false;
                    result.Message.Add("未设置打印机");
                    return result;
                }

                Log.Info("交班打印");

                // When noshow_je is 1, amounts are masked. Sales and return amounts print as
                // "***", and cash breakdown rows are masked. The change, backup and cash payment
                // lines are left out.
                var noshow_je = new Td_Ls_Jb_1BLL().GetNoShowJe();
                // TryParse gives 0 when parsing fails, so a non-numeric Blank prints no padding
                // lines. A Count of 0 is raised to 1 below.
                Int32.TryParse(PrintTemplate?.Blank.ToString(), out int blank);
                Int32.TryParse(PrintTemplate?.Count.ToString(), out int printCount);
                if (printCount == 0)
                {
                    printCount = 1;
                }
                // Each copy rebuilds the whole receipt on a new PrintDocument and printer.
                for (int z = 0; z < printCount; z++)
                {

                    PrintDocument p = new PrintDocument();

                    var size = PaperWidth.W58;
                    if (PrintTemplate == null)
                    {
                        size = PaperWidth.W80;
                    }
                    else
                    {
                        // Only an exactly empty PrintName is replaced by the default printer of a
                        // new PrintDocument. A null name stays null.
                        printName = PrintTemplate?.PrintName == "" ? p.PrinterSettings.PrinterName : PrintTemplate.PrintName;
                        // Size 58 maps to W58 and 76 to W76. Any other value, such as 80 or 0,
                        // falls through to W80.
                        size = PrintTemplate?.Size == 58 ? PaperWidth.W58 : (PrintTemplate.Size == 76 ? PaperWidth.W76 : PaperWidth.W80);
                    }

                    // The template's Style and FontFamily go to the factory unchanged, with null
                    // as the third argument.
                    var printer = new PrinterFactory().GetPrinter(printName, size,null,PrintTemplate.Style,PrintTemplate.FontFamily);

                    printer.NewRow();

                    printer.PrintText(title, 12, StringAlignment.Center);
                    printer.NewRow();
                    printer.PrintText("打印时间:" + printtime, 9, StringAlignment.Near);

                    printer.NewRow();
                    printer.PrintText("门店:" + mc_shop, 9, StringAlignment.Near);

                    printer.NewRow();
                    printer.PrintText("操作员:" + czymc, 9, StringAlignment.Near);

                    printer.NewRow();
                    printer.PrintText("当班时间:" + head.rq, 9, StringAlignment.Near);
                    printer.NewRow();
                    printer.PrintText("交班时间:" + head.rq_create, 9, StringAlignment.Near);

                    printer.NewRow();
                    printer.PrintLine(9);

                    // Rows with flag_type 1 or 2 make up the sales breakdown.
                    var sales = body.Where(t => t.flag_type == 1 || t.flag_type == 2).ToList();

                    printer.NewRow();
                    // The quantity is rounded to sl_print_digit, and "0.###" drops trailing zeros,
                    // so 3.500 prints as "3.5".
                    printer.PrintText("销售总数量:" + head.sl_sum.Digit(sl_print_digit).ToString("0.###"), 9, StringAlignment.Near);
                    printer.NewRow();
                    printer.PrintText("销售金额:" + (noshow_je == 1 ? "***" : head.je_xs.ToString()) + " 笔数:" + head.bs_xs, 9, StringAlignment.Near);
                    printer.NewRow();
                    printer.PrintText("退货金额:" + (noshow_je == 1 ? "***" : head.je_xsth.ToString()) + " 笔数:" + head.bs_xsth, 9, StringAlignment.Near);

                    // The combined line appears only when the return amount is nonzero. It prints
                    // je_xs + je_xsth, so 100 and -20 print 80.
                    if (head.je_xsth != 0)
                    {
                        printer.NewRow();
                        printer.PrintText("销售总额:" + (noshow_je == 1 ? "***" : (head.je_xs + head.je_xsth).ToString()), 9, StringAlignment.Near);
                    }
                    printer.NewRow();
                    printer.PrintText("其中明细", 9, StringAlignment.Near);

                    foreach (var item in sales)
                    {
                        // Each row's id_pay must match an entry in pays. Otherwise pay is null,
                        // the next line throws, and the catch fails the whole print.
                        var pay = pays.FirstOrDefault(t => t.id == item.id_pay);

                        var val = item.je.Digit(je_print_digit).ToString();
                        // Only cash rows are masked. Other pay types still show their amount when
                        // noshow_je is 1.
                        if (pay.flag_type == (int)PayFlagType.现金 && noshow_je == 1)
                        {
                            val = "***";
                        }

                        printer.NewRow();
                        printer.PrintText("     " + pay.mc + ":" + val, 9, StringAlignment.Near);
                    }

                    // The discount section prints only when the discount total is nonzero.
                    if (head.je_yhtotal != 0)
                    {
                        printer.NewRow();
                        printer.PrintLine(9);
                        printer.NewRow();
                        printer.PrintText("优惠总金额:" + head.je_yhtotal, 9, StringAlignment.Near);
                    }

                    // flag_type 3 rows are card top-ups and flag_type 7 rows are card returns.
                    var cz = body.Where(t => t.flag_type == 3).ToList();
                    var th = body.Where(t => t.flag_type == 7).ToList();

                    var cardTopUps = EntityUtil.Mapper<Td_Ls_Jb_2, Td_Ls_Jb_2>(cz).ToList();
                    var cardReturns = EntityUtil.Mapper<Td_Ls_Jb_2, Td_Ls_Jb_2>(th).ToList();
                    // The section prints when either top-ups or returns exist. The top-up line
                    // then prints, possibly with amount 0 and count 0.
                    if (cardTopUps.Count > 0 || cardReturns.Count > 0)
                    {
                        printer.NewRow();
                        printer.PrintLine(9);

                        printer.NewRow();
                        printer.PrintText("充值金额:" + cardTopUps.Sum(t => t.je) + " 笔数:" + cardTopUps.Sum(t => t.bs), 9, StringAlignment.Near);

                        if (cardReturns.Count > 0)
                        {
                            printer.NewRow();
                            printer.PrintText("退卡金额:" + cardReturns.Sum(t => t.je) + " 笔数:" + cardReturns.Sum(t => t.bs), 9, StringAlignment.Near);

                            // Returns are merged into the top-up breakdown only when a cash pay
                            // type exists. If none exists, returns are not merged and the total
                            // covers top-ups alone.
                            var ch = pays.FirstOrDefault(t => t.flag_type == (int)PayFlagType.现金);
                            if (ch != null)
                            {
                                var c = cardTopUps.FirstOrDefault(a => a.id_pay == ch.id);
                                if (c == null)
                                {
                                    // With no cash top-up row, each return row is added as its
                                    // own breakdown line.
                                    cardTopUps.AddRange(cardReturns);
                                }
                                else
                                {
                                    // With a cash top-up row present, all return amounts fold into
                                    // that one row. Cash 200 plus returns summing to -50 shows
                                    // cash as 150.
                                    c.je += cardReturns.Sum(t => t.je);
                                }
                            }
                        }

                        printer.NewRow();
                        // The total reflects the merge above. Top-ups of 300 and returns of -50
                        // print 250.
                        printer.PrintText("充值总额:" + cardTopUps.Sum(t => t.je), 9, StringAlignment.Near);

                        printer.NewRow();
                        printer.PrintText("其中充值明细", 9, StringAlignment.Near);
                        // The breakdown lists the merged rows, so appended return rows show under
                        // their own pay names.
                        foreach (var item in cardTopUps)
                        {
                            var pay = pays.FirstOrDefault(t => t.id == item.id_pay);

                            var val = item.je.Digit(je_print_digit).ToString();
                            if (pay.flag_type == (int)PayFlagType.现金 && noshow_je == 1)
                            {
                                val = "***";
                            }
                            printer.NewRow();
                            printer.PrintText("     " + pay.mc + ":" + val, 9, StringAlignment.Near);
                        }
                    }

                    // The flag_type 4 section uses the same layout as the ones that follow: a
                    // separator, an amount and bs count total, then a per-row breakdown. Only
                    // breakdown rows get Digit rounding and cash masking.
                    var csgm = body.Where(t => t.flag_type == 4).ToList();
                    if (csgm.Count > 0)
                    {
                        printer.NewRow();
                        printer.PrintLine(9);

                        printer.NewRow();
                        printer.PrintText("次卡购买金额:" + csgm.Sum(t => t.je) + " 笔数:" + csgm.Sum(t => t.bs), 9, StringAlignment.Near);

                        printer.NewRow();
                        printer.PrintText("其中明细", 9, StringAlignment.Near);
                        foreach (var item in csgm)
                        {
                            var pay = pays.FirstOrDefault(t => t.id == item.id_pay);

                            var val = item.je.Digit(je_print_digit).ToString();
                            if (pay.flag_type == (int)PayFlagType.现金 && noshow_je == 1)
                            {
                                val = "***";
                            }
                            printer.NewRow();
                            printer.PrintText("     " + pay.mc + ":" + val, 9, StringAlignment.Near);
                        }
                    }

                    // flag_type 5 rows get the same section layout, with the member level heading.
                    var hygdj = body.Where(t => t.flag_type == 5).ToList();
                    if (hygdj.Count > 0)
                    {
                        printer.NewRow();
                        printer.PrintLine(9);

                        printer.NewRow();
                        printer.PrintText("会员等级购买金额:" + hygdj.Sum(t => t.je) + " 笔数:" + hygdj.Sum(t => t.bs), 9, StringAlignment.Near);

                        printer.NewRow();
                        printer.PrintText("其中明细", 9, StringAlignment.Near);
                        foreach (var item in hygdj)
                        {
                            var pay = pays.FirstOrDefault(t => t.id == item.id_pay);

                            var val = item.je.Digit(je_print_digit).ToString();
                            if (pay.flag_type == (int)PayFlagType.现金 && noshow_je == 1)
                            {
                                val = "***";
                            }
                            printer.NewRow();
                            printer.PrintText("     " + pay.mc + ":" + val, 9, StringAlignment.Near);
                        }

                    }

                    // flag_type 6 rows get the same section layout, with the exchange heading.
                    var hx = body.Where(t => t.flag_type == 6).ToList();
                    if (hx.Count > 0)
                    {
                        printer.NewRow();
                        printer.PrintLine(9);

                        printer.NewRow();
                        printer.PrintText("换现金额:" + hx.Sum(t => t.je) + " 笔数:" + hx.Sum(t => t.bs), 9, StringAlignment.Near);

                        printer.NewRow();
                        printer.PrintText("其中明细", 9, StringAlignment.Near);
                        foreach (var item in hx)
                        {
                            var pay = pays.FirstOrDefault(t => t.id == item.id_pay);

                            var val = item.je.Digit(je_print_digit).ToString();
                            if (pay.flag_type == (int)PayFlagType.现金 && noshow_je == 1)
                            {
                                val = "***";
                            }
                            printer.NewRow();
                            printer.PrintText("     " + pay.mc + ":" + val, 9, StringAlignment.Near);
                        }

                    }

                    // This separator prints on every receipt, whichever sections came before it.
                    printer.NewRow();
                    printer.PrintLine(9);
                    // The change line needs a positive je_cl and unmasked amounts.
                    if (head.je_cl > 0 && noshow_je != 1)
                    {
                        printer.NewRow();
                        printer.PrintText("存零:" + head.je_cl.Digit(je_print_digit), 9, StringAlignment.Near);
                        printer.NewRow();
                        printer.PrintLine(9);
                    }

                    // Pending records add the sum of their je_ys and their count. Both lines pass
                    // isShow: true and are not masked.
                    if (exceptionHeads != null && exceptionHeads.Count > 0)
                    {
                        printer.NewRow();
                        printer.PrintText("待核销金额:" + (exceptionHeads.Sum(a => a.je_ys).Digit(je_print_digit)), 9, StringAlignment.Near, isShow: true);
                        printer.NewRow();
                        printer.PrintText("待核销单据数:" + (exceptionHeads.Count()), 9, StringAlignment.Near, isShow: true);
                        printer.NewRow();
                        printer.PrintLine(9);
                    }
                    // Backup cash prints only when positive and amounts are not masked.
                    if (head.je_backup > 0 && noshow_je != 1)
                    {
                        printer.NewRow();
                        printer.PrintText("备用金:" + head.je_backup.Digit(je_print_digit), 9, StringAlignment.Near);
                    }

                    // Cash payment is je_cl plus every body row, of any flag_type, paid with the
                    // first cash pay type. For example, change 10, cash sales 300 and a cash
                    // top-up 50 give 360. Without a cash pay type the row sum is 0 and the label
                    // falls back to "现金".
                    if (noshow_je != 1)
                    {
                        printer.NewRow();
                        printer.PrintText((pays.FirstOrDefault(x => x.flag_type == (int)PayFlagType.现金)?.mc ?? "现金") + "缴款:" +
                            (head.je_cl.Digit(je_print_digit) +
                                body.Where(t => t.id_pay == pays.FirstOrDefault(x => x.flag_type == (int)PayFlagType.现金)?.id).Sum(t => t.je).Digit(je_print_digit)), 9, StringAlignment.Near);
                    }

                    // Each listed flag_type prints a payment line for the first pay type with that
                    // flag. The list order sets the print order.
                    var arr = new List<int>() { 2, 5, 11,4,66,12,10,9 };
                    foreach (var id in arr)
                    {
                        // Sums all body rows whose id_pay matches that pay type. When no pay type
                        // has the flag, the id is null, no row matches, and the sum is 0.
                        var sum = body.Where(t => t.id_pay == pays.FirstOrDefault(x => x.flag_type == id)?.id).Sum(t => t.je).Digit(je_print_digit);
                        // Zero totals are skipped, so pay types unused in the shift print nothing.
                        if (sum != 0)
                        {
                            printer.NewRow();
                            printer.PrintText((pays.FirstOrDefault(x => x.flag_type == id)?.mc ?? "") + "缴款:" + sum, 9, StringAlignment.Near);
                        }
                    }



                    // Blank adds that many single-space rows before Finish.
                    if (blank > 0)
                    {
                        for (int i = 0; i < blank; i++)
                        {
                            printer.NewRow();
                            printer.PrintText(" ", 9, StringAlignment.Near);
                        }
                    }

                    // Finish closes this copy only after all rows have been added.
                    printer.NewRow();
                    printer.Finish();
                }

                // This is reached only after every copy has been finished.
                result.Success = true;
            }
            catch (Exception ex)
            {
                // Copies already finished before the exception stay printed. The message is
                // returned and the error logged.
                result.Success = false;
                result.Message.Add(ex.Message);
                Log.Error(ex);
            }

            return result;
        }
    }
}
