/*
 * Builds receipt text for printing. GetTemplateTextValue turns one receipt template item into a
 * single line of text, using the sales document head, its lines, the member and a few flags.
 * Print_Hycz prints a member top-up receipt. It either hands the whole job to PrinterOnlineBLL or
 * draws each row itself through an IPrinter from PrinterFactory, once per configured copy. Both
 * methods format amounts with the instance settings je_print_digit and zk_digit and mask member
 * names, phones and card numbers the same way. The class also reads ts_locals, dbType and id_user.
 */
using Model;

using DAL;

using Model.Enums;


using Utility;

using System.Drawing;

using System.Collections;

using System.Linq;

using System.Text;

using System.Collections.Generic;

using System.Linq.Expressions;
using System;
using System.Drawing.Printing;

namespace BLL
{
    /// <summary>
    /// 打印方法
    /// </summary>
    public partial class PrinterBLL : BaseBLL
    {
        /// <summary>
        /// 获取小票模板中静态文本的值
        /// </summary>
        /// <param name="head">单据</param>
        /// <param name="lines">单据明细</param>
        /// <param name="_sks">收款明细</param>
        /// <param name="attr">模板项</param>
        /// <param name="member">会员</param>
        /// <param name="isTest">是否是测试打印</param>
        /// <param name="isbuda">是否是补打</param>
        /// <param name="czkye">储值卡余额</param>
        /// <returns></returns>
        public string GetTemplateTextValue(Td_Pos_1 head, List<Line> lines, List<Td_Pos_Sk> _sks, TemplateAttribute attr, Member member, bool isTest, bool isbuda = false, decimal czkye = 0)
        {
            // Threshold for the member discount line: a rate is printed only when it is below 1
            // (for example 0.9), so a rate of 1 or more yields an empty string.
            int byj = 1;
            // Stays empty for unknown fields, for member fields when there is no member, and when
            // a case throws before assigning, so callers get "" rather than an exception.
            string str = string.Empty;

            //测试
            if (isTest) return attr.Text;

            //头部
            string firstText = attr.Text.IndexOf(":") > 0 ? attr.Text.Split(':')[0] : attr.Text;


            // Any exception inside a case, such as a null member.baseinfo in head_hy_zk, is logged
            // in the catch below, and str is returned as it stood.
            try
            {
                // firstText above is the label used by most cases. It is the text before the first
                // colon, so "单号:xxx" gives "单号". A template text with no colon, or one that starts
                // with a colon, is used whole.
                string field = attr.Field;

                // The template field name picks which value is built. Most cases produce
                // "label:value".
                switch (field)
                {
                    case "head_title"://小票标题
                        // The title is printed exactly as written in the template.
                        str = attr.Text;
                        break;
                    case "head_dh"://单号
                        str = firstText + ":" + head.dh;
                        break;
                    case "head_mc_jbr"://操作员：
                        {
                            // Uses the logged-on user rather than a value from the document. If
                            // LogonModel.user is null, the label prints with nothing after the
                            // colon.
                            str = firstText + ":" + LogonModel.user?.name.ToString();
                        }
                        break;
                    case "head_rq"://时间
                        // Uses a fixed label instead of firstText, followed by the document time.
                        str = "时间:" + head.rq;
                        break;
                    case "head_hy_mc"://会员姓名
                        // Every member-related field prints nothing when no member is passed.
                        if (member == null)
                        {
                            str = "";
                            break;
                        }

                        string mc = member.baseinfo?.name ?? "";

                        // Masking applies only when the template text contains "*". The second
                        // character is replaced, so "张三" becomes "张*" and "欧阳明" becomes "欧*明".
                        // One-character names are left unchanged.
                        if (attr.Text.Contains("*"))
                        {
                            //处理会员姓名为*
                            if (mc.Length == 2)
                            {
                                mc = mc.Substring(0, 1) + "*";
                            }
                            else if (mc.Length > 2)
                            {
                                mc = mc.Substring(0, 1) + "*" + mc.Substring(2);
                            }
                        }

                        str = firstText + ":" + mc;
                        break;
                    case "head_hy_phone"://会员电话
                        if (member == null)
                        {
                            str = "";
                            break;
                        }
                        // A null phone prints the label with an empty value.
                        string phone = member.baseinfo?.phone;

                        //处理手机号为*
                        if (attr.Text.Contains("*") && !string.IsNullOrEmpty(phone) && phone.Length == 11)
                        {
                            // Only an 11-character phone is masked, keeping the first 3 and last 4
                            // characters: "13812345678" becomes "138****5678". Other lengths print
                            // in full.
                            phone = phone.Substring(0, 3) + "****" + phone.Substring(7);
                        }

                        str = firstText + ":" + phone;
                        break;
                    case "head_hy_card"://会员卡号
                        if (member == null)
                        {
                            str = "";
                            break;
                        }
                        string card = member.baseinfo?.membercard;

                        // An empty card number drops the whole line, label included. A null card
                        // falls through and prints the label with an empty value.
                        if (card == "")
                        {
                            str = "";
                            break;
                        }

                        //会员卡长度大于4，并且需要部分显示
                        if (attr.Text.Contains("*") && !string.IsNullOrEmpty(card) && card.Length > 4)
                        {
                            // len is the card length minus 4. Every character except the last four
                            // becomes "*", so "123456789" gives "*****6789". Cards of 4 or fewer
                            // characters print in full.
                            int len = card.Substring(0, card.Length - 4).Length;
                            StringBuilder cardnostr = new StringBuilder();
                            for (int i = 0; i < len; i++)
                            {
                                cardnostr.Append("*");
                            }

                            cardnostr.Append(card.Substring(card.Length - 4, 4));
                            card = cardnostr.ToString();
                        }
                        str = firstText + ":" + card;
                        break;
                    case "head_hy_zk":
                        //会员折扣
                        if (member == null)
                        {
                            str = "";
                            break;
                        }

                        // Only a discount below byj is printed. Otherwise str stays empty.
                        if (member.baseinfo.zk < byj)
                        {
                            str = firstText + ":" + member.baseinfo.zk;
                        }
                        break;
                    case "head_bz":
                        // The remark line is left out entirely when the remark is null or empty.
                        str = (head.bz == "" || head.bz == null) ? "" : firstText + ":" + head.bz;
                        break;
                    case "total_cx":
                        // Uses a fixed label and the document's je_yh_mxtotal, rounded with
                        // je_print_digit.
                        str = "优惠金额:" + (head.je_yh_mxtotal).Digit(je_print_digit);//总优惠
                        break;
                    case "total_yh":
                        decimal sumjeyh = default(decimal);
                        if (ts_locals.FirstOrDefault(a => a.bm == "handupdateprice_nozdyh")?.value == "1")
                        {
                            sumjeyh = (head.je_yh_total).Digit(je_print_digit);
                        }
                        else
                        {
                            sumjeyh = ((lines.Sum(a => a.dj_ls * a.sl) - head.je_ys)).Digit(je_print_digit);//优惠金额
                        }

                        str = firstText + ":" + sumjeyh;
                        break;
                    case "total_old_je":
                        decimal totalje = lines.Sum(a => a.dj_ls * a.sl);
                        // The list-price total is printed only when it is at least the amount due.
                        // Otherwise the line is empty.
                        if (totalje >= head.je_ys)
                        {
                            str = firstText + ":" + lines.Sum(a => a.dj_ls * a.sl).Digit(je_print_digit);
                        }
                        else
                        {
                            str = "";
                        }
                        break;
                    case "total_sl":
                        // Lines with flag_czfs 0 add the absolute quantity, and any other line
                        // counts as 1. Quantities 2 and -1 with flag 0, plus one line with flag 1,
                        // give 2+1+1 = 4. "0.####" drops trailing zeros.
                        str = firstText + ":" + lines.Sum(t => t.flag_czfs == 0 ? Math.Abs(t.sl) : 1).ToString("0.####");//总数量
                        break;
                    case "total_ys":
                        str = firstText + ":" + head.je_ys.Digit(je_print_digit);//应付金额
                        break;
                    case "total_czkye":
                        if (member == null)
                        {
                            str = "";
                            break;
                        }
                        // czkye defaults to 0, so a balance of 0 is printed when the caller passes
                        // none. A negative value hides the line.
                        if (czkye >= 0)
                        {
                            str = firstText + ":" + czkye.Digit(je_print_digit);
                        }
                        else
                        {
                            str = "";
                        }
                        break;
                    case "foot_jf":
                        if (member == null)
                        {
                            str = "";
                            break;
                        }
                        // For document type "LS030", the absolute jf_sp_mxtotal is printed under a
                        // fixed label. Otherwise jf_yd_mxtotal is printed with up to two decimals.
                        if (head.bm_djlx == "LS030")
                        {
                            str = string.Format("兑换商品所需积分:{0}", Math.Abs(head.jf_sp_mxtotal));
                        }
                        else
                        {
                            str = firstText + ":" + head.jf_yd_mxtotal.ToString("0.##");
                        }
                        break;
                    case "foot_jf_total":
                        // Nothing is printed when there is no member or the document earned no
                        // points.
                        if (member == null || head.jf_yd_mxtotal == 0)
                        {
                            str = "";
                            break;
                        }
                        // On a reprint (isbuda), str stays empty. Otherwise the total is the
                        // member's jf_qm plus this document's points, so 500 + 20 = 520. For
                        // "LS030" it is jf_qm alone, giving 500. If member.jf is null, total is
                        // null and prints as empty.
                        if (!isbuda)
                        {
                            decimal? total = member.jf?.jf_qm + head.jf_yd_mxtotal;
                            if (head.bm_djlx == "LS030")
                            {
                                total = member.jf.jf_qm;
                            }
                            str = string.Format("{0} : {1}", firstText, total);
                        }
                        break;
                    case "foot_title":
                        str = attr.Text;
                        break;
                    default:
                        // Fields not listed above produce an empty string.
                        str = "";
                        break;
                }
            }
            catch (Exception ex)
            {
                // The log entry names the field that failed. The method still returns normally.
                Log.Info("小票打印异常,键值:" + attr.Field + ex.Message);
            }
            return str;
        }


