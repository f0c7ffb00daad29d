/*
 * Builds and prints small receipts for member time-card purchases and refunds, time-card renewals
 * and member level upgrades, and sends checkout receipts to Print_Jzd. Print_Hyck and Print_HyCkXf
 * first look up a print template by type and hand the whole job to PrinterOnlineBLL when its
 * flag_online is 1. Otherwise, each Print_ method reads its inputs from a Hashtable and checks
 * that a printer exists. It then picks a driverless printer (template Style "2") or a factory
 * printer for the default printer, and writes rows through IPrinter's NewRow, PrintText and
 * PrintLine. It ends with Finish, or with FinishImage when output_image is "1". JZ_Print fills in
 * product details for checkout lines on a background task before calling Print_Jzd.
 */
using DAL;
using Model;
using Model.Enums;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Utility;

namespace BLL
{
    public partial class PrinterBLL : BaseBLL
    {
        /// <summary>
        /// 小票打印-会员开卡
        /// </summary>
        /// <param name="ht"></param>
        /// <param name="isTest"></param>
        /// <returns></returns>
        public BaseResult Print_Hyck(Hashtable ht, bool isTest = false)
        {
            // Success is set to true only after the receipt is finished; the catch path never sets
            // it and only appends the exception message, so callers must check Success rather than
            // the message list.
            BaseResult baseResult = new BaseResult();
            try
            {
                Ts_Print_Template printCfgEntity = null;
                // Only the exact title "会员退次卡" switches the template type to the refund voucher;
                // every other title, including a missing key, keeps 会员开卡.
                var printType = Printtype.会员开卡;
                if (ht.ContainsKey("title") && ht["title"].ToString() == "会员退次卡")
                {
                    printType = Printtype.会员退次卡凭证;
                }
                // FirstOrDefault yields null when no template row exists; the later checks use ?.
                // so a missing template falls through to default-printer printing instead of
                // failing.
                printCfgEntity = new Ts_Print_TemplateDAL(dbType).Get(new
                {
                    printtype = printType
                }).FirstOrDefault();

                // With an online template the same Hashtable and isTest go to PrinterOnlineBLL and
                // its result is returned directly; nothing below runs.
                if (printCfgEntity?.flag_online == 1)
                    return new PrinterOnlineBLL().Print_(ht, printCfgEntity, printType, isTest);

                //创建打印信息对象

                var member = ht["member"] as Member;
                // Starts as an empty list so the purchase loop has nothing to print when "line" is
                // absent; if present, the value must be a List<Tb_Hy_TimeCard_Query>, because as
                // yields null for any other type.
                var timescard_list = new List<Tb_Hy_TimeCard_Query>();
                if (ht.ContainsKey("line"))
                {
                    timescard_list = ht["line"] as List<Tb_Hy_TimeCard_Query>;
                }
                // Defaults to a new Timescard_Query so the non-purchase summary prints that
                // object's default values when the key is missing.
                var line_Timescard_Query = new Timescard_Query();
                if (ht.ContainsKey("line_Timescard_Query"))
                {
                    line_Timescard_Query = ht["line_Timescard_Query"] as Timescard_Query;
                }
                // "dh" and "title" are required: the Hashtable indexer returns null for a missing
                // key and ToString then throws, which lands in the catch below.
                var orderId = ht["dh"].ToString();
                var title = ht["title"].ToString();
                // The operator is looked up by the current user's id; if no row comes back, the
                // later dbUser.name access throws.
                var dbUser = new Tb_UserBLL().GetItem(new { id = id_user });
                // The printed time is the moment of printing, not the time of the card operation.
                var time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                decimal je = 0;
                if (ht.ContainsKey("je"))
                {
                    // A value that does not parse leaves je at 0, so the printed totals show zero
                    // rather than failing.
                    decimal.TryParse(ht["je"].ToString(), out je);
                }

                var pay_type = "";
                if (ht.ContainsKey("pay_type"))
                {
                    pay_type = ht["pay_type"].ToString();
                }
                List<Td_Pos_Sk> sks = null;
                if (ht.ContainsKey("sks"))
                    sks = ht["sks"] as List<Td_Pos_Sk>;
                Tb_User jbr = null;
                if (ht.ContainsKey("jbr"))
                    jbr = ht["jbr"] as Tb_User;
                // All payment types are loaded once so each sks row can be named by its id_pay
                // further down.
                List<Tb_Pay> pays = new Tb_PayBLL().Get();
                Log.Info(string.Format("打印" + title + ", 单号:" + orderId + " "));

                //纸张宽度
                PrintDocument pd = new PrintDocument();
                // A new PrintDocument's settings name the system default printer; an empty name
                // means no default printer is set.
                string PrinterName = pd.PrinterSettings.PrinterName;
                // Paper width is fixed at 58 mm for every receipt in this method.
                PaperWidth width = PaperWidth.mm58;
                // "1" sends the receipt to a PNG image; any value other than "0" also skips the
                // no-printer check below, but only "1" makes FinishImage run.
                string output_image = "0";
                if (ht.ContainsKey("output_image"))
                {
                    output_image = ht["output_image"].ToString();
                }
                // A missing template with no default printer has no printer either.
                if (string.IsNullOrEmpty(PrinterName) && printCfgEntity?.Style != "2" && output_image == "0")
                {
                    baseResult.Success = false;
                    baseResult.Message.Add("未设置打印机");
                    return baseResult;
                }
                // For image output the fetched template is switched to Style "1" and pointed at a
                // PNG in the application folder named by order id, e.g. order "HY001" gives
                // "<base>\HY001.png"; Style "1" also makes the next branch pick the factory
                // printer.
                if (output_image == "1" && printCfgEntity != null)
                {
                    printCfgEntity.Style = "1";
                    printCfgEntity.PrintName = AppDomain.CurrentDomain.BaseDirectory + "\\" + orderId + ".png";
                }
                IPrinter ptp;
                // Style "2" selects the driverless printer; any other style, or no template at
                // all, uses the factory printer for the default printer name.
                if (printCfgEntity?.Style == "2")
                {
                    ptp = new NoDriverPrint(width);
                }
                else
                {
                    ptp = new PrinterFactory().GetPrinter(PrinterName, width);
                }
                // Body rows use size 9; only the title is printed at 16 and centred.
                int fontSize = 9;
                //打印

                //标题
                ptp.NewRow();
                ptp.PrintText(title, 16, StringAlignment.Center);

                ptp.NewRow();
                ptp.PrintText("时间：" + time, fontSize);

                //单号
                ptp.NewRow();
                ptp.PrintText("单号：" + orderId, fontSize);

                //操作员
                ptp.NewRow();
                // Operator is printed as name with bm in brackets.
                ptp.PrintText("操作员：" + dbUser.name + "(" + dbUser.bm + ")", fontSize);



                // Salesperson row appears only when "jbr" holds a Tb_User.
                if (jbr != null)
                {
                    ptp.NewRow();
                    ptp.PrintText("营业员：" + jbr.name + "(" + jbr.bm + ")", fontSize);
                }

                //会员姓名
                var str_member_name = member?.baseinfo.name;
                // Two-character names keep the first character, e.g. "张三" prints "张*"; longer
                // names hide only the second character, e.g. "欧阳修" prints "欧*修"; one-character
                // names print unchanged and a null name prints empty.
                if (str_member_name?.Length == 2)
                {
                    str_member_name = str_member_name.Substring(0, 1) + "*";
                }
                else if (str_member_name?.Length > 2)
                {
                    str_member_name = str_member_name.Substring(0, 1) + "*" + str_member_name.Substring(2);
                }
                ptp.NewRow();
                ptp.PrintText("会员姓名：" + str_member_name, fontSize);

                //会员电话
                var str_member_phone = member?.baseinfo.phone;
                // Only 11-character phones are masked, keeping the first 3 and last 4, e.g.
                // "13812345678" prints "138****5678"; other lengths print as stored.
                if (!string.IsNullOrEmpty(str_member_phone) && str_member_phone.Length == 11)
                {
                    str_member_phone = str_member_phone.Substring(0, 3) + "****" + str_member_phone.Substring(7);
                }
                ptp.NewRow();
                ptp.PrintText("会员电话：" + str_member_phone, fontSize);

                //会员卡号
                var str_member_membercard = member?.baseinfo.membercard;
                // Cards longer than 4 characters have their first four replaced, e.g. "12345678"
                // prints "****5678"; cards of 4 or fewer print in full.
                if (!string.IsNullOrEmpty(str_member_membercard) && str_member_membercard.Length > 4)
                {
                    str_member_membercard = "****" + str_member_membercard.Substring(4);
                }
                ptp.NewRow();
                ptp.PrintText("会员卡号：" + str_member_membercard, fontSize);

                ptp.NewRow();
                ptp.PrintLine(fontSize);

                //明细行信息打印
                if (title == "会员次卡购买")
                {
                    ptp.NewRow();
                    // The four columns take widths 0.4, 0.2, 0.2 and 0.2 of the paper at start
                    // offsets 0, 0.4, 0.6 and 0.8, so they fill the row exactly; the data rows
                    // below must use the same pairs to line up.
                    ptp.PrintText("次卡项目", fontSize, StringAlignment.Near, (float)0.4, 0, false, true);
                    ptp.PrintText("次数", fontSize, StringAlignment.Near, (float)0.2, (float)0.4, false, true);
                    ptp.PrintText("数量", fontSize, StringAlignment.Near, (float)0.2, (float)0.6, false, true);
                    ptp.PrintText("金额", fontSize, StringAlignment.Near, (float)0.2, (float)0.8, false, true);
                    ptp.NewRow();
                    ptp.PrintLine(fontSize);

                    foreach (var item in timescard_list)
                    {
                        ptp.NewRow();
                        ptp.PrintText(item.mc, fontSize, StringAlignment.Near, (float)0.4, 0, false, true);
                        ptp.PrintText(item.times + "次", fontSize, StringAlignment.Near, (float)0.2, (float)0.4, false,
                            true);
                        // "0.####" keeps up to four decimals and drops trailing zeros, e.g. 2.5000
                        // prints "2.5" and 3 prints "3".
                        ptp.PrintText(item.sl.ToString("0.####"), fontSize, StringAlignment.Near, (float)0.2,
                            (float)0.6, false, true);
                        // Line amount is unit price times quantity passed through Digit with
                        // je_print_digit, e.g. dj_xs 30 and sl 2 give 60 before Digit.
                        ptp.PrintText((item.dj_xs * item.sl).Digit(je_print_digit).ToString(), fontSize, StringAlignment.Near, (float)0.2, (float)0.8, false,
                            true);
                    }
                }
                else
                {
                    ptp.NewRow();
                    // Non-purchase titles print one card summary: total times_in, available
                    // times_qm, used times_out and the purchase amount dj_xs.
                    ptp.PrintText("次卡项目：" + line_Timescard_Query.timecard_name, fontSize);
                    ptp.NewRow();
                    ptp.PrintText(string.Format("总次数：{0}", line_Timescard_Query.times_in), fontSize);
                    ptp.NewRow();
                    ptp.PrintText(string.Format("可用次数：{0}", line_Timescard_Query.times_qm), fontSize);
                    ptp.NewRow();
                    ptp.PrintText(string.Format("已用次数：{0}", line_Timescard_Query.times_out), fontSize);
                    ptp.NewRow();
                    ptp.PrintText(string.Format("购买金额：{0}", line_Timescard_Query.dj_xs.Digit(je_print_digit)),
                        fontSize);
                }

                ptp.NewRow();
                ptp.PrintLine(fontSize);

                if (title == "会员次卡购买")
                {
                    //总金额
                    ptp.NewRow();
                    // The total is the je passed in, not a sum of the detail lines, so the two can
                    // differ if the caller's values disagree.
                    ptp.PrintText(string.Format("总金额：{0}", je.Digit(je_print_digit)), fontSize);

                    //付款方式打印
                    if (sks != null)
                    {
                        foreach (Td_Pos_Sk item in sks)
                        {
                            // Each id_pay must exist in the loaded payment types; otherwise
                            // FirstOrDefault returns null, .mc throws and the whole receipt ends
                            // in the catch.
                            var pay = pays.FirstOrDefault(a => a.id == item.id_pay).mc;
                            //付款方式
                            ptp.NewRow();
                            // Zero or positive amounts print under the payment name; a negative
                            // amount is change and prints as its absolute value, e.g. -5 prints
                            // "找零：5".
                            if (item.je >= 0)
                            {
                                //收款
                                ptp.PrintText(string.Format("{0}：{1}", pay, item.je.Digit(je_print_digit)), fontSize);
                            }
                            else
                            {
                                //找零
                                ptp.PrintText(string.Format("找零：{0}", Math.Abs(item.je).Digit(je_print_digit)), fontSize);
                            }
                        }
                    }
                }
                else
                {
                    //退卡金额
                    ptp.NewRow();
                    // The refund amount and the payment line both print the same je; pay_type is
                    // empty when the key is missing, leaving only the colon and amount.
                    ptp.PrintText(string.Format("退卡金额：{0}", je.Digit(je_print_digit)), fontSize);

                    //付款方式
                    ptp.NewRow();
                    ptp.PrintText(string.Format("{0}：{1}", pay_type, je.Digit(je_print_digit)), fontSize);
                }

                ptp.NewRow();
                ptp.PrintLine(9);

                if (title == "会员次卡购买")
                {
                    //谢谢惠顾
                    ptp.NewRow();
                    ptp.PrintText("谢谢惠顾！", fontSize);
                }

                // Three empty rows leave blank space after the last text.
                ptp.NewRow();
                ptp.NewRow();
                ptp.NewRow();

                // Image output ends with FinishImage keyed by the order id; every other value ends
                // with Finish and an empty argument.
                if (output_image == "1")
                    ptp.FinishImage(orderId);
                else
                    ptp.Finish("");
                baseResult.Success = true;
            }
            catch (Exception ex)
            {
                baseResult.Message.Add(ex.Message);
                Log.Error(ex);
            }
            return baseResult;
        }
        /// <summary>
        /// 小票打印-会员次卡续费
        /// </summary>
        /// <param name="ht"></param>
        /// <param name="isTest"></param>
        /// <returns></returns>
        public BaseResult Print_HyCkXf(Hashtable ht, bool isTest = false)
        {
            // Success becomes true only at the end; the catch adds the message and leaves Success
            // untouched.
            BaseResult baseResult = new BaseResult();
            try
            {
                //纸张宽度
                var pd = new PrintDocument();
                var PrinterName = pd.PrinterSettings.PrinterName;
                PaperWidth width = PaperWidth.mm58;

                Ts_Print_Template printCfgEntity = null;
                // Renewal receipts use the 会员次卡续费 template type, checked for online printing the
                // same way as the opening receipt.
                var printType = Printtype.会员次卡续费;
                printCfgEntity = new Ts_Print_TemplateDAL(dbType).Get(new
                {
                    printtype = printType
                }).FirstOrDefault();

                if (printCfgEntity?.flag_online == 1)
                    return new PrinterOnlineBLL().Print_(ht, printCfgEntity, printType, isTest);

                //创建打印信息对象
                var member = ht["member"] as Member;
                // "timescards" is required; a missing or wrongly typed value makes the later
                // foreach throw into the catch.
                var timescards = ht["timescards"] as List<Timescard_Query>;

                var orderId = ht["dh"].ToString();
                var title = ht["title"].ToString();
                var dbUser = new Tb_UserBLL().GetItem(new { id = id_user });
                var time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                var output_image = "0";
                if (ht.ContainsKey("output_image"))
                {
                    output_image = ht["output_image"].ToString();
                }


                Log.Info(string.Format("打印" + title + ", 单号:" + orderId + " "));

                // Unlike the opening receipt, a missing template is an error here, so the checks
                // below may use printCfgEntity without ?.
                if (printCfgEntity == null)
                {
                    baseResult.Success = false;
                    baseResult.Message.Add("请先设置小票打印模板");
                    return baseResult;
                }
                if (printCfgEntity != null)
                {
                    // Style "0" means the template is set to not print; image output still
                    // proceeds despite it.
                    if (printCfgEntity.Style == "0" && output_image == "0")
                    {
                        baseResult.Success = false;
                        baseResult.Message.Add("设置的打印方式为不打印");
                        return baseResult;
                    }
                }
                if (string.IsNullOrEmpty(PrinterName) && printCfgEntity.Style != "2" && output_image == "0")
                {
                    baseResult.Success = false;
                    baseResult.Message.Add("未设置打印机");
                    return baseResult;
                }
                // Image output rewrites the template to Style "1" with a PNG path named by order
                // id, which routes the job to the factory printer below.
                if (output_image == "1")
                {
                    printCfgEntity.Style = "1";
                    printCfgEntity.PrintName = AppDomain.CurrentDomain.BaseDirectory + "\\" + orderId + ".png";
                }
                IPrinter ptp;
                if (printCfgEntity.Style == "2")
                {
                    ptp = new NoDriverPrint(width);
                }
                else
                {
                    ptp = new PrinterFactory().GetPrinter(PrinterName, width);
                }
                int fontSize = 9;
                //打印

                //标题
                ptp.NewRow();
                ptp.PrintText(title, 16, StringAlignment.Center);

                ptp.NewRow();
                ptp.PrintText("时间：" + time, fontSize);

                //单号
                ptp.NewRow();
                ptp.PrintText("单号：" + orderId, fontSize);

                //操作员
                ptp.NewRow();
                // Only the operator name is printed here, without bm.
                ptp.PrintText("操作员：" + dbUser.name, fontSize);
                //会员姓名
                var str_member_name = member?.baseinfo.name;
                if (str_member_name?.Length == 2)
                {
                    str_member_name = str_member_name.Substring(0, 1) + "*";
                }
                else if (str_member_name?.Length > 2)
                {
                    str_member_name = str_member_name.Substring(0, 1) + "*" + str_member_name.Substring(2);
                }
                ptp.NewRow();
                ptp.PrintText("会员姓名：" + str_member_name, fontSize);


                //会员电话
                var str_member_phone = member?.baseinfo.phone;
                if (!string.IsNullOrEmpty(str_member_phone) && str_member_phone.Length == 11)
                {
                    str_member_phone = str_member_phone.Substring(0, 3) + "****" + str_member_phone.Substring(7);
                }
                ptp.NewRow();
                ptp.PrintText("会员电话：" + str_member_phone, fontSize);


                //会员卡号
                var str_member_membercard = member?.baseinfo.membercard;
                // Every character except the last four becomes "*", keeping the card's length,
                // e.g. "1234567890" prints "******7890"; cnt is simply Length - 4.
                if (!string.IsNullOrEmpty(str_member_membercard) && str_member_membercard.Length > 4)
                {
                    int cnt = str_member_membercard.Substring(0, str_member_membercard.Length - 4).Length;
                    var sbSzkh = new StringBuilder();
                    for (int j = 0; j < cnt; j++)
                    {
                        sbSzkh.Append("*");
                    }
                    sbSzkh.Append(str_member_membercard.Substring(str_member_membercard.Length - 4, 4));
                    str_member_membercard = sbSzkh.ToString();
                }
                ptp.NewRow();
                ptp.PrintText("会员卡号：" + str_member_membercard, fontSize);

                ptp.NewRow();
                ptp.PrintLine(fontSize);

                //明细行信息打印
                ptp.NewRow();
                //第一行:次卡明细信息
                //次卡项目
                ptp.PrintText("次卡项目", fontSize, StringAlignment.Near, (float)0.5, 0, false, true);
                ptp.PrintText("次数", fontSize, StringAlignment.Near, (float)0.2, (float)0.5, false, true);
                ptp.PrintText("剩余次数", fontSize, StringAlignment.Near, (float)0.3, (float)0.7, false, true);


                ptp.NewRow();
                ptp.PrintLine(fontSize);
                foreach (var item in timescards)
                {
                    ptp.NewRow();
                    ptp.PrintText(item.timecard_name, fontSize, StringAlignment.Near, (float)0.5, 0, false, true);
                    ptp.PrintText(string.Format("{0}次", item.num), fontSize, StringAlignment.Near, (float)0.2, (float)0.5, false, true);
                    // The third column prints times_qm minus num, e.g. times_qm 10 and num 3 print
                    // "3次" and "7次".
                    ptp.PrintText(string.Format("{0}次", item.times_qm - item.num), fontSize, StringAlignment.Near, (float)0.3, (float)0.7,
                        false, true);
                }
                ptp.NewRow();
                ptp.PrintLine(fontSize);

                //谢谢惠顾
                ptp.NewRow();
                ptp.PrintText("谢谢惠顾！", fontSize);

                ptp.NewRow();
                ptp.NewRow();
                ptp.NewRow();

                if (output_image == "1")
                    ptp.FinishImage(orderId);
                else
                    ptp.Finish("");
                baseResult.Success = true;
            }
            catch (Exception ex)
            {
                baseResult.Message.Add(ex.Message);
                Log.Error(ex);
            }
            return baseResult;
        }
        /// <summary>
        /// 重写联打方式 会员升级
        /// </summary>
        /// <param name="ht"></param>
        public BaseResult Print_Hyup(Hashtable ht)
        {
            // Has no online-template branch and no isTest flag; the template is fetched by the
            // literal printtype "100".
            BaseResult result = new BaseResult();
            try
            {
                var member = ht["member"] as Member;
                var orderId = ht["dh"].ToString();
                var title = ht["title"].ToString();
                var dbUser = new Tb_UserBLL().GetItem(new { id = id_user });
                var time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                Tb_User jbr = null;
                if (ht.ContainsKey("jbr"))
                    jbr = ht["jbr"] as Tb_User;
                // The new level and old level are read only if present, but the rows after the
                // divider dereference both, so a missing "new_buy_hy" or "old_hyfl" throws into
                // the catch and no receipt is finished.
                buy_hyfl buy_hy = null;
                if (ht.ContainsKey("new_buy_hy"))
                    buy_hy = ht["new_buy_hy"] as buy_hyfl;
                Tb_Hyfl oldHyfl = null;
                if (ht.ContainsKey("old_hyfl"))
                    oldHyfl = ht["old_hyfl"] as Tb_Hyfl;
                var output_image = "0";
                if (ht.ContainsKey("output_image"))
                {
                    output_image = ht["output_image"].ToString();
                }
                Log.Info(string.Format("打印" + title + ", 单号:" + orderId + " "));

                //纸张宽度
                PrintDocument pd = new PrintDocument();
                string PrinterName = pd.PrinterSettings.PrinterName;
                PaperWidth width = PaperWidth.mm58;
                //获取打印配置实体
                Ts_Print_Template printCfgEntity = new Ts_Print_TemplateDAL(dbType).Get(new
                {
                    printtype = "100"
                }).FirstOrDefault();
                // The image-output rewrite happens before the printer check here; output_image "1"
                // skips that check either way.
                if (output_image == "1" && printCfgEntity != null)
                {
                    printCfgEntity.Style = "1";
                    printCfgEntity.PrintName = AppDomain.CurrentDomain.BaseDirectory + "\\" + orderId + ".png";
                }
                // A missing template passes Style != "2" through ?., so without a default printer
                // or image output the method stops with the no-printer message.
                if (string.IsNullOrEmpty(PrinterName) && printCfgEntity?.Style != "2" && output_image == "0")
                {
                    result.Success = false;
                    result.Message.Add("未设置打印机");
                    return result;
                }
                IPrinter ptp;
                if (printCfgEntity?.Style == "2")
                {
                    ptp = new NoDriverPrint(width);
                }
                else
                {
                    ptp = new PrinterFactory().GetPrinter(PrinterName, width);
                }
                int fontSize = 9;

                //打印

                //标题
                ptp.NewRow();
                ptp.PrintText(title, 16, StringAlignment.Center);

                ptp.NewRow();
                ptp.PrintText("时间：" + time, fontSize);

                //单号
                ptp.NewRow();
                ptp.PrintText("单号：" + orderId, fontSize);

                //操作员
                ptp.NewRow();
                ptp.PrintText("操作员：" + dbUser.name + "(" + dbUser.bm + ")", fontSize);



                if (jbr != null)
                {
                    ptp.NewRow();
                    ptp.PrintText("营业员：" + jbr.name + "(" + jbr.bm + ")", fontSize);
                }

                //会员姓名
                var str_member_name = member?.baseinfo.name;
                if (str_member_name?.Length == 2)
                {
                    str_member_name = str_member_name.Substring(0, 1) + "*";
                }
                else if (str_member_name?.Length > 2)
                {
                    str_member_name = str_member_name.Substring(0, 1) + "*" + str_member_name.Substring(2);
                }
                ptp.NewRow();
                ptp.PrintText("会员姓名：" + str_member_name, fontSize);

                //会员电话
                var str_member_phone = member?.baseinfo.phone;
                if (!string.IsNullOrEmpty(str_member_phone) && str_member_phone.Length == 11)
                {
                    str_member_phone = str_member_phone.Substring(0, 3) + "****" + str_member_phone.Substring(7);
                }
                ptp.NewRow();
                ptp.PrintText("会员电话：" + str_member_phone, fontSize);

                //会员卡号
                var str_member_membercard = member?.baseinfo.membercard;
                if (!string.IsNullOrEmpty(str_member_membercard) && str_member_membercard.Length > 4)
                {
                    str_member_membercard = "****" + str_member_membercard.Substring(4);
                }
                ptp.NewRow();
                ptp.PrintText("会员卡号：" + str_member_membercard, fontSize);

                ptp.NewRow();
                ptp.PrintLine(fontSize);

                ptp.NewRow();
                // Prints the old level name, the new level name and the new expiry as returned by
                // buy_hy.expired_yearhy, with no date formatting applied here.
                ptp.PrintText("原会员等级：" + oldHyfl.mc, fontSize);
                ptp.NewRow();
                ptp.PrintText("现会员等级：" + buy_hy.mc_hyfl, fontSize);
                ptp.NewRow();
                ptp.PrintText("有效期：" + buy_hy.expired_yearhy, fontSize);
                ptp.NewRow();
                ptp.PrintLine(fontSize);

                //谢谢惠顾
                ptp.NewRow();
                ptp.PrintText("谢谢惠顾！", fontSize);

                ptp.NewRow();
                ptp.NewRow();
                ptp.NewRow();

                if (output_image == "1")
                    ptp.FinishImage(orderId);
                else
                    ptp.Finish("");
                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Message.Add(ex.Message);
                Log.Error(ex);
            }
            return result;
        }

