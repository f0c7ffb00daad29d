/*
 * Prints member-related receipts on small paper: point adjustments, consignment and pickup slips,
 * recharge gift slips, and deposit or repayment slips. Each method reads its inputs from a
 * Hashtable and picks a printer name, paper width and template style. It then obtains an IPrinter
 * from PrinterFactory and builds the slip row by row, calling NewRow before each PrintText,
 * PrintLine or PrintImage, and ends with Finish or FinishImage. Exceptions inside a method are
 * caught, logged and reported through the returned BaseResult's messages instead of being thrown.
 * The methods rely on class state such as the current user id, shop, database type and the print
 * digit settings.
 */
using Model;
using Model.Enums;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using Utility;
using DAL;


namespace BLL
{
    public partial class PrinterBLL : BaseBLL

    {

        /// <summary>

        /// 会员积分调整单打印

        /// </summary>

        /// <param name="ht"></param>
      
        /// <returns></returns>

        public BaseResult Print_HyJfTz(Hashtable ht, bool isTest= false)

        {
            // The same object is returned from the catch block. The catch adds the exception
            // message but does not set Success, so Success keeps whatever value BaseResult starts
            // with.
            BaseResult baseResult = new BaseResult();
            try

            {
                // A missing value or one that is not a Member gives null here. The name and phone
                // rows then print only their labels, because the null-conditional access yields
                // null.
                Member member = ht["member"] as Member;

                decimal beforeVal = 0;

                // TryParse leaves 0 when the text is not a number. A missing key makes ht[...]
                // null, so ToString throws and control goes to the catch; the same holds for jf
                // and afterVal.
                decimal.TryParse(ht["beforeVal"].ToString(), out beforeVal);



                decimal jf = 0;

                decimal.TryParse(ht["jf"].ToString(), out jf);

                decimal afterVal = 0;

                decimal.TryParse(ht["afterVal"].ToString(), out afterVal);

                // The operator row reads user.name, so the current user id must resolve to a
                // record.
                Tb_User user = new Tb_UserBLL().GetItem(new ModelEnumClass<string>(id_user));



                string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                // Only the default printer of a new PrintDocument is used here, because this
                // method never reads the template's PrintName. The paper width is fixed at 58 mm.
                var pd = new PrintDocument();
                var printName = pd.PrinterSettings.PrinterName;
                PaperWidth type = PaperWidth.mm58;
                // Looks up the template for the point-adjustment slip type. When that template is
                // flagged for online printing, the whole job goes to PrinterOnlineBLL and its
                // result is returned, skipping every local step below.
                Ts_Print_Template template = new Ts_Print_TemplateDAL(dbType).Get(new ModelEnumClass<int>((int)Printtype.HYJFTZD)).FirstOrDefault();
                //使用在线打印
                if (template != null&&template?.flag_online==1)
                {
                    return  new PrinterOnlineBLL().Print_(ht, template, Printtype.HYJFTZD,isTest);
                }
                else   if (template == null)
                {
                    // With no dedicated template, the consignment slip template supplies the style
                    // and font instead.
                    template = new Ts_Print_TemplateDAL(dbType).Get(new ModelEnumClass<int>((int)Printtype.JC)).FirstOrDefault();
                }
                // Style "0" means the print mode is set to not print, and the method returns a
                // failure result with that message.
                if (template !=null&&template.Style == "0")
                {
                    baseResult.Success = false;
                    baseResult.Message.Add("设置的打印方式为不打印");
                    return baseResult;
                }
                // An empty printer name is accepted only when the style is "2"; every other style
                // needs a printer.
                if (string.IsNullOrEmpty(printName) && template.Style!="2")
                {
                    baseResult.Success = false;
                    baseResult.Message.Add("未设置打印机");
                    return baseResult;
                }
                IPrinter printer = new PrinterFactory().GetPrinter(printName, type, null, template.Style, template.FontFamily);
                printer.NewRow();

                printer.PrintText("会员积分调整", 20, StringAlignment.Center);
                printer.NewRow();
                printer.PrintText("时间：" + time, 12, StringAlignment.Near);
                printer.NewRow();
                printer.PrintText("操作员：" + user.name, 12, StringAlignment.Near);
                printer.NewRow();
                printer.PrintText("会员姓名：" + member?.baseinfo.name, 12, StringAlignment.Near);
                printer.NewRow();
                printer.PrintText("会员电话：" + member?.baseinfo.phone, 12, StringAlignment.Near);

                printer.NewRow();
                printer.PrintLine(9);
                printer.NewRow();
                // Each figure is rounded with je_print_digit before printing. For example,
                // beforeVal 100, jf 20 and afterVal 120 print in that order. afterVal is printed
                // as passed in and is not computed from the other two.
                printer.PrintText(string.Format("调整前积分：{0}", beforeVal.Digit(je_print_digit)), 12, StringAlignment.Near);
                printer.NewRow();
                printer.PrintText(string.Format("调整积分：{0}", jf.Digit(je_print_digit)), 12, StringAlignment.Near);
                printer.NewRow();
                printer.PrintText(string.Format("调整后积分：{0}", afterVal.Digit(je_print_digit)), 12, StringAlignment.Near);
                printer.NewRow();
                printer.PrintLine(9);
                printer.NewRow();
                printer.Finish();

                baseResult.Success = true;
                return baseResult;
            }
            catch (Exception e)
            {
                baseResult.Message.Add(e.Message);
                Log.Error(e);

            }
            return baseResult;

        }
        /// <summary>