        /// <summary>
        /// Expects ht to hold "member", "dh", "je_pre", "je_cz", "je_zs", "je_qm" and "sks".
        /// "title", "yyy_mc" and "output_image" are optional. Success is set only after every copy
        /// is printed. An exception adds its message and is logged.
        /// </summary>
        public BaseResult Print_Hycz(Hashtable ht, bool isTest = false)
        {

            BaseResult result = new BaseResult();
            try
            {
                Ts_Print_Template print_model = null;


                // The template is looked up by this receipt type's id. A missing template means
                // default printer, 80mm paper and one copy.
                Printtype printtype = Printtype.会员储值小票;
                //获取此终端的打印方式
                print_model = new Ts_Print_TemplateDAL(dbType).Get(new { id = printtype }).FirstOrDefault();

                //在线打印
                if (print_model?.flag_online == 1)
                {
                    // When the template is marked online (flag_online 1), printing is handed over
                    // entirely and that result is returned.
                    if (printtype == Printtype.会员储值小票)
                    {
                        return new PrinterOnlineBLL().Print_OnlineHycz(ht, print_model, isTest);
                    }
                    else if (printtype == Printtype.会员赠送)
                    {
                        return new PrinterOnlineBLL().Print_(ht, print_model, printtype, isTest);
                    }
                }



                // Style "0" returns failure with a message before any value is read from ht.
                if (print_model != null && print_model.Style == "0")
                {
                    result.Success = false;
                    result.Message.Add("设置的打印方式为不打印");

                    return result;
                }


                //会员信息
                Member member = ht["member"] as Member;
                // A missing "dh" key throws here, and the catch below turns it into a failed
                // result.
                string dh = ht["dh"].ToString();
                string title = "会员充值单";
                // Amounts that fail to parse are printed as 0.
                decimal.TryParse(ht["je_pre"].ToString(), out decimal je_pre);
                decimal.TryParse(ht["je_cz"].ToString(), out decimal je_cz);
                decimal.TryParse(ht["je_zs"].ToString(), out decimal je_zs);
                decimal.TryParse(ht["je_qm"].ToString(), out decimal je_qm);
                List<Td_Pos_Sk> _sks = ht["sks"] as List<Td_Pos_Sk>;
                // The operator name comes from the user with id_user, not from LogonModel.
                Tb_User user = new Tb_UserBLL().GetItem(new { id = this.id_user });
                // The receipt shows the print time, not a time taken from the top-up record.
                string rq = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                //小票标题
                if (ht.ContainsKey("title") && ht["title"].ToString() != "")
                {
                    // A non-empty "title" entry replaces the default title.
                    title = ht["title"].ToString();
                }

                string yyy_bm = ht["yyy_bm"]?.ToString();
                string yyy_mc = ht["yyy_mc"]?.ToString();

                // "1" switches output from the printer to a PNG image.
                string flag_img = "0";
                //是否是输出图片
                if (ht.ContainsKey("output_image"))
                {
                    flag_img = ht["output_image"].ToString();
                }

                // Payment methods are loaded once and used to turn each receipt row's id_pay into
                // a name.
                List<Tb_Pay> listPay = new Tb_PayBLL().Get();

                //记日志
                Log.Info(string.Format("打印会员充值单, 单号:" + dh + " "));

                int count;
                // The copy count comes from the template. A missing template, a Count of 0 or an
                // unparsable value all give one copy.
                int.TryParse(print_model?.Count.ToString(), out count);
                if (count == 0)
                {
                    count = 1;
                }

                for (int i = 0; i < count; i++)
                {
                    // This PrintDocument is used only to read the default printer name.
                    PrintDocument print = new PrintDocument();

                    string printName = print.PrinterSettings.PrinterName;
                    PaperWidth paperWidth = PaperWidth.宽80mm;

                    if (print_model == null)
                    {
                        paperWidth = PaperWidth.宽80mm;
                    }
                    else
                    {
                        // An empty PrintName falls back to the default printer. Size 58 or 76
                        // picks that width, and any other size gives 80mm.
                        printName = print_model?.PrintName == "" ? print.PrinterSettings.PrinterName : print_model.PrintName;

                        paperWidth = print_model?.Size == 58 ? PaperWidth.宽58mm :
                            print_model.Size == 76 ? PaperWidth.宽76mm : PaperWidth.宽80mm;
                    }

                    //判断是图片格式
                    if (flag_img == "1" && print_model != null)
                    {
                        //导出文件类型
                        print_model.Style = "1";
                        // In image mode the in-memory template is changed: Style becomes "1" and
                        // PrintName becomes a PNG path in the application folder named after the
                        // receipt number.
                        print_model.PrintName = AppDomain.CurrentDomain.BaseDirectory + "\\" + dh + ".png";
                    }
                    // A new printer object is created for each copy. Each row below starts with
                    // NewRow before its text or line is drawn.
                    IPrinter pt = new PrinterFactory().GetPrinter(printName, paperWidth, null, print_model?.Style, print_model?.FontFamily);
                    pt.NewRow();
                    pt.PrintText(title, 20, StringAlignment.Center, 1.0f);
                    pt.NewRow();
                    pt.PrintText("时间：" + rq, 12, StringAlignment.Near, 1.0f);

                    pt.NewRow();
                    pt.PrintText("操作员：" + user.name, 12, StringAlignment.Near, 1.0f);

                    if (!string.IsNullOrEmpty(yyy_mc))
                    {
                        pt.NewRow();
                        pt.PrintText("营业员：" + yyy_mc, 12, StringAlignment.Near, 1.0f);
                    }

                    pt.NewRow();
                    pt.PrintText("单号：" + dh, 12, StringAlignment.Near, 1.0f);


                    // Unlike the template path, masking here always applies, whatever the template
                    // text says. A null member throws, which the catch turns into a failed result.
                    string mc = member.baseinfo?.name ?? "";

                    //处理会员姓名为*
                    if (mc.Length == 2)
                    {
                        mc = mc.Substring(0, 1) + "*";
                    }
                    else if (mc.Length > 2)
                    {
                        mc = mc.Substring(0, 1) + "*" + mc.Substring(2);
                    }

                    pt.NewRow();
                    pt.PrintText("会员姓名：" + mc, 12, StringAlignment.Near, 1.0f);

                    string phone = member.baseinfo?.phone;

                    //处理手机号为*
                    if (!string.IsNullOrEmpty(phone) && phone.Length == 11)
                    {
                        phone = phone.Substring(0, 3) + "****" + phone.Substring(7);
                    }
                    pt.NewRow();
                    pt.PrintText("会员电话：" + phone, 12, StringAlignment.Near, 1.0f);

                    string card = member.baseinfo?.membercard;

                    //会员卡长度大于4，并且需要部分显示
                    if (!string.IsNullOrEmpty(card) && card.Length > 4)
                    {
                        int len = card.Substring(0, card.Length - 4).Length;
                        StringBuilder cardnostr = new StringBuilder();
                        for (int j = 0; j < len; j++)
                        {
                            cardnostr.Append("*");
                        }

                        cardnostr.Append(card.Substring(card.Length - 4, 4));
                        card = cardnostr.ToString();
                    }

                    pt.NewRow();
                    pt.PrintText("会员卡号：" + card, 12, StringAlignment.Near, 1.0f);

                    pt.NewRow();
                    // The discount rate is formatted with zk_digit and followed by "折".
                    pt.PrintText(string.Format("会员折扣：{0}折", member?.baseinfo.zk.Digit(zk_digit)), 12, StringAlignment.Near, 1.0f);

                    pt.NewRow();
                    pt.PrintLine();

                    pt.NewRow();
                    pt.PrintText(string.Format("充值前余额：{0}", je_pre.Digit(je_print_digit)), 12, StringAlignment.Near, 1.0f);

                    pt.NewRow();
                    pt.PrintText(string.Format("充值金额  ：{0}", je_cz.Digit(je_print_digit)), 12, StringAlignment.Near, 1.0f);

                    pt.NewRow();
                    pt.PrintText(string.Format("赠送金额  ：{0}", je_zs.Digit(je_print_digit)), 12, StringAlignment.Near, 1.0f);

                    pt.NewRow();
                    pt.PrintText(string.Format("充值后余额：{0}", je_qm.Digit(je_print_digit)), 12, StringAlignment.Near, 1.0f);

                    pt.NewRow();
                    pt.PrintLine();


                    // For each receipt row, flag_sk 1 prints the payment method name and amount,
                    // and flag_sk 2 prints the change given. Both are right-aligned. Any other
                    // flag leaves an empty row.
                    if (_sks != null)
                    {
                        foreach (var item in _sks)
                        {
                            pt.NewRow();
                            if (item.flag_sk == 1)
                            {
                                pt.PrintText(string.Format("{0}:{1}", listPay.FirstOrDefault(t => t.id == item.id_pay)?.mc, item.je.Digit()), 12, StringAlignment.Far, 1.0f);
                            }
                            else if (item.flag_sk == 2)
                            {
                                pt.PrintText(string.Format("找零:{0}", item.je.Digit()), 12, StringAlignment.Far, 1.0f);
                            }
                        }
                    }

                    pt.NewRow();
                    pt.PrintLine();

                    pt.NewRow();
                    pt.PrintText("谢谢惠顾！", 12, StringAlignment.Near, 1.0f);

                    pt.NewRow();
                    pt.PrintLine();

                    pt.NewRow();
                    // In image mode FinishImage is called with the receipt number. Otherwise
                    // Finish sends the page to the printer.
                    if (flag_img == "1")
                    {
                        pt.FinishImage(dh);
                    }
                    else
                    {
                        pt.Finish("");
                    }
                }
                // Reached only after every copy has finished without an exception.
                result.Success = true;
            }
            catch (Exception ex)
            {
                // Success keeps its initial value here. The exception text is what the caller
                // sees.
                result.Message.Add(ex.Message);
                Log.Error(ex);
            }
            return result;
        }

    }
}