        /// <summary>
        /// Declared async void, so callers cannot await it or see its outcome; control returns to
        /// the caller at the await and the printing result ends up only in the log.
        /// </summary>
        public async void JZ_Print(List<Line> _lines, Td_Pos_1 _head, List<Td_Pos_2> _body, List<Td_Pos_Sk> _sks, Member _member, List<Timescard_Query> _timescard, bool test_model = false)
        {
            // br starts as Success true and stays so if an exception is caught before Print_Jzd
            // returns, since the catches only log.
            BaseResult br = new BaseResult()
            {
                Success = true
            };
            // All lookups and the print call run on a thread-pool thread through Task.Run.
            var result = await Task.Run(() =>
            {
                try
                {
                    var db_shopsp = new Tb_ShopspBLL();
                    // datasource holds Line items produced from _body by Mapper; all later edits
                    // apply to these, not to _body.
                    var datasource = _body.Mapper<Line, Td_Pos_2>();
                    foreach (var item in datasource)
                    {
                        // Processes the first datasource row with this item's id, which is the
                        // item itself when ids are unique.
                        var line = datasource.FirstOrDefault(t => t.id == item.id);
                        if (line != null)
                        {
                            //无码商品处理
                            if (line.id_sp == "0" && line.id_shopsp == "0")
                            {
                                line.mc = "无码商品";
                                line.gg = "个";
                            }
                            else//非无码商品接着处理
                            {
                                // One product query per line; when none is found, the ?. reads
                                // leave mc, id_spfl, gg, barcode and dw null.
                                var shopsp = db_shopsp.GetItem(new { id = line.id_shopsp });
                                line.mc = shopsp?.mc;
                                line.id_spfl = shopsp?.id_spfl;
                                line.gg = shopsp?.gg;
                                // Only an empty-string product barcode falls back to the barcode
                                // of the first _lines entry with the same id_sp; a null barcode
                                // takes the else branch and stays null.
                                if (shopsp?.barcode == "")
                                {
                                    var my_line = _lines.FirstOrDefault(a => a.id_sp == line.id_sp);
                                    if (my_line != null)
                                        line.barcode = my_line?.barcode;
                                }
                                else
                                {
                                    line.barcode = shopsp?.barcode;
                                }
                                line.dw = shopsp?.dw;
                            }
                        }
                    }

                    // Print_Jzd receives the head under "_head", the enriched lines under "_lines"
                    // and the payments under "_sks".
                    var data = new Hashtable {
                        { "_head", _head},
                        { "_lines", datasource },
                        { "_sks", _sks }
                    };
                    if (test_model)
                    {
                        data.Add("test_model", "练习模式");
                    }
                    // With time cards passed in, every line whose id_timecard is not "" gets
                    // "(次卡)" appended, and a null id_timecard also differs from "" and is
                    // suffixed; the card list goes in as "timescards_total".
                    if (_timescard != null)
                    {
                        foreach (var line in datasource)
                        {
                            if (line.id_timecard != "")
                            {
                                line.mc = line.mc + "(次卡)";
                            }
                        }

                        data.Add("timescards_total", _timescard);
                    }
                    if (_member != null)
                    {
                        data.Add("member", _member);
                    }

                    Log.Info("结账时小票打印 begin");
                    // br takes Print_Jzd's result; its first message, if any, is logged after the
                    // call.
                    br = Print_Jzd(data);
                    Log.Info("结账时小票打印 end " + br.Message.FirstOrDefault());

                }
                catch (InvalidOperationException ioe)
                {
                    // Both catches log through Log.Info rather than Log.Error, with the exception
                    // message and stack trace.
                    Log.Info("FrmPayment.Print.InvalidOperationException" + ioe.Message + ioe.StackTrace);
                }
                catch (Exception ex)
                {
                    Log.Info("FrmPayment.Print" + ex.Message + ex.StackTrace);
                }
                return br;
            });
            // The result is stored only in this local, so nothing outside the method receives it.
            br = result;
        }
    }
}