        /// 寄货单、取货单打印

        /// </summary>

        /// <param name="ht"></param>

        /// <returns></returns>

        public BaseResult Print_JC(Hashtable ht)

        {
            // Prints a consignment (寄货单) or pickup (取货单) slip, with the title in ht choosing which
            // item table is printed. Any other title prints only the header and the footer.
            BaseResult baseResult = new BaseResult();
            try

            {
                // Receipt settings come from config record "100", whose id_template names the
                // template. If either record is missing, the method stops with a message asking
                // for receipt setup or reporting that the template was not found.
                Ts_Print_Config cfg = new Ts_Print_ConfigBLL().Get(new ModelEnumClass<string>("100")).FirstOrDefault();
                if (cfg == null)

                {
                    baseResult.Success = false;
                    baseResult.Message.Add("请先进行小票打印设置");
                    Log.Info("请先进行小票打印设置");

                    return baseResult;
                }

                Ts_Print_Template template = new Ts_Print_TemplateDAL(dbType).Get(new ModelEnumClass<string>(cfg.id_template)).FirstOrDefault();
                if (template == null)

                {
                    baseResult.Success = false;
                    baseResult.Message.Add("未找到小票打印模板");
                    Log.Info("未找到小票打印模板");

                    return baseResult;
                }

                // All five keys must be present. A missing one throws on ToString, and the catch
                // returns the error message.
                string dh = ht["dh"].ToString();
                string title = ht["title"].ToString();
                string name = ht["name"].ToString();
                string phone = ht["phone"].ToString();
                string time = ht["date"].ToString();

                Tb_User user = new Tb_UserBLL().GetItem(new ModelEnumClass<string>(id_user));



                var pd = new PrintDocument();

                var printName = pd.PrinterSettings.PrinterName;
                PaperWidth type = PaperWidth.mm58;

                // A printer name on the template overrides the default printer; the paper width
                // stays at 58 mm.
                if (!string.IsNullOrEmpty(template.PrintName))

                {
                    printName = template.PrintName;
                }

                IPrinter printer = new PrinterFactory().GetPrinter(printName, type, null, template.Style, template.FontFamily);
                var fontSize = 9;
                printer.NewRow();

                printer.PrintText(title, 16, StringAlignment.Center);

                printer.NewRow();

                // Prints an empty centred row when the shop name is null.
                printer.PrintText(shop.mc ?? "", 12, StringAlignment.Center);

                printer.NewRow();
                printer.PrintText("单号：" + dh, fontSize, StringAlignment.Near);

                printer.NewRow();
                printer.PrintText("收银员：" + user.name, fontSize, StringAlignment.Near);

                printer.NewRow();

                printer.PrintText("时间：" + time, fontSize, StringAlignment.Near);


                // Masks the second character of the member name. "AB" becomes "A*", "ABC" becomes
                // "A*C" and "ABCD" becomes "A*CD"; a one-character or empty name prints unchanged.
                var nameStr = name;
                if (nameStr.Length == 2)

                {
                    nameStr = nameStr.Substring(0, 1) + "*";
                }

                else if (nameStr.Length > 2)

                {
                    nameStr = nameStr.Substring(0, 1) + "*" + nameStr.Substring(2);
                }

                printer.NewRow();
                printer.PrintText("会员姓名：" + nameStr, fontSize, StringAlignment.Near);


                // Only an 11-character phone is masked, keeping the first three and last four
                // characters: "12345678901" prints as "123****8901". Phones of any other length
                // print as given.
                var phonestr = phone;
                if (!string.IsNullOrEmpty(phonestr) && phonestr.Length == 11)

                {
                    phonestr = phonestr.Substring(0, 3) + "****" + phonestr.Substring(7);
                }

                printer.NewRow();

                printer.PrintText("会员电话：" + phonestr, fontSize, StringAlignment.Near);

                printer.NewRow();
                printer.PrintLine(9);

                if (title == "寄货单")
                {
                    printer.NewRow();
                    // Both header texts share one row, the first aligned near and the second far.
                    printer.PrintText("品名", fontSize, StringAlignment.Near);
                    printer.PrintText("寄存数量", fontSize, StringAlignment.Far);

                    printer.NewRow();
                    printer.PrintLine(9);
                    // Items for this title must be a List<Td_Ls_Jc_2_Query>. Any other type gives
                    // null here, and the foreach then throws into the catch.
                    List<Td_Ls_Jc_2_Query> list = ht["item"] as List<Td_Ls_Jc_2_Query>;
                    foreach (var item in list)
                    {
                        // Each quantity is rounded with sl_print_digit and printed with at most
                        // three decimals plus its unit. For example, a rounded 2.50 with unit "x"
                        // prints as "2.5/x".
                        var sl = item.sl.Digit(sl_print_digit);
                        printer.NewRow();
                        printer.PrintText(item.shopspName, fontSize, StringAlignment.Near, 0.5f);
                        printer.PrintText(sl.ToString("0.###") + "/" + item.dw, fontSize, StringAlignment.Far, 1f, 0.5f);
                        if (item.bz != "")
                        {
                            printer.NewRow();
                            printer.PrintText("【备注:" + item.bz + "】", fontSize, StringAlignment.Near);
                        }
                    }
                    printer.NewRow();
                    printer.PrintLine(9);
                    printer.NewRow();

                    // Sums the raw sl values and rounds the total once with sl_print_digit.
                    printer.PrintText(string.Format("合计数量 {0}", list.Sum(a => a.sl).Digit(sl_print_digit)), fontSize, StringAlignment.Near);
                }

                else if (title == "取货单")
                {
                    // Pickup items must be a List<Td_Ls_Jc_Zb_Query>. The extra arguments on the
                    // header texts lay out three columns on one row, using the same values as the
                    // item rows below.
                    List<Td_Ls_Jc_Zb_Query> list = ht["item"] as List<Td_Ls_Jc_Zb_Query>;
                    printer.NewRow();
                    printer.PrintText("品名", fontSize, StringAlignment.Near, 0.45f);
                    printer.PrintText("取货数量", fontSize, StringAlignment.Far, 0.3f, 0.45f);
                    printer.PrintText("剩余数量", fontSize, StringAlignment.Far, 0.3f, 0.75f);

                    printer.NewRow();
                    printer.PrintLine(9);

                    foreach (var item in list)

                    {
                        var sl_qh = item.sl_qh.Digit(sl_print_digit);

                        // The remaining quantity is sl_qm minus sl_qh, each rounded first. With
                        // sl_qm 5 and sl_qh 2, the row shows 2 taken and 3 left.
                        var sl_sy = item.sl_qm.Digit(sl_print_digit) - item.sl_qh.Digit(sl_print_digit);

                        printer.NewRow();

                        printer.PrintText(item.mc, fontSize, StringAlignment.Near, 0.45f);
                        // The unit shown is gg when it is not an empty string; otherwise it is dw,
                        // which may itself be empty.
                        printer.PrintText(sl_qh.ToString("0.###") + "/" + (item.gg == "" ? item.dw == "" ? "" : item.dw : item.gg), fontSize, StringAlignment.Far, 0.3f, 0.45f);
                        printer.PrintText(sl_sy.ToString("0.###") + "/" + (item.gg == "" ? item.dw == "" ? "" : item.dw : item.gg), fontSize, StringAlignment.Far, 0.3f, 0.75f);

                        if (item.bz != null && item.bz != "")
                        {
                            printer.NewRow();
                            printer.PrintText("【备注:" + item.bz + "】", fontSize, StringAlignment.Near);
                        }
                    }
                    printer.NewRow();
                    printer.PrintLine(9);
                    printer.NewRow();
                    // The total counts only the picked-up quantities, summed raw and rounded once.
                    printer.PrintText(string.Format("合计数量 {0}", list.Sum(a => a.sl_qh).Digit(sl_print_digit)), fontSize, StringAlignment.Near);
                }

                printer.NewRow();

                printer.PrintLine(9);
                printer.NewRow();

                // Both titles share this closing footer.
                printer.PrintText("谢谢惠顾!", fontSize, StringAlignment.Near);
                printer.NewRow();
                printer.Finish();



                baseResult.Success = true;
                return baseResult;
            }



            catch (Exception e)
            {
                baseResult.Message.Add(e.Message);
                Log.Error(e);
            }

            return baseResult;

        }

        /// <summary>

        /// 会员充值赠品单打印

        /// </summary>

        /// <param name="ht"></param>

        /// <returns></returns>

        public BaseResult Print_HyczZs(Hashtable ht)

        {
            // Prints a member recharge gift slip from the header and lines passed in ht, either to
            // a printer or as an image file.
            BaseResult baseResult = new BaseResult();
            try

            {
                // The template is fetched directly by id "100". A null template keeps the default
                // printer and 80 mm paper, and passes no style or font to the factory.
                Ts_Print_Template template = new Ts_Print_TemplateDAL(dbType).Get(new ModelEnumClass<string>("100")).FirstOrDefault();
                Td_Pos_1 head = new Td_Pos_1();

                List<Line> lines = new List<Line>();

                List<Td_Pos_Sk> sks = new List<Td_Pos_Sk>();

                // Without "_head", the slip prints from an empty header with no lines. With
                // "_head" present, "_lines" must also be present for the item loop to run.
                if (ht.ContainsKey("_head"))

                {
                    head = ht["_head"] as Td_Pos_1;
                    lines = ht["_lines"] as List<Line>;

                    sks = ht["_sks"] as List<Td_Pos_Sk>;
                }

                // Any output_image value other than "1" prints normally.
                var output_image = "0";
                if (ht.ContainsKey("output_image"))

                {
                    output_image = ht["output_image"].ToString();
                }


                Tb_User user = new Tb_UserBLL().GetItem(new ModelEnumClass<string>(id_user));
                string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                Log.Info(string.Format("打印会员充值赠品单, 单号:{0} ", head.dh));
                // The loop body runs exactly once, so each call produces one slip.
                for (int i = 0; i < 1; i++)
                {
                    var pd = new PrintDocument();
                    var printName = pd.PrinterSettings.PrinterName;
                    PaperWidth type = PaperWidth.mm80;
                    if (template == null)

                    {
                        type = PaperWidth.mm80;
                    }

                    else
                    {
                        // A template whose PrintName is empty or null falls back to the default
                        // printer. Size 58 maps to 58 mm, 76 to 76 mm, and any other value,
                        // including 0, to 80 mm.
                        printName = template?.PrintName == "" || template?.PrintName == null ? pd.PrinterSettings.PrinterName : template.PrintName;
                        type = template?.Size == 58 ? PaperWidth.mm58 : template.Size == 76 ? PaperWidth.mm76 : PaperWidth.mm80;
                    }

                    // Image output changes the shared template object to style "1" and replaces
                    // PrintName with a png path under the application folder. Without a template
                    // the image is still written, through the driver printer.
                    if (output_image == "1" && template != null)

                    {
                        template.Style = "1";

                        template.PrintName = AppDomain.CurrentDomain.BaseDirectory + "\\" + head.dh + ".png";

                    }

                    // Style and font are passed as null when there is no template.
                    IPrinter printer = new PrinterFactory().GetPrinter(printName, type, null, template?.Style, template?.FontFamily);
                    printer.NewRow();
                    printer.PrintText("会员充值赠品单", 18, StringAlignment.Center);
                    printer.NewRow();
                    // The shop name comes from the logged-in shop, then from
                    // Tb_ShopBLL().GetItem(), and finally from an empty string.
                    printer.PrintText(LogonModel.shop?.mc ?? new Tb_ShopBLL().GetItem()?.mc??"", 12, StringAlignment.Center);
                    printer.NewRow();
                    printer.PrintText("时间：" + time, 12, StringAlignment.Near);
                    printer.NewRow();
                    printer.PrintText("操作员：" + user.name, 12, StringAlignment.Near);
                    printer.NewRow();
                    printer.PrintText("单号：" + head.dh, 12, StringAlignment.Near);


                    printer.NewRow();
                    printer.PrintText("商品", 12, StringAlignment.Near, 0.5f);
                    printer.PrintText("数量", 12, StringAlignment.Far, 0.3f, 0.5f);
                    printer.PrintText("金额", 12, StringAlignment.Far, 0.2f, 0.8f);
                    printer.NewRow();
                    printer.PrintLine(9);

                    foreach (var item in lines)
                    {
                        printer.NewRow();
                        printer.PrintText(item.mc, 12, StringAlignment.Near, 0.5f);
                        // Quantity and amount use their default ToString format, not the digit
                        // settings used by the other slips.
                        printer.PrintText((item.sl).ToString(), 12, StringAlignment.Far, 0.3f, 0.5f);
                        printer.PrintText((item.je).ToString(), 12, StringAlignment.Far, 0.2f, 0.8f);
                    }

                    printer.NewRow();
                    printer.PrintLine(9);

                    printer.NewRow();
                    printer.PrintText(string.Format("整单优惠：{0}", head.je_yhzd), 12, StringAlignment.Near);
                    printer.NewRow();
                    printer.PrintText(string.Format("原零售价总金额：{0}", head.je_ys_mxtotal), 12, StringAlignment.Near);
                    printer.NewRow();
                    // 件数 sums sl over all lines and shares its row with 应收, which is aligned to
                    // the far side.
                    printer.PrintText(string.Format("件数：{0}", lines.Sum(a => a.sl)), 12, StringAlignment.Near);

                    printer.PrintText(string.Format("应收：{0}", head.je_ys), 12, StringAlignment.Far);

                    printer.NewRow();
                    // The 现金 line prints the amount handed over, je_ss (应收 plus 找零).
                    printer.PrintText(string.Format("现金：{0}", head.je_ss), 12, StringAlignment.Near);
                    printer.NewRow();
                    printer.PrintText(string.Format("找零：{0}", head.je_zh), 12, StringAlignment.Near);
                    printer.NewRow();
                    printer.PrintText("谢谢惠顾！", 12, StringAlignment.Near);
                    printer.NewRow();

                    printer.PrintLine(9);
                    printer.NewRow();

                    // Image output ends with FinishImage keyed on the slip number, the same dh
                    // used in the png path set on the template above; otherwise Finish is called.
                    if (output_image == "1")
                    {
                        printer.FinishImage(head.dh);
                    }
                    else
                    {
                        printer.Finish();
                    }
                       
                }


                baseResult.Success = true;
                return baseResult;
            }


            catch (Exception e)

            {
                baseResult.Message.Add(e.Message);
                Log.Error(e);
            }

            return baseResult;

        }
        /// <summary>

        /// 押金打印

        /// </summary>

        /// <param name="ht"></param>

        /// <returns></returns>

        public BaseResult Print_Yj(Hashtable ht)

        {
            // Prints a deposit slip or a member repayment slip, choosing labels and fields by the
            // title in ht.
            BaseResult baseResult = new BaseResult();
            try
            {
                // All seven keys must be present, or ToString throws and the catch reports the
                // error.
                string dh = ht["dh"].ToString();
                string title = ht["title"].ToString();
                string name = ht["name"].ToString();
                string phone = ht["phone"].ToString();
                string je = ht["je"].ToString();
                string pay_type = ht["pay_type"].ToString();
                string time = ht["date"].ToString();

                //图片条形码内容

                Bitmap bit = ZXingHelper.Generate(dh, 280, 80); 

                Tb_User user = new Tb_UserBLL().GetItem(new ModelEnumClass<string>(id_user));

                var pd = new PrintDocument();

                var printName = pd.PrinterSettings.PrinterName;
                PaperWidth type = PaperWidth.mm58;
                // This slip ignores templates: the default printer, 58 mm paper, style "1" and the
                // 宋体 font are all fixed.
                IPrinter printer = new PrinterFactory().GetPrinter(printName, type, null, "1", "宋体");
                var fontSize = 9;
                printer.NewRow();

                printer.PrintText(title, 16, StringAlignment.Center);

                printer.NewRow();

                printer.PrintText(shop.mc ?? "", 12, StringAlignment.Center);

                printer.NewRow();

                printer.PrintText("时间：" + time, fontSize, StringAlignment.Near);

                printer.NewRow();

                printer.PrintText("操作员：" + user.name, fontSize, StringAlignment.Near);

                // A repayment slip shows the member name and phone without the slip number. Every
                // other title shows the number plus the customer name and phone.
                if (title == "会员还款单")
                {
                    printer.NewRow();
                    printer.PrintText("会员姓名：" + name, fontSize, StringAlignment.Near);

                    printer.NewRow();
                    printer.PrintText("会员电话：" + phone, fontSize, StringAlignment.Near);
                }

                else
                {
                    printer.NewRow();
                    printer.PrintText("单号：" + dh, fontSize, StringAlignment.Near);
                    printer.NewRow();
                    printer.PrintText("客户姓名：" + name, fontSize, StringAlignment.Near);


                    printer.NewRow();

                    printer.PrintText("客户电话：" + phone, fontSize, StringAlignment.Near);
                }


                printer.NewRow();
                printer.PrintLine(9);

                printer.NewRow();

                // The amount row and the payment row both print je. The second row is labelled
                // with pay_type, so pay_type "X" gives "X：" on the left and the amount on the
                // right.
                printer.PrintText(title == "会员还款单" ? "还款金额：" : "押金金额：", fontSize, StringAlignment.Near);

                printer.PrintText(je ?? "", fontSize, StringAlignment.Far);

                printer.NewRow();
                printer.PrintLine(9);

                printer.NewRow();

                printer.PrintText(pay_type + "：", fontSize, StringAlignment.Near);

                printer.PrintText(je ?? "", fontSize, StringAlignment.Far);

                printer.NewRow();

                printer.PrintLine(9);
                // The barcode built from dh is printed only for the title 押金单, at the same 280 by
                // 80 size it was generated with.
                if (title == "押金单")
                {
                    printer.NewRow();

                    printer.PrintImage(bit, StringAlignment.Center, 280, 80);
                }

                printer.NewRow();
                printer.Finish();

                baseResult.Success = true;
                return baseResult;
            }

            catch (Exception e)
            {
                baseResult.Message.Add(e.Message);
                Log.Error(e);
            }

            return baseResult;

        }


    }
}
