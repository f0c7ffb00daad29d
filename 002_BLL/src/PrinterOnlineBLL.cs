/*
 * Renders receipt layouts onto an IPrinter. Each public method reads its inputs from a Hashtable
 * and reloads the stored layout by id_online through Ts_Print_TemplateDAL. It deserializes that
 * layout's Attribute JSON into modules, rows and components, then walks them in order: text
 * becomes strings, grids become column-positioned lines and images become pictures.
 * Print_OnlineJzd prints sales receipts and resolves text through GetTemplateTextValue;
 * Print_OnlineHycz prints member top-up slips with its own inline placeholder switch; Print_
 * serves other slip kinds by Printtype, handing text to GetValue and grid bodies to printinfo.
 * Each method repeats the whole layout Count times with a Sleep pause between copies, and ends
 * each copy with Finish or with FinishImage writing a PNG named after the order number, reporting
 * failures in a BaseResult with Success false.
 */
using DAL;
using Model;
using Model.Enums;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Utility;

namespace BLL
{
    /// <summary>
    /// Declares no fields of its own. Every method works from its arguments plus shared values it
    /// uses without declaring, such as je_print_digit, dj_print_digit, sl_print_digit, shop,
    /// ts_locals, id_user and dbType.
    /// </summary>
    public class PrinterOnlineBLL : BaseBLL
    {
        #region 文本内容获取
        /// <summary>
        /// 文本内容获取
        /// </summary>
        /// <param name="head"></param>
        /// <param name="component"></param>
        /// <param name="isTest"></param>
        /// <returns></returns>
        public string GetTemplateTextValue(Td_Pos_1 head, List<Line> lines, List<Td_Pos_Sk> _sks, Model.Other.Component component, Member member, decimal czkye, out bool isPrint, bool isTest = true, bool isbuda = false)
        {
            // Turns one text component of a sales receipt into its printed string. The
            // placeholder, stripped of #{ and }, selects a case that reads from head, lines,
            // member or czkye. isPrint starts as component.isShow and individual cases clear it to
            // suppress the line. Print_OnlineJzd prints the result only when isPrint is true and
            // the text is not empty, so a case can hide itself either way.
            int fullDiscount = 1;
            // fullDiscount and discountScale are used only by the hy_zk case: a member discount
            // below 1 is shown multiplied by 10, so 0.85 prints as 8.5折.
            int discountScale = 10;
            string text = string.Empty;
            isPrint = component.isShow;
            // In test mode the designer's sample value is returned at once, with no lookups, even
            // for hidden components; isPrint still mirrors isShow so the caller can decide what to
            // show.
            if (isTest)
            {
                return component.value;
            }
            else
            {
                if (!isPrint)
                {
                    return text;
                }
            }
            // Reduces a placeholder such as #{shop_mc} to the key shop_mc. A null placeholder
            // yields null, which matches no case and falls through to default, returning
            // component.value.
            string placestr = component.placeholder?.Replace("#{", "").Replace("}", "");
            try
            {
                switch (placestr)
                {
                    // shop_mc, shop_address and shop_bz prefer a value typed into the template and
                    // fall back to the shop record only when that value is null or empty; a null
                    // shop then gives a null text, which the caller treats like empty.
                    case "shop_mc":
                        string shop_mc = component.value;
                        if (string.IsNullOrEmpty(shop_mc))
                        {
                            shop_mc = shop?.mc;
                        }
                        text = shop_mc;
                        break;
                    // Unlike shop_mc, shop_name ignores any typed value and always reads shop.mc.
                    case "shop_name":
                        text = shop.mc;
                        break;
                    case "shop_address":
                        string shop_address = component.value;
                        if (string.IsNullOrEmpty(shop_address))
                        {
                            shop_address = shop?.address;
                        }
                        text = shop_address;
                        break;
                    case "shop_bz":
                        string shop_bz = component.value;
                        if (string.IsNullOrEmpty(shop_bz))
                        {
                            shop_bz = shop?.bz;
                        }
                        text = shop_bz;
                        break;
                    // The 牌号: prefix is dropped when head.paihao is empty, so the text collapses
                    // to an empty string and the caller prints nothing and ends no row for it.
                    case "paihao":
                        string paihaoStr = "牌号:";
                        if (string.IsNullOrEmpty(head.paihao))
                        {
                            paihaoStr = "";
                        }
                        text = paihaoStr + head.paihao;
                        break;
                    case "flag_type":
                        // 堂食 is printed only when flag_type equals FlagTypes.堂食; every other
                        // value, including FlagTypes.外卖 and unknown codes, prints 外卖.
                        text = head.flag_type == (int)FlagTypes.堂食 ? "堂食" : (head.flag_type == (int)FlagTypes.外卖 ? "外卖" : "外卖");
                        break;
                    case "dh":
                        // Label rule used across most cases: an empty user_label selects the
                        // built-in label, otherwise the template's own label goes before the
                        // colon, e.g. user_label 单据 with dh ABCD1234 prints 单据:ABCD1234.
                        text = (component.user_label == "" ? "订单号" : component.user_label) + ":" + head.dh;
                        break;
                    case "syy":
                        string syymc = LogonModel.user?.name;
                        // With ischeck the cashier is shown by bm, or by username when bm is the
                        // empty string, instead of by name.
                        if (component.ischeck)
                        {
                            syymc = (LogonModel.user?.bm == "" ? LogonModel.user?.username : LogonModel.user?.bm);
                        }
                        text = (component.user_label == "" ? "收银员" : component.user_label) + ":" + syymc;
                        break;
                    case "fwy":
                        // The attendant line needs head.id_jbr and a Tb_UserBLL record for it; if
                        // the id is empty or no record is found, isPrint is cleared and nothing is
                        // printed. ischeck swaps the name for bm or username as in the cashier
                        // case.
                        if (!string.IsNullOrEmpty(head.id_jbr))
                        {
                            var jbr = new Tb_UserBLL().GetItem(head.id_jbr);
                            if (jbr != null)
                            {
                                string fwymc = jbr?.name;
                                if (component.ischeck)
                                {
                                    fwymc = (jbr?.bm == "" ? jbr?.username : jbr?.bm);
                                }
                                text = (component.user_label == "" ? "服务员" : component.user_label) + ":" + fwymc;
                            }
                            else
                            {
                                isPrint = false;
                            }
                        }
                        else
                        {
                            text = "";
                            isPrint = false;
                        }
                        break;
                    case "rq":
                        text = (component.user_label == "" ? "时间" : component.user_label) + ":" + head.rq;
                        // On a reprint a second line carrying the current time is appended after a
                        // line break; Print_OnlineJzd splits text on '\n' and prints each piece on
                        // its own row.
                        if (isbuda)
                        {
                            text = text + "\r\n补打时间:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        break;
                    case "hy_name":
                        // Member lines (hy_name, hy_phone, hy_kh, hy_zk) are suppressed with
                        // isPrint false when no member was passed in.
                        if (member == null)
                        {
                            text = "";
                            isPrint = false;
                        }
                        else
                        {
                            string hyname = member.baseinfo?.name;
                            // ischeck masks the second character of the name: a two-character name
                            // AB becomes A*, a three-character name ABC becomes A*C, and
                            // one-character names stay as they are.
                            if (component.ischeck)
                            {
                                if (hyname.Length == 2)
                                {
                                    hyname = hyname.Substring(0, 1) + "*";
                                }
                                else if (hyname.Length > 2)
                                {
                                    hyname = hyname.Substring(0, 1) + "*" + hyname.Substring(2);
                                }
                            }
                            text = (component.user_label == "" ? "会员姓名" : component.user_label) + ":" + hyname;
                        }
                        break;
                    case "hy_phone":
                        if (member == null)
                        {
                            text = "";
                            isPrint = false;
                        }
                        else
                        {
                            string hy_phone = member.baseinfo?.phone;
                            // Masking applies only to 11-character numbers: characters 4 to 7 are
                            // replaced, so 13800001111 prints as 138****1111, while numbers of any
                            // other length print unmasked.
                            if (component.ischeck && !string.IsNullOrEmpty(hy_phone) && hy_phone.Length == 11)
                            {
                                hy_phone = hy_phone.Substring(0, 3) + "****" + hy_phone.Substring(7);
                            }
                            text = (component.user_label == "" ? "会员手机" : component.user_label) + ":" + hy_phone;
                        }
                        break;
                    case "hy_kh":
                        if (member == null)
                        {
                            text = "";
                            isPrint = false;
                        }
                        else
                        {
                            string hy_kh = member.baseinfo?.membercard;
                            // An empty card number hides the line, and break leaves the switch
                            // before any label is built.
                            if (hy_kh == "")
                            {
                                text = "";
                                isPrint = false;
                                break;
                            }
                            // With ischeck all but the last four characters become asterisks, e.g.
                            // 123456789 prints as *****6789; numbers of four characters or fewer
                            // are shown in full.
                            if (component.ischeck && !string.IsNullOrEmpty(hy_kh) && hy_kh.Length > 4)
                            {
                                int length = hy_kh.Substring(0, hy_kh.Length - 4).Length;
                                StringBuilder sb = new StringBuilder();

                                for (int i = 0; i < length; i++)
                                {
                                    sb.Append("*");
                                }
                                sb.Append(hy_kh.Substring(hy_kh.Length - 4, 4));
                                hy_kh = sb.ToString();

                            }
                            text = (component.user_label == "" ? "会员卡号" : component.user_label) + ":" + hy_kh;
                        }
                        break;
                    case "hy_zk":
                        if (member == null)
                        {
                            text = "";
                            isPrint = false;
                        }
                        else
                        {
                            // Only discounts below 1 are printed. A null baseinfo or zk makes the
                            // comparison false, and zk of 1 or more also clears isPrint. Example:
                            // zk 0.85 times 10 gives 8.5, formatted with 0.#### as 8.5折.
                            if (member?.baseinfo?.zk < fullDiscount)
                            {
                                text = (component.user_label == "" ? "折扣" : component.user_label) + "：" + Convert.ToDouble(member.baseinfo?.zk * discountScale).ToString("0.####") + "折";
                            }
                            else
                            {
                                isPrint = false;
                            }
                        }
                        break;
                    case "zd_bz":
                        // An empty note returns empty text but leaves isPrint true, so no text is
                        // printed and no row is ended, while the row's divider can still be drawn.
                        // A non-empty note goes through GetLanguageText_print before printing.
                        if (head?.bz == null || head?.bz == "")
                        {
                            text = "";
                            isPrint = true;
                            break;
                        }
                        text = (component.user_label == "" ? "整单备注" : component.user_label) + "：" + (string.IsNullOrEmpty(head?.bz) ? "无" : head.bz.GetLanguageText_print());
                        break;
                    case "sl_total":
                        // sl_total is shown only when head.je_yh_mxtotal is non-zero. The count
                        // adds the absolute sl of lines with flag_czfs 0 and 1 for every other
                        // line, e.g. sl 2 and -1 with flag_czfs 0 plus one flag_czfs 1 line give 2
                        // + 1 + 1 = 4.
                        if (head.je_yh_mxtotal == 0m)
                        {
                            text = "";
                            isPrint = false;
                        }
                        else
                        {
                            // A user_label that contains an ASCII or full-width colon is replaced
                            // by the built-in label, because the code adds its own full-width
                            // colon after it; the same rule is used by the amount cases below.
                            text = "" + ((component.user_label == "" || component.user_label.Contains(":") || component.user_label.Contains("：")) ? "合计数量" : component.user_label) + "：" + (lines.Sum(t => t.flag_czfs == 0 ? Math.Abs(t.sl) : 1)).ToString("0.####");
                        }
                        break;
                    case "je_total":
                        // Prints head.je_yh_total under the 优惠金额 label and hides the line when
                        // that total is zero.
                        if (head.je_yh_total == 0)
                        {
                            text = "";
                            isPrint = false;
                        }
                        else
                        {
                            text = "" + string.Format("{0}：{1}", component.user_label == "" || component.user_label.Contains(":") || component.user_label.Contains("：") ? "优惠金额" : component.user_label, head.je_yh_total.Digit(je_print_digit));
                        }
                        break;
                    // je_yh is always suppressed from here, whatever the template says.
                    case "je_yh":
                        text = "";
                        isPrint = false;
                        break;
                    case "je_ys":
                        text = "" + string.Format("{0}：{1}", component.user_label == "" || component.user_label.Contains(":") || component.user_label.Contains("：") ? "应收" : component.user_label, head.je_ys.Digit(je_print_digit));
                        break;
                    case "je_qm_czk":
                        // czkye is -1 when the receipt had no stored-value payment by this member.
                        // The balance line therefore needs both a non-negative czkye and a member
                        // id on the head, e.g. two stored-value payments leaving je_ye 30 and 20
                        // give czkye 50.
                        if (czkye >= 0)
                        {
                            text = "" + string.Format("{0}：{1}", (component.user_label == "" || component.user_label.Contains(":") || component.user_label.Contains("：")) ? "储值卡余额" : component.user_label, czkye.Digit(je_print_digit));
                        }
                        isPrint = czkye >= 0 && !string.IsNullOrEmpty(head.id_hy);
                        break;
                    case "je_qm_zc":
                        // Normal and gift balances come from member.je. Both are hidden on
                        // reprints and on receipts without head.id_hy, and the text stays empty
                        // when member.je is null.
                        if (member?.je != null)
                        {
                            text = "" + string.Format("{0}:{1}", (component.user_label == "" || component.user_label.Contains(":") || component.user_label.Contains("：")) ? "储值卡正常余额" : component.user_label, (member?.je?.je_qm).Digit(je_print_digit));
                        }
                        isPrint = !isbuda && !string.IsNullOrEmpty(head.id_hy);
                        break;
                    case "je_qm_zs":
                        text = "";
                        if (member?.je != null)
                        {
                            text = "" + string.Format("{0}:{1}", (component.user_label == "" || component.user_label.Contains(":") || component.user_label.Contains("：")) ? "储值卡赠送余额" : component.user_label, (member?.je?.je_qm_zs).Digit(je_print_digit));
                        }
                        isPrint = !isbuda && !string.IsNullOrEmpty(head.id_hy);
                        break;
                    case "pay_zl":
                        // The change text is built, but isPrint is cleared, so change only appears
                        // through the je_zfzl_detail branch of Print_OnlineJzd.
                        text = "" + string.Format("{0} {1}", "找零".GetLanguageText_print(), head.je_zh.Digit(je_print_digit));
                        isPrint = false;
                        break;
                    case "pay_sy":
                        isPrint = false;
                        break;
                    case "bdjf_detail":
                        // For LS030 documents the points spent are shown as the absolute value of
                        // jf_sp_mxtotal; for other documents the points of this order,
                        // jf_yd_mxtotal, are shown with up to two decimals.
                        if (member == null)
                        {
                            text = "";
                            isPrint = false;
                        }
                        else if (head.bm_djlx == FlagDjlx.LS030.ToString())
                        {
                            text = $"兑换商品所需积分:{Math.Abs(head.jf_sp_mxtotal)}";
                        }
                        else
                        {
                            text = "" + ((component.user_label == "") ? $"本单积分" : component.user_label) + $": {head.jf_yd_mxtotal:0.##}";
                        }
                        break;
                    case "zjf_detail":
                        if (member == null)
                        {
                            text = "";
                            isPrint = false;
                        }
                        else
                        {
                            // On reprints the text is empty, so nothing prints for this component.
                            if (isbuda)
                            {
                                text = "";
                            }
                            else
                            {
                                // The total adds this order's points to the member's jf_qm, e.g.
                                // 200 + 15 = 215; for LS030 only jf_qm is shown. A null member.jf
                                // makes the sum null and prints the label with an empty value.
                                decimal? jf_total = member.jf?.jf_qm + head.jf_yd_mxtotal;
                                if (head.bm_djlx == FlagDjlx.LS030.ToString())
                                {
                                    jf_total = member.jf?.jf_qm;
                                }
                                text = $"{(component.user_label == "" ? $"总积分" : component.user_label)}: {jf_total}";
                            }
                        }

                        break;
                    case "dj_ls_total":
                        // Sum of dj_ls × sl over all lines. It prints only when it is at least
                        // head.je_ys, e.g. 120 against 100 prints 原零售价总额:120, while 90 against 100
                        // hides the line.
                        decimal yszj = lines.Sum(a => a.dj_ls * a.sl).Digit(je_print_digit);
                        if (yszj >= head.je_ys)
                        {
                            text = "" + ((component.user_label == "" || component.user_label.Contains(":") || component.user_label.Contains("：")) ? $"原零售价总额" : component.user_label) + ":" + yszj;
                        }
                        else
                        {
                            text = "";
                            isPrint = false;
                        }
                        break;
                    case "je_zd_yh":
                        decimal yh = 0;
                        // The local setting handupdateprice_nozdyh chooses the source: value 1
                        // uses the head's je_yh_total, anything else uses the gap between the
                        // dj_ls × sl total and je_ys, e.g. 120 − 100 = 20. Zero or negative
                        // results hide the line.
                        var handupdateprice_nozdyh = ts_locals.FirstOrDefault(a => a.bm == "handupdateprice_nozdyh");
                        if (handupdateprice_nozdyh?.value == "1")
                        {
                            yh = head.je_yh_total.Digit(je_print_digit);
                        }
                        else
                        {
                            yh = (lines.Sum(a => a.dj_ls * a.sl) - head.je_ys).Digit(je_print_digit);
                        }
                        if (yh > 0)
                        {
                            text = "" + ((component.user_label == "" || component.user_label.Contains(":") || component.user_label.Contains("：")) ? $"整单优惠" : component.user_label) + ":" + yh;
                        }
                        else
                        {
                            text = "";
                            isPrint = false;
                        }
                        break;
                    case "manual_discount":
                        // The manual discount is each line's je_yh_total plus je_yh_fp minus the
                        // promotion parts je_yh_cx and je_yh_cx_zsz, summed over all lines, e.g.
                        // 10 + 0 − 3 − 2 = 5; only positive totals print.
                        decimal sgyh = lines.Sum(a => a.je_yh_total + a.je_yh_fp - a.je_yh_cx - a.je_yh_cx_zsz).Digit(je_print_digit);
                        if (sgyh > 0)
                        {
                            text = "" + ((component.user_label == "" || component.user_label.Contains(":") || component.user_label.Contains("：")) ? $"手工优惠" : component.user_label) + ":" + sgyh;
                        }
                        else
                        {
                            text = "";
                            isPrint = false;
                        }
                        break;
                    case "js":
                        // js uses the same count rule as sl_total but has no je_yh_mxtotal gate,
                        // so it prints even when that total is zero.
                        text = "" + ((component.user_label == "" || component.user_label.Contains(":") || component.user_label.Contains("：")) ? "件数" : component.user_label) + "：" + lines.Sum(t => t.flag_czfs == 0 ? Math.Abs(t.sl) : 1).ToString("0.####");
                        break;
                    // je_cxmj_detail and je_zfzl_detail are drawn by Print_OnlineJzd in their own
                    // branches, and je_cxyh_detail only lends its label to the promotion block
                    // there, so here they return nothing.
                    case "je_cxmj_detail":
                        text = "";
                        isPrint = false;
                        break;
                    case "je_cxyh_detail":
                        text = "";
                        isPrint = false;
                        break;
                    case "je_zfzl_detail":
                        text = "";
                        isPrint = false;
                        break;
                    case "se":
                        // Custom formula: user_value mixes #{...} placeholders with arithmetic and
                        // is evaluated after substitution.
                        string cgsString;
                        cgsString = component.user_value;
                        // Dropping # and splitting on braces separates names from operators, e.g.
                        // #{a}-#{b} becomes the pieces '', a, '-', b and ''. Pieces equal to a
                        // recognised EnumPlaceholder constant are replaced by values; every other
                        // piece, including operators and numbers, is kept as written.
                        var cgs = cgsString.Replace("#", "").Split(new char[] { '{', '}' });

                        string str = "";
                        foreach (var p in cgs)
                        {
                            switch (p)
                            {
                                case EnumPlaceholder.je_ys:
                                    str += head.je_ys.Digit(je_print_digit).ToString();
                                    break;
                                case EnumPlaceholder.je_cxyh_detail:
                                    // Inside a formula, je_cxyh_detail stands for the sum of both
                                    // promotion amounts je_yh_cx and je_yh_cx_zsz over all lines,
                                    // and je_zd_yh reads head.je_yhzd rather than the computation
                                    // of the je_zd_yh case.
                                    str += lines.Sum(a => (a.je_yh_cx + a.je_yh_cx_zsz)).Digit(je_print_digit).ToString();
                                    break;
                                case EnumPlaceholder.je_zd_yh:
                                    str += head.je_yhzd.Digit(je_print_digit).ToString();
                                    break;
                                case EnumPlaceholder.dj_ls_total:
                                    str += lines.Sum(a => (a.dj_ls * a.sl)).Digit(je_print_digit).ToString();
                                    break;
                                case EnumPlaceholder.js:
                                    // Unlike sl_total, this adds sl as a signed value, so lines
                                    // with negative sl reduce the count.
                                    str += lines.Sum(t => t.flag_czfs == 0 ? t.sl : 1).ToString();
                                    break;
                                default:
                                    str += p;
                                    break;

                            }
                        }

                        // The substituted string is logged beside the formula and then evaluated
                        // by DataTable.Compute, e.g. pieces resolving to 90, '-' and 10 give 90-10
                        // and 80. An expression Compute cannot handle throws, which the catch
                        // below logs, leaving text empty.
                        Log.Info("公式转换对比 " + cgsString + " -> " + str);
                        //计算值
                        decimal cgsVal = decimal.Parse(new DataTable().Compute(str, "").ToString());
                        text = "" + ((component.user_label == "" || component.user_label.Contains(":") || component.user_label.Contains("：")) ? "自定义公式" : component.user_label) + ":" + cgsVal.Digit(je_print_digit);
                        break;
                    case "hy_yhtx":
                        // The membership hint appears only on LS010 sales without a member. It
                        // totals sl × (dj_ls − dj_hy), with dj_hy 0 treated as no member price,
                        // e.g. 2 × (10 − 8) = 4. A total of zero or less leaves the text empty.
                        if (head.bm_djlx == FlagDjlx.LS010.ToString() && string.IsNullOrEmpty(head.id_hy))
                        {
                            decimal yhje = lines.Sum(a => a.sl * (a.dj_ls - (a.dj_hy == 0m ? a.dj_ls : a.dj_hy)));
                            if (yhje <= 0)
                                break;

                            // If the label is still the designer's default sentence, its fixed
                            // parts are passed through GetLanguageText_print; any other label is
                            // printed as typed, followed by the amount and 元.
                            if (component.user_label == "开通会员，本单可优惠2.00元")
                            {
                                text = string.Format("{0}{1}{2}", "开通会员，本单可优惠".GetLanguageText_print(), yhje.Digit(je_print_digit), "元".GetLanguageText_print());
                            }
                            else
                            {
                                text = string.Format("{0}{1}{2}", component.user_label, yhje.Digit(je_print_digit), "元".GetLanguageText_print());
                            }
                        }
                        else
                        {
                            text = "";
                            isPrint = false;
                        }
                        break;
                    case "device":
                        // Looks up the terminal record for id_lszd and prints its computer_alias;
                        // a missing record or empty alias hides the line.
                        string device = new Ts_LszdBLL().Get(id_lszd)?.computer_alias;
                        if (!string.IsNullOrEmpty(device))
                        {
                            text = (component.user_label == "" ? "设备别名" : component.user_label) + ":" + device;
                        }
                        else
                        {
                            text = "";
                            isPrint = false;
                        }
                        break;
                    // Unrecognised placeholders, and components without a placeholder, print the
                    // template's own value.
                    default:
                        text = component.value;
                        break;

                }
            }
            catch (Exception ex)
            {
                // A failure in any case is logged with its key and swallowed. text keeps whatever
                // was assigned before the failure, and isPrint keeps its last value.
                Log.Info($"小票打印异常,键值:{placestr}" + ex.Message);
            }
            // Components labelled 付款方式 are never printed from here, whatever the case decided;
            // payment rows are drawn by the je_zfxj_detail branch of Print_OnlineJzd instead.
            if (component.label == "付款方式") { isPrint = false; }
            return text;
        }
        #endregion

        #region 新打印
        /// <summary>
        /// 打印堂食订单
        /// </summary>
        /// <param name="ht"></param>
        /// <param name="template">打印模板</param>
        /// <param name="isTest">是否为测试</param>
        /// <returns></returns>
        public BaseResult Print_OnlineJzd(Hashtable ht, Ts_Print_Template template, bool isTest = true)
        {
            // Prints a sales receipt. ht supplies _head, _lines and _sks for the order, plus
            // optional member, type, test_model, _title, _refund, _dd_1, _wxpayResult, _payResult,
            // output_image and timescards_total. The caller's template supplies printer name,
            // size, count, sleep, blank, language, style, font and Param, while the layout itself
            // comes from the stored template found by id_online. Success is cleared only by the
            // early returns or the catch.
            BaseResult baseResult = new BaseResult { Success = true };
            try
            {
                string printName = string.Empty;
                string str = string.Empty;
                string title = string.Empty;
                Td_Pos_1 head = new Td_Pos_1();
                List<Line> lines = new List<Line>();
                List<Td_Pos_Sk> sks = new List<Td_Pos_Sk>();
                string test_model = "";
                Td_Ls_Dd_1 dd_1 = null;
                if (ht.ContainsKey("_refund"))
                {
                    str = ht["_refund"].ToString();
                }
                // _lines and _sks are read only when _head is present; without _head, head stays
                // an empty Td_Pos_1 and lines stays empty. A null _sks becomes an empty list so
                // the payment sums below see a list.
                if (ht.ContainsKey("_head"))
                {
                    head = ht["_head"] as Td_Pos_1;
                    lines = ht["_lines"] as List<Line>;
                    sks = ht["_sks"] as List<Td_Pos_Sk>;
                    if (sks == null)
                    {
                        sks = new List<Td_Pos_Sk>();
                    }
                }
                if (ht.ContainsKey("_dd_1"))
                {
                    dd_1 = ht["_dd_1"] as Td_Ls_Dd_1;
                }
                string use_morecardxf = "0";//是否支持一次消费多张卡 
                Member hyinfo = null;
                // A member entry that is null or whose string form is empty is ignored; a member
                // may still be loaded below from head.id_hy.
                if (ht.ContainsKey("member"))
                {
                    if (ht["member"] != null && ht["member"].ToString() != "")
                        hyinfo = ht["member"] as Member;
                }
                bool isbuda = false;
                // type buda marks a reprint; GetTemplateTextValue then adds the reprint time and
                // hides or empties the balance and points lines.
                if (ht.ContainsKey("type") && ht["type"].ToString() == "buda")
                {
                    isbuda = true;
                }
                if (ht.ContainsKey("test_model"))
                {
                    test_model = ht["test_model"].ToString();
                }
                // A non-null _wxpayResult switches the whole run to image output, like
                // output_image 1, even though the result itself is not printed.
                WxPayResult wxpayResult = null;
                if (ht.ContainsKey("_wxpayResult"))
                {
                    wxpayResult = ht["_wxpayResult"] as WxPayResult;
                }
                PayResultQuery payResult = null;
                if (ht.ContainsKey("_payResult"))
                {
                    payResult = ht["_payResult"] as PayResultQuery;
                }
                string output_image = "0";
                if (ht.ContainsKey("output_image"))
                {
                    output_image = ht["output_image"].ToString();
                }
                // This must run before printerName is read below. With a payment result or
                // image output, the caller's template is switched to style 1 and its printer name
                // becomes a PNG path named after the order number.
                if (wxpayResult != null || output_image == "1")
                {
                    template.Style = "1";
                    template.PrintName = AppDomain.CurrentDomain.BaseDirectory + "\\" + head.dh + ".png";
                }
                // The full pay type list is loaded once per call and serves both the stored-value
                // lookup and the pay names printed in the payment block.
                var paylist = new Tb_PayBLL().Get();
                // When the order has a member id but no member was passed, baseinfo comes from
                // MemberBLL.GetItem and the balances, points and time cards from GetMemberById. If
                // that second call fails, hyinfo keeps only baseinfo, so balance lines print empty
                // values.
                if (!string.IsNullOrEmpty(head.id_hy) && hyinfo == null)
                {
                    hyinfo = new Member();
                    hyinfo.baseinfo = new MemberBLL().GetItem(head.id_hy);
                    var member_result = new MemberBLL().GetMemberById(head.id_hy);
                    if (member_result != null && member_result.Success)
                    {
                        Member member = member_result.Data as Member;
                        if (member != null)
                        {
                            hyinfo.je = member.je;
                            hyinfo.jf = member.jf;
                            hyinfo.timescard = member.timescard;
                        }

                    }
                }

                if (hyinfo != null)
                {
                    // use_morecardxf is read only for member receipts; with value 1 each
                    // stored-value payment is printed with its own card number and balance.
                    use_morecardxf = new Ts_ParmBLL().Get("use_morecardxf");
                }
                Td_Ls_Dd_Wm _dd = null;
                if (ht.ContainsKey("_title"))
                {
                    title = ht["_title"].ToString();
                }
                // timescards_total is printed only after the je_qm_czk component, so a template
                // without that component shows no time card usage.
                List<Timescard_Query> timescards_total = null;
                if (ht.ContainsKey("timescards_total"))
                {
                    timescards_total = ht["timescards_total"] as List<Timescard_Query>;
                }

                // The stored-value pay type is the first Tb_Pay with flag_type 储值. Payments of
                // that type by this member are summed by je_ye into czkye, which stays -1 when
                // there are none.
                string czkid = paylist.FirstOrDefault(t => t.flag_type == (int)PayFlagType.储值)?.id;
                List<Td_Pos_Sk> sks_czk = sks?.Where(t => t.id_pay == czkid && t.id_hy == hyinfo?.baseinfo?.id).ToList();
                decimal czkye = -1;
                if (sks_czk != null && sks_czk.Count > 0)
                {
                    czkye = sks_czk.Sum(t => t.je_ye).Digit(je_print_digit);
                }
                bool cx_打印标志 = false;
                string printerName = template.PrintName;

                // Style 2 may run without a printer name; any other style with an empty name ends
                // the call with 未设置打印机 before anything prints.
                if (string.IsNullOrEmpty(printerName) && template.Style != "2")
                {
                    baseResult.Success = false;
                    baseResult.Message.Add(printName + "未设置打印机");
                    return baseResult;
                }
                // Size 58 maps to W58, 76 to W76 and any other value, including 80 or 0, to W80.
                PaperWidth paperWidth = (template.Size == 58) ? PaperWidth.W58 : ((template.Size == 76) ? PaperWidth.W76 : PaperWidth.W80);
                #region 初始化设置项
                // A component's fontSize n adds n − 1 to 9, so 2 gives 10; text components with
                // fontSize 3 jump to 16 instead of 11.
                int titleFontSize = 9; //标题字号
                int priceFontSize = 16;//价格字号
                int count;
                // Count, Sleep and Blank are parsed from their string forms. A count of 0 or an
                // unparsable value means one copy.
                int.TryParse(template?.Count.ToString(), out count);
                if (count == 0)
                {
                    count = 1;
                }
                // Sleep is given in seconds and waited only between copies, e.g. 2 becomes 2000 ms
                // before the second and each later copy.
                int.TryParse(template?.Sleep.ToString(), out int sleep);
                if (sleep > 0)
                {
                    sleep = 1000 * sleep;
                }
                int.TryParse(template?.Blank.ToString(), out int blank);
                #endregion
                #region 初始化模板
                // The print language is set on LangUtil before any GetLanguageText_print call. The
                // caller's template is kept as printtemp because its Style, FontFamily and Param
                // drive the printer after template is replaced by the stored one.
                LangUtil.Lang_print = template.id_lang ?? "";
                Ts_Print_Template printtemp = template;
                // The stored template supplies the layout JSON in Attribute and the Style checked
                // below; a missing record or Style 0 stops with a message before anything prints.
                template = new Ts_Print_TemplateDAL(dbType).QueryJzdListById(template.id_online).FirstOrDefault();
                if (template == null)
                {
                    baseResult.Success = false;
                    baseResult.Message.Add($"未找到{printName}打印模板");
                    return baseResult;
                }
                if (template.Style == "0")
                {
                    baseResult.Success = false;
                    baseResult.Message.Add("设置的打印方式为不打印");
                    return baseResult;
                }
                #endregion
                List<Tb_Spfl> tb_spfls = null;
                // With is_spfl_printzldj set to 1 the category list is loaded, so the quantity and
                // price columns of flag_czfs 1 lines can print '-' for categories with
                // flag_noprintzl 1.
                string 是否根据分类打印 = new Ts_ParmBLL().Get("is_spfl_printzldj");
                if (是否根据分类打印 == "1")
                {
                    tb_spfls = new Tb_SpflBLL().GetList();
                }
                // Deserialized once and reused for every copy, so changes made to components or
                // rows during the first copy carry into later ones.
                var list = JsonConvert.DeserializeObject<List<Model.Other.PrintTemplateOnlineAttr>>(template?.Attribute);
                // Each pass prints one copy on a new printer from PrinterFactory. A null layout
                // ends the loop before anything prints, and copies after the first wait sleep
                // milliseconds first.
                for (int n = 0; n < count; n++)
                {
                    if (list == null)
                    {
                        break;
                    }
                    if (n > 0)
                    {
                        Thread.Sleep(sleep);
                    }
                    //初始化打印任务
                    IPrinter printer = new PrinterFactory().GetPrinter(printerName, paperWidth, null, printtemp.Style, printtemp.FontFamily);

                    bool isPrint = true;
                    //根据打印模板进行打印
                    foreach (var module in list)
                    {
                        foreach (var row in module.rows)
                        {
                            // Blank heights of 24 or more are converted in place to a row count,
                            // e.g. 48 becomes 48 / 24 + 1 = 3. The converted value is below 24, so
                            // later copies leave it alone.
                            if (row.blankNumber >= 24)
                            {
                                row.blankNumber = row.blankNumber / 24 + 1;
                            }
                            foreach (var component in row.components)
                            {
                                bool newRow = true;
                                string placestr = string.IsNullOrEmpty(component.placeholder) ? "" : component.placeholder;
                                #region 特殊处理键
                                // pay_way_je and paihao components do not end their row, so the
                                // next component continues on the same printed row.
                                if (placestr.Contains("pay_way_je") || placestr.Contains("paihao"))
                                {
                                    newRow = false;
                                }
                                int fontsize = titleFontSize;
                                // A missing valueStyle or fontSize counts as 1, i.e. the base size
                                // 9; a non-numeric fontSize throws and fails the whole call.
                                int componentfontsize = int.Parse(component.valueStyle?.fontSize ?? "1");
                                fontsize += componentfontsize - 1;
                                if (componentfontsize == 3)
                                {
                                    fontsize = priceFontSize;
                                }
                                #endregion
                                if (component.type == "text")
                                {
                                    // Hidden text components are skipped entirely: they neither
                                    // print nor end a row, and they leave isPrint from the
                                    // previous component unchanged.
                                    if (!component.isShow || (!isTest && _dd != null && module.moduleId == (int)ModuleId.订单信息 && !placestr.Contains("rq")))
                                    {
                                        continue;
                                    }
                                    // 设置字体对齐方式
                                    StringAlignment format = (component.valueStyle?.align == "") ? StringAlignment.Near : ((component.valueStyle?.align == "left") ? StringAlignment.Near :
                                        ((component.valueStyle?.align == "center") ? StringAlignment.Center : StringAlignment.Far));
                                    // For the alignment above, empty or left gives Near, center
                                    // gives Center, and anything else, including right or a
                                    // missing valueStyle, gives Far. Bold applies only when
                                    // fontWeight is exactly bold.
                                    bool isbold = component.valueStyle?.fontWeight == "bold";
                                    #region 牌号
                                    // The flag_type placeholder is always right-aligned, whatever
                                    // its own style says.
                                    if (placestr.Contains(EnumPlaceholder.flag_type))
                                    {
                                        format = StringAlignment.Far;
                                    }
                                    #endregion
                                    // The ticket title gets a subtitle for LS020, LS030 and LS040
                                    // documents; a test_model text replaces it and a _title is
                                    // appended in brackets. This runs only on the first copy
                                    // because it writes into component.value, which the reused
                                    // layout keeps for later copies. A hidden title is switched on
                                    // to carry the subtitle.
                                    if (placestr.Contains(EnumPlaceholder.ticket_name) && n == 0)
                                    {
                                        string subTitle = string.Empty;
                                        switch (head.bm_djlx)
                                        {
                                            case "LS020":
                                                subTitle = "退货打印".GetLanguageText_print();
                                                break;
                                            case "LS030":
                                                subTitle = "积分兑换打印".GetLanguageText_print();
                                                break;
                                            case "LS040":
                                                subTitle = "换货打印".GetLanguageText_print();
                                                break;
                                            default:
                                                break;
                                        }
                                        if (!string.IsNullOrEmpty(test_model))
                                        {
                                            subTitle = test_model.GetLanguageText_print();
                                        }
                                        if (!string.IsNullOrEmpty(title))
                                        {
                                            subTitle = subTitle + "(" + title.GetLanguageText_print() + ")";
                                        }
                                        if (!string.IsNullOrEmpty(subTitle))
                                        {
                                            if (component.isShow)
                                            {
                                                component.value = component.value + "\n" + subTitle;
                                            }
                                            else
                                            {
                                                component.isShow = true;
                                                component.value = subTitle;
                                            }
                                        }
                                    }
                                    // Payment block: freight first when je_fy_ps is positive, then
                                    // a 付款 heading and one row per sks entry with flag_sk 1. In
                                    // test mode the branch is skipped and the sample value is
                                    // printed through GetTemplateTextValue.
                                    if (placestr.Contains(EnumPlaceholder.je_zfxj_detail) && component.isShow && !isTest)
                                    {
                                        if (head.je_fy_ps > 0)
                                        {
                                            string value = $"{"运费".GetLanguageText_print()}:{head.je_fy_ps.Digit(je_print_digit)}";
                                            printer.PrintText(value, fontsize, StringAlignment.Near, 1f, 0f, isbold);
                                            printer.NewRow();
                                        }

                                        if (_dd != null)
                                        {
                                            string value = $"{"付款".GetLanguageText_print()} {sks.Sum(t => t.je).Digit(je_print_digit)}";
                                            printer.PrintText(value, fontsize, StringAlignment.Near, 1f, 0f, isbold);
                                        }
                                        else
                                        {
                                            string value = "付款".GetLanguageText_print() ?? "";
                                            printer.PrintText(value, fontsize, StringAlignment.Near, 1f, 0f, isbold);

                                            format = (component.valueStyle?.align == "") ? StringAlignment.Near : ((component.valueStyle?.align == "left") ? StringAlignment.Near :
                                            ((component.valueStyle?.align == "center") ? StringAlignment.Center : StringAlignment.Far));
                                            // Each payment row starts with its own NewRow, so the
                                            // heading and every pay line sit on separate rows
                                            // without relying on the component's closing row
                                            // break.
                                            foreach (var item in sks?.Where(t => t.flag_sk == 1))
                                            {
                                                var pay = paylist.FirstOrDefault(t => t.id == item.id_pay);
                                                // With multi-card consumption on, stored-value rows
                                                // with an empty membercard are skipped, and the
                                                // others print three rows: masked card number, pay
                                                // name with amount, and remaining je_ye.
                                                if (pay.flag_type == (int)PayFlagType.储值 && use_morecardxf == "1")
                                                {
                                                    if (item.membercard == "")
                                                        continue;

                                                    #region 如果有多张卡，一次性消费，打印对应消费信息
                                                    // The card is masked like hy_kh, but always, without
                                                    // an ischeck switch, e.g. 123456789 prints as
                                                    // *****6789.
                                                    string hy_kh = item.membercard;
                                                    //如果是卡号不为空，隐藏卡号前面的字符用*来代替
                                                    if (!string.IsNullOrEmpty(hy_kh) && hy_kh.Length > 4)
                                                    {
                                                        int length = hy_kh.Substring(0, hy_kh.Length - 4).Length;
                                                        StringBuilder sb = new StringBuilder();

                                                        for (int i = 0; i < length; i++)
                                                        {
                                                            sb.Append("*");
                                                        }
                                                        sb.Append(hy_kh.Substring(hy_kh.Length - 4, 4));
                                                        hy_kh = sb.ToString();

                                                    }
                                                    printer.NewRow();
                                                    value = LangUtil.GetLanguageText_print("卡号") + ":" + hy_kh;
                                                    printer.PrintText(value, fontsize, format, 1f, 0f, isbold);
                                                    printer.NewRow();
                                                    value = $"{pay?.mc} {item.je.Digit(je_print_digit)}";
                                                    printer.PrintText(value, fontsize, format, 1f, 0f, isbold);

                                                    printer.NewRow();
                                                    value = $"{"余额".GetLanguageText_print()}:{item.je_ye.Digit(je_print_digit)}";
                                                    printer.PrintText(value, fontsize, format, 1f, 0f, isbold);
                                                    #endregion
                                                }
                                                else
                                                {
                                                    printer.NewRow();
                                                    value = $"{pay?.mc} {item.je.Digit(je_print_digit)}";
                                                    printer.PrintText(value, fontsize, format, 1f, 0f, isbold);
                                                }
                                            }
                                            // A payment discount is added when payResult carries a
                                            // positive coupon_fee. The value is divided by 100, so
                                            // 150 prints as 1.5, rounded with je_digit.
                                            // flag_payment_use_hyid 1 lets the local setting
                                            // print_zfyh_title replace the label.
                                            if (payResult != null && !string.IsNullOrEmpty(payResult.coupon_fee) && decimal.TryParse(payResult.coupon_fee, out decimal coupon_fee) && coupon_fee > 0)
                                            {
                                                string zfyhLabel = "支付优惠".GetLanguageText_print();
                                                if (flag_payment_use_hyid == "1")
                                                {
                                                    string zfyh_title = ts_locals.FirstOrDefault(a => a.bm == "print_zfyh_title")?.value;
                                                    if (!string.IsNullOrEmpty(zfyh_title))
                                                    {
                                                        zfyhLabel = zfyh_title;
                                                    }
                                                }
                                                string zfyh = $"{zfyhLabel}:{(coupon_fee / 100).Digit(je_digit)}";
                                                printer.NewRow();
                                                printer.PrintText(zfyh, fontsize, format, 1f, 0f, isbold);
                                            }
                                            // Every row in this block already called NewRow before
                                            // printing, so the component does not add another.
                                            newRow = false;
                                        }
                                    }
                                    else if (placestr.Contains(EnumPlaceholder.je_zfzl_detail) && component.isShow && !isTest)
                                    {
                                        // Change block: a positive je_cl prints a 存零 row, and the
                                        // remainder je_zh − je_cl prints as change when positive,
                                        // e.g. je_zh 5 and je_cl 0.5 give 4.5.
                                        if (head.je_cl > 0)
                                        {
                                            if (component.isShow)
                                            {
                                                format = (component.valueStyle?.align == "") ? StringAlignment.Near : ((component.valueStyle?.align == "left") ? StringAlignment.Near :
                                                ((component.valueStyle?.align == "center") ? StringAlignment.Center : StringAlignment.Far));
                                                printer.NewRow();
                                                string value = $"{"存零".GetLanguageText_print()} {head.je_cl.Digit(je_print_digit)}";
                                                printer.PrintText(value, fontsize, format, 1f, 0f, isbold);
                                            }
                                        }
                                        if (head.je_zh - head.je_cl > 0)
                                        {
                                            if (component.isShow)
                                            {
                                                format = (component.valueStyle?.align == "") ? StringAlignment.Near : ((component.valueStyle?.align == "left") ? StringAlignment.Near :
                                                ((component.valueStyle?.align == "center") ? StringAlignment.Center : StringAlignment.Far));
                                                printer.NewRow();
                                                string value = $"{(component.user_label == "" ? $"找零" : component.user_label)} {(head.je_zh - head.je_cl).Digit(je_print_digit)}";
                                                printer.PrintText(value, fontsize, format, 1f, 0f, isbold);
                                            }
                                        }
                                    }
                                    else if (placestr.Contains(EnumPlaceholder.je_zfzl_detail))
                                    {
                                        // Reached in test mode: the change component prints
                                        // nothing and ends no row.
                                        newRow = false;
                                    }
                                    else if (placestr.Contains(EnumPlaceholder.je_cxmj_detail) && !isTest && !cx_打印标志)
                                    {
                                        // Promotion block: lines are grouped by rulename_cx,
                                        // summing je_yh_cx, and by rulename_cx_zsz, summing
                                        // je_yh_cx_zsz, giving one entry per rule name. cx_打印标志 is
                                        // declared outside the copy loop and set here, so this
                                        // block runs at most once per call.
                                        cx_打印标志 = true;
                                        var linezsz = lines.Where(a => a.rulename_cx_zsz != null && a.rulename_cx_zsz != "").GroupBy(d => d.rulename_cx_zsz);
                                        var linecx = lines.Where(a => a.rulename_cx != null && a.rulename_cx != "").GroupBy(d => d.rulename_cx);
                                        var cx_infos = new List<cx_info>();

                                        foreach (var cxGroup in linecx)
                                        {
                                            if (cxGroup.Key != null && cxGroup.Key != "")
                                                cx_infos.Add(new cx_info { cx_name = cxGroup.Key, cx_je = cxGroup.Sum(a => a.je_yh_cx) });
                                        }
                                        foreach (var zszGroup in linezsz)
                                        {
                                            if (zszGroup.Key != null && zszGroup.Key != "")
                                                cx_infos.Add(new cx_info { cx_name = zszGroup.Key, cx_je = zszGroup.Sum(a => a.je_yh_cx_zsz) });
                                        }


                                        int index2 = 0;
                                        newRow = false;

                                        if (cx_infos != null && cx_infos.Count() > 0)
                                        {

                                            // A label of the form text(...)text is split into the
                                            // part before '(' and the part after ')'; without
                                            // brackets the localized defaults 您已享受 and 促销 are
                                            // used.
                                            string sxname = string.IsNullOrEmpty(component.user_label) == false && component.user_label.Contains("(") ? component.user_label.Split('(')[0] : "您已享受".GetLanguageText_print();
                                            string cxname = string.IsNullOrEmpty(component.user_label) == false && component.user_label.Contains(")") ? component.user_label.Split(')').LastOrDefault() : "促销".GetLanguageText_print();
                                            string yhje = "优惠金额".GetLanguageText_print();

                                            // The amount caption comes from the first component of
                                            // the row in this module that holds #{je_cxyh_detail};
                                            // if no such row exists the localized 优惠金额 is used.
                                            var yhjeRow = module.rows.FirstOrDefault(a => a.components.Any(b => b.placeholder == "#{je_cxyh_detail}"));
                                            if (yhjeRow != null)
                                            {
                                                yhje = yhjeRow.components[0].user_label;
                                            }

                                            // Entries are separated by a divider line; each prints
                                            // its name row and an amount row, and the block closes
                                            // with a divider. newRow becomes true only if at least
                                            // one entry printed.
                                            foreach (var cxinfo in cx_infos)
                                            {
                                                if (index2 != 0)
                                                {
                                                    printer.NewRow();
                                                    printer.PrintLine();
                                                    printer.NewRow();
                                                }
                                                index2++;
                                                if (component.user_label == "您已享受(品类满减)促销")
                                                {
                                                    printer.PrintText(sxname + "(" + cxinfo.cx_name + ")" + cxname, fontsize, format, 1f, 0f, isbold);
                                                }
                                                else
                                                {
                                                    printer.PrintText(component.user_label + ":" + cxinfo.cx_name, fontsize, format, 1f, 0f, isbold);
                                                }
                                                printer.NewRow();
                                                printer.PrintText(string.Format("{0}:{1}", yhje, cxinfo.cx_je.Digit(je_print_digit)), fontsize, format, 1f, 0f, isbold);

                                                newRow = true;
                                            }
                                            printer.NewRow();
                                            printer.PrintLine();
                                        }
                                    }
                                    else
                                    {
                                        #region 单号、字体大小、字体、对齐方式
                                        if (placestr.Contains(EnumPlaceholder.sl_total) && !isTest)
                                        {
                                            if (_dd != null)
                                            {
                                                foreach (var dis in _dd.discounts)
                                                {
                                                    printer.NewRow();
                                                    printer.PrintText("[" + dis + "]", titleFontSize, StringAlignment.Near, 1f, 0f, isbold);
                                                }
                                                printer.NewRow();
                                                printer.PrintLine(titleFontSize); //打印虚线
                                                printer.NewRow();
                                            }

                                        }
                                        if (component.label == "自定义内容" && !isTest)
                                        {
                                            if (_dd != null)
                                            {
                                                printer.NewRow();
                                                printer.PrintText(_dd.shr, fontsize, StringAlignment.Near, 1f, 0f, isbold);
                                                printer.NewRow();
                                                printer.PrintText(_dd.shr_address, fontsize, StringAlignment.Near, 1f, 0f, isbold);

                                                foreach (var d in _dd.userNote.Split(','))
                                                {
                                                    printer.NewRow();
                                                    printer.PrintText(d, fontsize, StringAlignment.Near, 1f, 0f, isbold);
                                                }
                                                printer.NewRow();
                                            }
                                        }
                                        if (component.placeholder == "#{zd_bz}")
                                        {
                                            // With _dd_1 present, the order's delivery details are
                                            // printed ahead of the note: number, recipient, phone,
                                            // address with line breaks turned into spaces,
                                            // delivery fee when positive and carrier when fs_wl_mc
                                            // is not empty.
                                            if (dd_1 != null)
                                            {
                                                printer.NewRow();
                                                printer.PrintText("订单号:" + dd_1.dh, fontsize, format, 1f, 0f, isbold);
                                                printer.NewRow();
                                                printer.PrintText("收货人:" + dd_1.shr, fontsize, format, 1f, 0f, isbold);
                                                printer.NewRow();
                                                printer.PrintText("电话:" + dd_1.shr_phone, fontsize, format, 1f, 0f, isbold);
                                                printer.NewRow();
                                                printer.PrintText("地址:" + dd_1.shr_address.Replace("\n", " "), fontsize, format, 1f, 0f, isbold);
                                                if (dd_1.je_fy_ps > 0)
                                                {
                                                    printer.NewRow();
                                                    printer.PrintText($"配送费:{dd_1.je_fy_ps}", fontsize, format, 1f, 0f, isbold);
                                                }

                                                if (dd_1.fs_wl_mc != "")
                                                {
                                                    printer.NewRow();
                                                    printer.PrintText("配送:" + dd_1.fs_wl_mc, fontsize, format, 1f, 0f, isbold);

                                                }
                                                printer.NewRow();
                                            }
                                        }
                                        #endregion
                                        // All remaining text placeholders are resolved by
                                        // GetTemplateTextValue from the receipt's head, lines,
                                        // payments, member and czkye.
                                        string contextStr = GetTemplateTextValue(head, lines, sks, component, hyinfo, czkye, out isPrint, isTest, isbuda);

                                        // On receipts without _dd_1, the 单号 component loses the
                                        // first four characters after the colon, e.g. 订单号:ABCD1234
                                        // becomes 订单号:1234. Both ASCII and full-width colons are
                                        // handled, and the result always uses an ASCII colon.
                                        if (component.label == "单号" && dd_1 == null)
                                        {
                                            if (contextStr.Split(':').Length == 2)
                                            {
                                                contextStr = contextStr.Split(':')[0] + ":" + contextStr.Split(':')[1].Substring(4);
                                            }
                                            if (contextStr.Split('：').Length == 2)
                                            {
                                                contextStr = contextStr.Split('：')[0] + ":" + contextStr.Split('：')[1].Substring(4);
                                            }
                                        }
                                        // isPrint is the out value of the last text component that
                                        // reached GetTemplateTextValue. It also decides, after the
                                        // row's components, whether the row's divider line is drawn.
                                        if (isPrint && contextStr != "")
                                        {
                                            // Multi-line text is split on '\n' with a NewRow
                                            // between pieces but not after the last, e.g. A\nB
                                            // prints A, a new row, then B; the closing row break
                                            // comes from newRow.
                                            if (contextStr.IndexOf('\n') == -1)
                                            {
                                                printer.PrintText(contextStr, fontsize, format, 1f, 0f, isbold);
                                            }
                                            else
                                            {
                                                // 进行字符串的切割操作
                                                string[] substrings = contextStr.Split('\n');
                                                // 使用 while 循环逐行打印
                                                int index = 0;
                                                while (index < substrings.Length)
                                                {
                                                    printer.PrintText(substrings[index], fontsize, format, 1f, 0f, isbold);
                                                    index++;
                                                    if (index < substrings.Length)
                                                    {
                                                        printer.NewRow();
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Hidden or empty text ends no row, so suppressed
                                            // fields leave no blank lines on the receipt.
                                            newRow = false;
                                        }
                                        // After the balance row, if the stored layout has no
                                        // separate je_qm_zc or je_qm_zs components, the member's
                                        // normal and gift balances are printed here. Each time
                                        // card in timescards_total then gets a name row and a used
                                        // and remaining row.
                                        if (component.placeholder == "#{je_qm_czk}")
                                        {
                                            //打印新增的资金信息
                                            if (hyinfo?.je != null && !template.Attribute.Contains("je_qm_zc") && !template.Attribute.Contains("je_qm_zs"))
                                            {
                                                printer.NewRow();
                                                printer.PrintText($"储值卡正常余额:{hyinfo.je.je_qm.Digit(je_print_digit)}", fontsize, format, 1f, 0f, isbold);
                                                printer.NewRow();
                                                printer.PrintText($"储值卡赠送余额:{hyinfo.je.je_qm_zs.Digit(je_print_digit)}", fontsize, format, 1f, 0f, isbold);
                                            }
                                            //次卡
                                            if (timescards_total != null)
                                            {
                                                foreach (Timescard_Query tq in timescards_total)
                                                {
                                                    printer.PrintText("次卡消费".GetLanguageText_print() + ":" + tq.timecard_name, fontsize, StringAlignment.Near, 1f, 0f, isbold);
                                                    printer.NewRow();
                                                    printer.PrintText("当前消费".GetLanguageText_print() + ":" + tq.num_total.ToString("0.##") + "次".GetLanguageText_print() + "  " + "剩余".GetLanguageText_print() + ":" + tq.times_qm_total.ToString("0.##") + "次".GetLanguageText_print(), fontsize, StringAlignment.Near, 1f, 0f, isbold);
                                                    printer.NewRow();
                                                }
                                            }
                                        }
                                    }
                                }
                                else if (component.type == "gridShowChildren")
                                {
                                    // Header rows whose isEmptyHead ends true have all columns
                                    // hidden. The flag is overwritten for each column, so it
                                    // reflects the last column of the row.
                                    foreach (var thead in component.thead.tableRowSet)
                                    {
                                        bool isEmptyHead = false;
                                        foreach (var item in thead.columnSet)
                                        {
                                            if (string.IsNullOrEmpty(item.value))
                                            {
                                                isEmptyHead = true;
                                            }
                                            else
                                            {
                                                isEmptyHead = false;
                                            }
                                        }
                                        if (isEmptyHead)
                                        {
                                            thead.columnSet.Foreach(a =>
                                            {
                                                a.isShow = false;
                                            });
                                        }
                                    }
                                    // Each visible header column is printed at position and
                                    // advances it by its width, so widths 60, 20 and 20 place
                                    // columns at 0, 0.6 and 0.8. If the first header row printed a
                                    // column, the second row's first visible column starts a new
                                    // printed row.
                                    int index = 1;
                                    int index2 = 0;
                                    bool isNewLine = false;
                                    foreach (var thead in component.thead.tableRowSet)
                                    {
                                        float position = 0f;
                                        index2++;
                                        foreach (var data in thead.columnSet)
                                        {
                                            if (data.isShow)
                                            {
                                                //如果是第二行 并且是 向左的
                                                if (index2 == 2 && isNewLine)
                                                {
                                                    isNewLine = !isNewLine;
                                                    printer.NewRow();
                                                }
                                                if (index2 == 1)
                                                {
                                                    isNewLine = true;
                                                }
                                                // Grid cells switch to 16 for fontSize 4, unlike
                                                // text components, which switch at 3.
                                                int fontSize = titleFontSize;
                                                int dataFontSize = int.Parse(data.valueStyle?.fontSize ?? "1");
                                                fontSize += dataFontSize - 1;
                                                if (dataFontSize == 4)
                                                {
                                                    fontSize = priceFontSize;
                                                }

                                                // 设置字体对齐方式
                                                StringAlignment format = (data.valueStyle?.align == "") ? StringAlignment.Near : ((data.valueStyle?.align == "left") ? StringAlignment.Near :
                                                   ((data.valueStyle?.align == "center") ? StringAlignment.Center : StringAlignment.Far));

                                                bool isbold = data.valueStyle?.fontWeight == "bold";
                                                // data.width is a percentage string, e.g. 25 becomes
                                                // 0.25; a non-numeric width throws and fails the
                                                // call.
                                                float width = float.Parse(data.width) / 100f;


                                                printer.PrintText(data.value, fontSize, format, width, position, isbold);
                                                position = position + width;
                                            }
                                        }
                                    }
                                    printer.NewRow();
                                    printer.PrintLine();
                                    printer.NewRow();
                                    // In test mode the sample body rows are printed instead of
                                    // order lines. Their widths are divided by the sum of the
                                    // first header row's widths, and the fixed values below turn a
                                    // 60/20/20 layout into columns at 0, 0.55 and 0.75 with widths
                                    // 0.55, 0.2 and 0.25.
                                    if (isTest)
                                    {
                                        //打印描述表格
                                        float position2 = 0f;
                                        foreach (var tbody in component.tbody.tableRowSet)
                                        {
                                            index = 1;
                                            foreach (var data in tbody.columnSet)
                                            {
                                                if (data.isShow)
                                                {
                                                    int fontSize = titleFontSize;
                                                    int dataFontSize = int.Parse(data.valueStyle?.fontSize ?? "1");
                                                    fontSize += dataFontSize - 1;
                                                    if (dataFontSize == 4)
                                                    {
                                                        fontSize = priceFontSize;
                                                    }

                                                    //设置数据打印样式
                                                    StringAlignment format = index == 1 ? StringAlignment.Near : StringAlignment.Far;
                                                    bool isbold = data.valueStyle?.fontWeight == "bold";
                                                    float width = float.Parse(data.width) / component.thead.tableRowSet[0].columnSet.Sum(s => float.Parse(s.width));
                                                    if (width == 0.6f)
                                                    {
                                                        width = 0.55f;
                                                    }
                                                    if (index == 2 && width == 0.2f)
                                                    {
                                                        position2 = 0.55f;
                                                    }
                                                    if (index == 3 && width == 0.2f)
                                                    {
                                                        position2 = 0.75f;
                                                        width = 0.25f;
                                                    }

                                                    printer.PrintText(data.value, fontSize, format, width, position2, isbold);
                                                    index++;
                                                }
                                            }
                                            printer.NewRow();
                                        }
                                    }
                                    else
                                    {
                                        //打印商品明细
                                        float linePosition = 0f;
                                        int rowIndex = 0;
                                        int lineFontSize = titleFontSize;
                                        // Each order line runs through every non-empty body row of
                                        // the grid. Rows after the first start a new printed row
                                        // with linePosition reset to 0, and each column advances
                                        // linePosition by its width percentage.
                                        foreach (var item in lines)
                                        {
                                            rowIndex = 0;
                                            foreach (var tbody in component.tbody.tableRowSet)
                                            {
                                                if (tbody.columnSet.Count() > 0)
                                                {
                                                    rowIndex++;
                                                    if (rowIndex > 1)
                                                    {
                                                        linePosition = 0f;
                                                        printer.NewRow();
                                                    }
                                                    bool isNewRow = true;
                                                    foreach (var data in tbody.columnSet)
                                                    {
                                                        isNewRow = true;
                                                        string value = "";
                                                        // Column keys are reduced like text placeholders; an
                                                        // unknown key prints an empty cell and is logged,
                                                        // but still takes its width.
                                                        string placestr2 = data.placeholder?.Replace("#{", "").Replace("}", "");
                                                        bool canPrint = true;
                                                        switch (placestr2)
                                                        {
                                                            case "good_name":
                                                                // The product name gets one prefix, chosen in order:
                                                                // 特 when a special price dj_tj is set and differs
                                                                // from dj_ls, otherwise 促 when je_yh_cx is positive,
                                                                // otherwise 赠 for flag_zs lines.
                                                                value = item.mc;
                                                                if (item.dj_tj > 0 && item.dj_tj != item.dj_ls)
                                                                {
                                                                    value = "(" + "特".GetLanguageText_print() + ")" + value;
                                                                }
                                                                else if (item.je_yh_cx > 0)
                                                                {
                                                                    value = "(" + "促".GetLanguageText_print() + ")" + value;
                                                                }
                                                                else if (item.flag_zs)
                                                                {
                                                                    value = "(" + "赠".GetLanguageText_print() + ")" + value;
                                                                }
                                                                isNewRow = false;
                                                                break;
                                                            case "sl":
                                                                canPrint = true;
                                                                // With category filtering on, flag_czfs 1 lines in a
                                                                // category with flag_noprintzl 1 print '-' instead
                                                                // of a quantity. Lines with flag_czfs other than 1
                                                                // are formatted with 0.####, e.g. 2.500 prints as
                                                                // 2.5.
                                                                if (是否根据分类打印 == "1" && item.flag_czfs == 1 && tb_spfls != null)
                                                                {
                                                                    var spfl = tb_spfls.FirstOrDefault(a => a.id == item.id_spfl);
                                                                    if (spfl.flag_noprintzl == 1)
                                                                    {
                                                                        canPrint = false;
                                                                        Log.Info("分类 " + spfl.mc + "设置不打印单价数量");
                                                                    }
                                                                }
                                                                if (canPrint)
                                                                {
                                                                    string slStr = item.sl.Digit(sl_print_digit).ToString();
                                                                    if (item.flag_czfs != 1)
                                                                    {
                                                                        slStr = item.sl.Digit(sl_print_digit).ToString("0.####");
                                                                    }
                                                                    value = slStr;
                                                                }
                                                                else
                                                                {
                                                                    value = "-";
                                                                }
                                                                break;
                                                            case "dj":
                                                                canPrint = true;
                                                                if (是否根据分类打印 == "1" && item.flag_czfs == 1 && tb_spfls != null)
                                                                {
                                                                    var spfl = tb_spfls.FirstOrDefault(a => a.id == item.id_spfl);
                                                                    if (spfl.flag_noprintzl == 1)
                                                                    {
                                                                        canPrint = false;
                                                                        Log.Info("分类 " + spfl.mc + "设置不打印单价");
                                                                    }
                                                                }
                                                                if (canPrint)
                                                                {
                                                                    // A positive dj_tj takes the place of dj as the
                                                                    // printed unit price.
                                                                    value = item.dj_tj > 0 ? item.dj_tj.Digit(dj_print_digit).ToString() : item.dj.Digit(dj_print_digit).ToString();
                                                                }
                                                                else
                                                                {
                                                                    value = "-";
                                                                }
                                                                break;
                                                            case "je":
                                                                value = item.je_ys.Digit(je_print_digit).ToString();
                                                                break;
                                                            case "dj_ls":
                                                                canPrint = true;
                                                                if (是否根据分类打印 == "1" && item.flag_czfs == 1 && tb_spfls != null)
                                                                {
                                                                    var spfl = tb_spfls.FirstOrDefault(a => a.id == item.id_spfl);
                                                                    if (spfl.flag_noprintzl == 1)
                                                                    {
                                                                        canPrint = false;
                                                                        Log.Info("分类 " + spfl.mc + "设置不打印原价");
                                                                    }
                                                                }
                                                                if (canPrint)
                                                                {
                                                                    // With editState the column's alias is written in
                                                                    // front of the list price.
                                                                    value = (data.editState ? data.alias : "") + item.dj_ls.Digit(dj_print_digit).ToString();
                                                                }
                                                                else
                                                                {
                                                                    value = "-";
                                                                }
                                                                break;
                                                            case "dj_zk":
                                                                // zk 1 prints a blank cell; otherwise zk × 10 with
                                                                // 折, e.g. 0.8 prints 8折.
                                                                value = item.zk == 1m ? " " : (item.zk * 10m).ToString("0.####") + "折";
                                                                break;
                                                            case "je_zk":
                                                                // je_zk is je × zk and je_zk_yh below is je × (1 −
                                                                // zk), e.g. je 50 and zk 0.8 give 40 and 10.
                                                                value = (item.je * item.zk).Digit(je_print_digit).ToString();
                                                                break;
                                                            case "barcode":
                                                                value = item.barcode == null ? "" : item.barcode;
                                                                break;
                                                            case "dw":
                                                                value = item.dw;
                                                                break;
                                                            case "xh":
                                                                value = item.xh.ToString() + ".";
                                                                break;
                                                            case "bm":
                                                                value = item.bm;
                                                                break;
                                                            case "gg":
                                                                value = item.gg;
                                                                break;
                                                            case "je_yh_total":
                                                                value = item.je_yh_total.Digit(je_print_digit).ToString();
                                                                break;
                                                            case "je_zk_yh":
                                                                value = (item.je * (1m - item.zk)).Digit(je_print_digit).ToString();
                                                                break;
                                                            case "je_yh":
                                                                value = item.je_yh.Digit(je_print_digit).ToString();
                                                                break;
                                                            case "bz":
                                                                value = item.bz;
                                                                // Only the part before the first ### of a remark is
                                                                // printed, e.g. A###B prints A.
                                                                if (!string.IsNullOrEmpty(value) && value.Contains("###"))
                                                                {
                                                                    value = value.Split(new string[] { "###" }, StringSplitOptions.None)[0];
                                                                }
                                                                isNewRow = false;
                                                                break;
                                                            case "color":
                                                                value = item.color;
                                                                isNewRow = false;
                                                                break;
                                                            case "size":
                                                                value = item.size;
                                                                isNewRow = false;
                                                                break;
                                                            case "sl_dw":
                                                                canPrint = true;
                                                                if (是否根据分类打印 == "1" && item.flag_czfs == 1 && tb_spfls != null)
                                                                {
                                                                    var spfl = tb_spfls.FirstOrDefault(a => a.id == item.id_spfl);
                                                                    if (spfl.flag_noprintzl == 1)
                                                                    {
                                                                        canPrint = false;
                                                                        Log.Info("分类 " + spfl.mc + "设置不打印单价数量");
                                                                    }
                                                                }
                                                                // sl_dw applies the sl rules and appends the unit,
                                                                // so a suppressed quantity still shows '-' followed
                                                                // by the unit.
                                                                string unit = item.dw;
                                                                if (canPrint)
                                                                {
                                                                    string slStr = item.sl.Digit(sl_print_digit).ToString();
                                                                    if (item.flag_czfs != 1)
                                                                    {
                                                                        slStr = item.sl.Digit(sl_print_digit).ToString("0.####");
                                                                    }
                                                                    value = slStr + unit;
                                                                }
                                                                else
                                                                {
                                                                    value = "-" + unit;
                                                                }
                                                                break;
                                                            case "ls_dj":
                                                                canPrint = true;
                                                                // ls_dj prints list price and selling price
                                                                // separated by a slash, e.g. dj_ls 12 with dj_tj 10
                                                                // gives 12/10; a suppressed category shows 12/-.
                                                                string djStr = item.dj.Digit(dj_print_digit).ToString();
                                                                if (是否根据分类打印 == "1" && item.flag_czfs == 1 && tb_spfls != null)
                                                                {
                                                                    var spfl = tb_spfls.FirstOrDefault(a => a.id == item.id_spfl);
                                                                    if (spfl.flag_noprintzl == 1)
                                                                    {
                                                                        canPrint = false;
                                                                        Log.Info("分类 " + spfl.mc + "设置不打印单价");
                                                                    }
                                                                }
                                                                if (canPrint)
                                                                {
                                                                    djStr = item.dj_tj > 0 ? item.dj_tj.Digit(dj_print_digit).ToString() : item.dj.Digit(dj_print_digit).ToString();
                                                                }
                                                                else
                                                                {
                                                                    djStr = "-";
                                                                }
                                                                value = item.dj_ls.Digit(dj_print_digit).ToString() + "/" + djStr;
                                                                break;
                                                            case "je_yh_all":
                                                                isNewRow = false;
                                                                // A zero discount prints only je_ys through the
                                                                // common call below. Otherwise je_ys with a trailing
                                                                // slash is printed here with the discount and
                                                                // FontStyle.Underline as extra arguments, and
                                                                // continue skips the common call so the column is
                                                                // not printed twice.
                                                                decimal yhTotal = item.je_yh_total.Digit(je_print_digit);
                                                                if (yhTotal == 0m)
                                                                {
                                                                    value = item.je_ys.Digit(je_print_digit).ToString();
                                                                    break;
                                                                }
                                                                string ysStr = item.je_ys.Digit(je_print_digit).ToString() + "/";
                                                                lineFontSize = titleFontSize;
                                                                lineFontSize += int.Parse(data.valueStyle.fontSize) - 1;
                                                                printer.PrintText(ysStr, lineFontSize, data.valueStyle.align == "" || data.valueStyle.align == "left" ? StringAlignment.Near : data.valueStyle.align == "center" ? StringAlignment.Center : StringAlignment.Far,
                                                                    float.Parse(data.width) / 100f, linePosition, data.valueStyle.fontWeight == "bold", isNewRow, yhTotal.ToString(), FontStyle.Underline);
                                                                linePosition = linePosition + float.Parse(data.width) / 100f;
                                                                continue;
                                                            default:
                                                                value = "";
                                                                Log.Info("后台模板打印 未识别键名:" + placestr2);
                                                                break;
                                                        }

                                                        // Column font size is 9 plus fontSize − 1, without
                                                        // the jump to 16 used in headers; lineFontSize also
                                                        // sizes the extra rows printed after the item.
                                                        lineFontSize = titleFontSize;
                                                        lineFontSize += int.Parse(data.valueStyle.fontSize) - 1;
                                                        printer.PrintText(value, lineFontSize, data.valueStyle.align == "" || data.valueStyle.align == "left" ? StringAlignment.Near : data.valueStyle.align == "center" ? StringAlignment.Center : StringAlignment.Far,
                                                            float.Parse(data.width) / 100f, linePosition, data.valueStyle.fontWeight == "bold", isNewRow);
                                                        linePosition = linePosition + float.Parse(data.width) / 100f;
                                                    }
                                                }
                                            }
                                            linePosition = 0f;
                                            // Extra rows after each item: 改价 when flag_dj is 1
                                            // with a positive dj and dzc_type is neither zl_je nor
                                            // je_zl, 折扣 when flag_zk is 1, and the remark when the
                                            // module's ishowbz is set.
                                            if (item.flag_dj == 1 && item.dj > 0 && item.dzc_type != "zl_je" && item.dzc_type != "je_zl")
                                            {
                                                printer.NewRow();
                                                printer.PrintText($"【{"改价".GetLanguageText_print()}：{item.dj.Digit(je_print_digit)}】", lineFontSize, StringAlignment.Near, 1f, 0f, false);
                                            }
                                            if (item.flag_zk == 1)
                                            {
                                                printer.NewRow();
                                                printer.PrintText($"【{"折扣".GetLanguageText_print()}：{item.zk.Digit(zk_digit)}】", lineFontSize, StringAlignment.Near, 1f, 0f, false);
                                            }
                                            if (!string.IsNullOrEmpty(item.bz) && module.ishowbz)
                                            {
                                                printer.NewRow();
                                                string remark = item.bz;
                                                if (item.bz.Contains("###"))
                                                {
                                                    remark = remark.Split(new string[] { "###" }, StringSplitOptions.None)[0];
                                                }
                                                if (!string.IsNullOrEmpty(remark))
                                                {
                                                    printer.PrintText("【" + "备注".GetLanguageText_print() + "：" + remark.GetLanguageText_print() + "】", lineFontSize, StringAlignment.Near, 1f, 0f, false);
                                                }
                                            }
                                            // One row break closes each item, and newRow false
                                            // stops the component from adding another after the
                                            // last item.
                                            printer.NewRow();
                                            newRow = false;
                                        }
                                    }

                                }
                                else if (component.type == "logo" || component.type == "img")
                                {
                                    // Header and footer images are cached in PublicUtil.PicPath
                                    // under their file name, with .webp names stored as .jpg. A
                                    // cached file is read from disk; otherwise webp images go
                                    // through ImageConvertUtil, other images are downloaded with
                                    // NewWebClient(3000), and the result is saved to the cache.
                                    if (component.label == "票头图片" || component.label == "票尾图片")
                                    {
                                        string thirdTitle = string.Empty;
                                        if (_dd?.thirdSn != null)
                                        {
                                            thirdTitle = "#" + _dd.thirdSn + " 外卖";
                                            printer.PrintText(thirdTitle, titleFontSize, StringAlignment.Center, 1f, 0f, false);
                                            printer.NewRow();
                                        }
                                        if (!component.isShow || string.IsNullOrEmpty(component.placeholder))
                                        {
                                            continue;
                                        }
                                        try
                                        {
                                            Image img = null;
                                            // The file name and extension come from the
                                            // placeholder itself, so two URLs ending in the same
                                            // file name share one cached file.
                                            string fileName = Path.GetFileName(component.placeholder);
                                            string extension = Path.GetExtension(component.placeholder);
                                            string picPath = PublicUtil.PicPath;
                                            if (fileName.Contains(".webp"))
                                            {
                                                fileName = fileName.Replace(extension, ".jpg");
                                            }
                                            if (File.Exists(picPath + "//" + fileName))
                                            {
                                                img = StreamUtil.ReadImageFile(picPath + "//" + fileName);
                                            }
                                            else
                                            {
                                                if (component.placeholder.Contains(".webp"))
                                                {
                                                    img = ImageConvertUtil.ConvertWithImageMagick(component.placeholder);
                                                }
                                                else
                                                {
                                                    img = Image.FromStream(new NewWebClient(3000).OpenRead(component.placeholder));
                                                }
                                                if (!Directory.Exists(picPath))
                                                {
                                                    Directory.CreateDirectory(picPath);
                                                }
                                                img.Save(picPath + "//" + fileName);
                                            }
                                            // Explicit imgWidth and imgHeight are used as given.
                                            // If either is 0 the image's own size is scaled down
                                            // to component.width keeping the ratio, e.g. 600×200
                                            // into 300 gives 300×100.
                                            int wi = component.valueStyle.imgWidth;
                                            int hi = component.valueStyle.imgHeight;
                                            if (wi == 0 || hi == 0)
                                            {
                                                wi = img.Width;
                                                hi = img.Height;
                                                int width = component.width;
                                                if (width < wi)
                                                {
                                                    hi = Convert.ToInt32((Convert.ToDouble(width) / Convert.ToDouble(wi)) * Convert.ToDouble(hi));
                                                    wi = width;
                                                }
                                            }
                                            printer.NewRow();
                                            printer.PrintImage(img, component.valueStyle.offset, wi, hi);
                                        }
                                        catch (Exception e)
                                        {
                                            Log.Info(e.Message);
                                        }
                                    }
                                    else if (component.label == "单号条形码")
                                    {
                                        if (!component.isShow || string.IsNullOrEmpty(component.placeholder))
                                        {
                                            continue;
                                        }
                                        try
                                        {
                                            // The order number is rendered as a 280×60 barcode
                                            // image and centred; failures are logged and the
                                            // barcode is skipped.
                                            Bitmap img = ZXingHelper.Generate(head.dh, 280, 60);
                                            printer.PrintImage(img, StringAlignment.Center, 280, 60);
                                        }
                                        catch (Exception ex)
                                        {
                                            Log.Info("打印单号条形码异常" + ex.Message);
                                        }
                                    }
                                }
                                // Unless a branch above cleared it, every component ends its
                                // printed row here.
                                if (newRow)
                                {
                                    printer.NewRow();
                                }
                            }
                            // The divider depends on isPrint as left by the last text component
                            // evaluated in this row, or in an earlier row if this row had none.
                            if (row.showLine && isPrint)
                            {
                                printer.PrintLine();
                                printer.NewRow();
                            }
                        }
                    }
                    //末尾空白行
                    if (blank > 0)
                    {
                        // Each Blank unit prints a single space in size 9 on a new row, so Blank 3
                        // adds three lines at the end of every copy.
                        for (int j = 0; j < blank; j++)
                        {
                            printer.NewRow();
                            printer.PrintText(" ", 9, StringAlignment.Near, 1f, 0f, false);
                        }
                    }
                    // Copies for a payment result or image output are closed with FinishImage
                    // named by head.dh; others go to Finish with the caller's Param.
                    if (wxpayResult != null || output_image == "1")
                    {
                        printer.FinishImage(head.dh);
                    }
                    else
                    {
                        printer.Finish(printtemp.Param);
                    }
                }

                return baseResult;
            }
            catch (Exception ex)
            {
                // Any exception ends the call with Success false and its message; copies already
                // finished stay printed.
                baseResult.Success = false;
                baseResult.Message.Add(ex.Message);
                Log.Error(ex);
            }
            return baseResult;
        }

        /// <summary>
        /// 打印会员充值单
        /// </summary>
        /// <param name="ht"></param>
        /// <param name="template"></param>
        /// <param name="isTest"></param>
        /// <returns></returns>
        public BaseResult Print_OnlineHycz(Hashtable ht, Ts_Print_Template template, bool isTest = true)
        {
            // Prints a member top-up slip. ht must contain dh, je_pre, je_cz, je_zs and je_qm, and
            // may contain member, sks, yyy_bm, yyy_mc, _title and output_image. A missing required
            // key makes ToString throw on null, which the catch turns into a failed result. Text
            // placeholders are resolved inline rather than through GetTemplateTextValue.
            BaseResult baseResult = new BaseResult { Success = true };

            try
            {
                string printName = string.Empty;
                string printerName = string.Empty;
                string title = string.Empty;
                Member member = ht["member"] as Member;
                string dh = ht["dh"].ToString();
                // Amounts are parsed with TryParse, so a present but non-numeric value becomes 0
                // instead of failing.
                decimal.TryParse(ht["je_pre"].ToString(), out decimal je_pre);
                decimal.TryParse(ht["je_cz"].ToString(), out decimal je_cz);
                decimal.TryParse(ht["je_zs"].ToString(), out decimal je_zs);
                decimal.TryParse(ht["je_qm"].ToString(), out decimal je_qm);
                List<Td_Pos_Sk> sks_czk = ht["sks"] as List<Td_Pos_Sk>;
                Tb_User tb_User = new Tb_UserBLL().GetItem(id_user);
                string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                string yyy_bm = ht["yyy_bm"]?.ToString();
                string yyy_mc = ht["yyy_mc"]?.ToString();
                //组装打印数据
                Log.Info($"打印会员充值单-后台模板" + string.Format(", 单号:" + dh + " "));
                var paylist = new Tb_PayBLL().Get();
                var baseinfo = mc_shop;
                if (ht.ContainsKey("_title"))
                {
                    title = ht["_title"].ToString();
                }
                printerName = template.PrintName;
                // As in Print_OnlineJzd, only Style 2 may run without a printer name.
                if (string.IsNullOrEmpty(printerName) && template.Style != "2")
                {
                    baseResult.Success = false;
                    baseResult.Message.Add(printName + "未设置打印机");
                    return baseResult;
                }
                PaperWidth paperWidth = (template.Size == 58) ? PaperWidth.W58 : ((template.Size == 76) ? PaperWidth.W76 : PaperWidth.W80);
                List<TemplateAttribute> templateAttributes = JsonConvert.DeserializeObject<List<TemplateAttribute>>(template?.Attribute);
                int titleFontSize = 9; //标题字号
                int priceFontSize = 16;//价格字号
                int count;
                int.TryParse(template?.Count.ToString(), out count);
                if (count == 0)
                {
                    count = 1;
                }
                int.TryParse(template?.Sleep.ToString(), out int sleep);
                if (sleep > 0)
                {
                    sleep = 1000 * sleep;
                }
                int.TryParse(template?.Blank.ToString(), out int blank);

                string output_img = "0";
                if (ht.ContainsKey("output_image"))
                    output_img = ht["output_image"].ToString();

                Ts_Print_Template tempStyle = template;
                // The stored template replaces template for layout and style checks, while
                // tempStyle keeps the caller's Style and FontFamily for the printer.
                template = new Ts_Print_TemplateDAL(dbType).QueryJzdListById(template.id_online).FirstOrDefault();
                if (template == null)
                {
                    baseResult.Success = false;
                    baseResult.Message.Add($"未找到{printName}打印模板");
                    return baseResult;
                }
                // The stored template's Style 0 stops printing unless image output was requested.
                if (template.Style == "0" && output_img == "0")
                {
                    baseResult.Success = false;
                    baseResult.Message.Add("设置的打印方式为不打印");
                    return baseResult;
                }

                // Image output is set on the reloaded template after printerName was read, so the
                // printer name stays the caller's; the image is written by FinishImage at the end.
                if (output_img == "1")
                {
                    template.Style = "1";
                    template.PrintName = AppDomain.CurrentDomain.BaseDirectory + "\\" + dh + ".png";
                }


                var list = JsonConvert.DeserializeObject<List<Model.Other.PrintTemplateOnlineAttr>>(template?.Attribute);
                for (int n = 0; n < count; n++)
                {
                    if (list == null)
                    {
                        break;
                    }
                    if (n > 0) Thread.Sleep(sleep);
                    // A new printer is created for each copy, with the caller's printerName, Style
                    // and FontFamily.
                    IPrinter printer = new PrinterFactory().GetPrinter(printerName, paperWidth, null, tempStyle.Style, tempStyle.FontFamily);

                    bool isPrint = true;
                    foreach (var module in list)
                    {
                        foreach (var row in module.rows)
                        {
                            if (row.blankNumber >= 24)
                            {
                                row.blankNumber = row.blankNumber / 24 + 1;
                            }
                            // Each row first emits blankNumber − 1 empty rows after converting
                            // values of 24 or more, e.g. 48 becomes 3 and gives two blank rows.
                            for (int i = 1; i < row.blankNumber; i++)
                            {
                                printer.NewRow();
                            }
                            foreach (var component in row.components)
                            {
                                bool newRow = true;
                                string placestr = string.IsNullOrEmpty(component.placeholder) ? "" : component.placeholder;
                                #region 特殊处理键
                                if (placestr.Contains("pay_way_je") || placestr.Contains("paihao"))
                                {
                                    newRow = false;
                                }
                                #region 大小
                                int fontsize = titleFontSize;
                                int componentfontsize = int.Parse(component.valueStyle?.fontSize ?? "1");
                                fontsize += componentfontsize - 1;
                                // Here fontSize 4, not 3, switches text to 16.
                                if (componentfontsize == 4)
                                {
                                    fontsize = priceFontSize;
                                }
                                #endregion
                                string value = "";
                                #endregion
                                if (component.type == "text")
                                {
                                    if (!component.isShow)
                                    {
                                        continue;
                                    }
                                    StringAlignment format = (component.valueStyle?.align == "") ? StringAlignment.Near : ((component.valueStyle?.align == "left") ? StringAlignment.Near :
                                       ((component.valueStyle?.align == "center") ? StringAlignment.Center : StringAlignment.Far));
                                    bool isbold = component.valueStyle?.fontWeight == "bold";

                                    string contextStr = "";

                                    // isPrint is reset per component here, so a hidden member
                                    // field does not hide later lines.
                                    isPrint = component.isShow;

                                    // In test mode the sample value is printed for every shown
                                    // text component, including payment and balance placeholders.
                                    if (isTest)
                                    {
                                        contextStr = component.value;
                                    }
                                    else
                                    {
                                        // Payment rows come from sks: flag_sk 1 prints the pay
                                        // name and amount, flag_sk 2 prints 找零. contextStr stays
                                        // empty, so the component adds no further row.
                                        if (placestr.Contains(EnumPlaceholder.je_zfxj_detail) && component.isShow)
                                        {
                                            format = (component.valueStyle?.align == "") ? StringAlignment.Near : ((component.valueStyle?.align == "left") ? StringAlignment.Near :
                                             ((component.valueStyle?.align == "center") ? StringAlignment.Center : StringAlignment.Far));
                                            foreach (var item in sks_czk)
                                            {
                                                printer.NewRow();
                                                if (item.flag_sk == 1)
                                                {
                                                    printer.PrintText($"{(paylist.FirstOrDefault(t => t.id == item.id_pay)).mc}:{item.je.Digit(je_print_digit)}", fontsize, format, 1f, 0f, isbold);
                                                }
                                                else if (item.flag_sk == 2)
                                                {
                                                    printer.PrintText($"找零:{item.je.Digit(je_print_digit)}", fontsize, format, 1f, 0f, isbold);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Other placeholders map to slip data: dh, the
                                            // logged-in cashier, yyy_mc or yyy_bm for fwy, the
                                            // current time, member fields masked as on sales
                                            // receipts, and the four amounts je_pre, je_cz, je_zs
                                            // and je_qm.
                                            string key = component.placeholder?.Replace("#{", "").Replace("}", "");
                                            switch (key)
                                            {
                                                case EnumPlaceholder.dh:
                                                    contextStr = (component.user_label == "" ? $"订单号" : component.user_label) + ":" + dh;
                                                    break;
                                                case EnumPlaceholder.syy:
                                                    string syymc = LogonModel.user?.name;
                                                    // Unlike the sales receipt, ischeck here prints bm
                                                    // even when it is empty.
                                                    if (component.ischeck)
                                                    {
                                                        syymc = LogonModel.user?.bm;
                                                    }
                                                    contextStr = (component.user_label == "" ? "收银员" : component.user_label) + ":" + syymc;
                                                    break;
                                                case EnumPlaceholder.fwy:
                                                    string yyybm = yyy_mc;
                                                    if (component.ischeck)
                                                    {
                                                        yyybm = yyy_bm;
                                                    }
                                                    contextStr = (component.user_label == "" ? "营业员" : component.user_label) + ":" + yyybm;
                                                    break;
                                                case EnumPlaceholder.rq:
                                                    contextStr = (component.user_label == "" ? "时间" : component.user_label) + "：" + now;
                                                    break;
                                                case EnumPlaceholder.hy_name:
                                                    if (member == null)
                                                    {
                                                        contextStr = "";
                                                        isPrint = false;
                                                        break;
                                                    }
                                                    string hyname = member.baseinfo?.name;
                                                    if (component.ischeck)
                                                    {
                                                        if (hyname.Length == 2)
                                                        {
                                                            hyname = hyname.Substring(0, 1) + "*";
                                                        }
                                                        else if (hyname.Length > 2)
                                                        {
                                                            hyname = hyname.Substring(0, 1) + "*" + hyname.Substring(2);
                                                        }
                                                    }
                                                    contextStr = (component.user_label == "" ? $"会员姓名" : component.user_label) + ":" + hyname;
                                                    break;
                                                case EnumPlaceholder.hy_phone:
                                                    if (member == null)
                                                    {
                                                        contextStr = "";
                                                        isPrint = false;
                                                        break;
                                                    }
                                                    string hy_phone = member.baseinfo?.phone;
                                                    if (component.ischeck && !string.IsNullOrEmpty(hy_phone) && hy_phone.Length == 11)
                                                    {
                                                        hy_phone = hy_phone.Substring(0, 3) + "****" + hy_phone.Substring(7);
                                                    }
                                                    contextStr = (component.user_label == "" ? "会员手机" : component.user_label) + ":" + hy_phone;
                                                    break;
                                                case EnumPlaceholder.hy_kh:
                                                    if (member == null)
                                                    {
                                                        contextStr = "";
                                                        isPrint = false;
                                                        break;
                                                    }
                                                    string hy_kh = member.baseinfo?.membercard;
                                                    if (hy_kh == "")
                                                    {
                                                        contextStr = "";
                                                        isPrint = false;
                                                        break;
                                                    }
                                                    //如果是卡号不为空，隐藏卡号前面的字符用*来代替
                                                    if (component.ischeck && !string.IsNullOrEmpty(hy_kh) && hy_kh.Length > 4)
                                                    {
                                                        int length = hy_kh.Substring(0, hy_kh.Length - 4).Length;
                                                        StringBuilder sb = new StringBuilder();

                                                        for (int i = 0; i < length; i++)
                                                        {
                                                            sb.Append("*");
                                                        }
                                                        sb.Append(hy_kh.Substring(hy_kh.Length - 4, 4));
                                                        hy_kh = sb.ToString();
                                                    }
                                                    contextStr = (component.user_label == "" ? "会员卡号" : component.user_label) + ":" + hy_kh;
                                                    break;
                                                // The four balance keys each print one parsed amount
                                                // under a built-in label unless user_label is set,
                                                // e.g. je_pre 50, je_cz 100 and je_zs 20 could end
                                                // at je_qm 170.
                                                case "je_qm_czq_czk":
                                                    contextStr = $"{(component.user_label == "" ? $"充值前余额" : component.user_label)}:{je_pre.Digit(je_print_digit)}";
                                                    break;
                                                case "je_qm_cz_czk":
                                                    contextStr = $"{(component.user_label == "" ? $"充值金额" : component.user_label)}:{je_cz.Digit(je_print_digit)}";
                                                    break;
                                                case "je_qm_zs_czk":
                                                    contextStr = $"{(component.user_label == "" ? $"赠送金额" : component.user_label)}:{je_zs.Digit(je_print_digit)}";
                                                    break;
                                                case "je_qm_czh_czk":
                                                    contextStr = $"{(component.user_label == "" ? $"充值后余额" : component.user_label)}:{je_qm.Digit(je_print_digit)}";
                                                    break;
                                                case EnumPlaceholder.je_zfzl_detail:
                                                    contextStr = "";
                                                    break;
                                                default:
                                                    contextStr = component.value;
                                                    break;
                                            }
                                        }
                                    }
                                    value = contextStr;

                                    #region 单号、字体大小、字体、对齐方式
                                    // 单号 trimming drops the first four characters after the colon
                                    // as on sales receipts, e.g. 订单号:ABCD1234 becomes 订单号:1234.
                                    if (component.label == "单号")
                                    {
                                        if (value.Split(':').Length == 2)
                                        {
                                            value = value.Split(':')[0] + ":" + value.Split(':')[1].Substring(4);
                                        }
                                        if (value.Split('：').Length == 2)
                                        {
                                            value = value.Split('：')[0] + ":" + value.Split('：')[1].Substring(4);
                                        }
                                    }
                                    #endregion
                                    // Printing and row breaking follow the sales receipt: nothing
                                    // prints and no row ends when isPrint is false or the value is
                                    // empty.
                                    if (isPrint && value != "")
                                    {
                                        if (value.IndexOf('\n') == -1)
                                        {
                                            printer.PrintText(value, fontsize, format, 1f, 0f, isbold);
                                        }
                                        else
                                        {
                                            // 进行字符串的切割操作
                                            string[] substrings = value.Split('\n');
                                            // 使用 while 循环逐行打印
                                            int index = 0;
                                            while (index < substrings.Length)
                                            {
                                                printer.PrintText(substrings[index], fontsize, format, 1f, 0f, isbold);
                                                index++;
                                                if (index < substrings.Length)
                                                {
                                                    printer.NewRow();
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        newRow = false;
                                    }
                                }
                                else if (component.type == "logo" || component.type == "img")
                                {
                                    // Images are downloaded on every copy, without the file cache
                                    // used for sales receipts, and scaled down to component.width
                                    // keeping the ratio; failures are logged and the image is
                                    // skipped.
                                    if (!component.isShow || string.IsNullOrEmpty(component.placeholder))
                                    {
                                        continue;
                                    }
                                    StringAlignment format = (component.valueStyle?.align == "") ? StringAlignment.Near : ((component.valueStyle?.align == "left") ? StringAlignment.Near :
                                        ((component.valueStyle?.align == "center") ? StringAlignment.Center : StringAlignment.Far));
                                    try
                                    {
                                        Image img = Image.FromStream(new NewWebClient(3000).OpenRead(component.placeholder));
                                        int wi = img.Width;
                                        int hi = img.Height;
                                        int width = component.width;
                                        if (width < wi)
                                        {
                                            hi = Convert.ToInt32((Convert.ToDouble(width) / Convert.ToDouble(wi)) * Convert.ToDouble(hi));
                                            wi = width;
                                        }
                                        printer.NewRow();
                                        printer.PrintImage(img, format, wi, hi);
                                    }
                                    catch (Exception e)
                                    {
                                        Log.Info(e.Message);
                                    }
                                }
                                if (newRow)
                                {
                                    printer.NewRow();
                                }
                            }
                            // Unlike the sales receipt, the divider here does not depend on
                            // isPrint.
                            if (row.showLine)
                            {
                                printer.PrintLine();
                                printer.NewRow();
                            }
                        }
                    }
                    // Image output writes the slip under dh; otherwise Finish receives an empty
                    // Param.
                    if (output_img == "1")
                    {
                        printer.FinishImage(dh);
                    }
                    else
                    {
                        printer.Finish("");
                    }
                }
                return baseResult;
            }
            catch (Exception ex)
            {
                // Any failure, including a missing required key, ends the call with Success false
                // and the exception message.
                baseResult.Success = false;
                Log.Error(ex);
                baseResult.Message.Add(ex.Message);
            }

            return baseResult;

        }
        #endregion

        #region 全局打印
        /// <summary>
        /// 打印
        /// </summary>
        /// <param name="ht"></param>
        /// <param name="template"></param>
        /// <param name="isTest"></param>
        /// <returns></returns>
        public BaseResult Print_(Hashtable ht, Ts_Print_Template template, Printtype printtype, bool isTest = true)
        {
            // Prints a generic slip whose text fields depend on printtype. dh, _title, sks and
            // output_image are optional in ht. Text placeholders go to GetValue and grid bodies to
            // printinfo, while payment and change components are drawn from sks here.
            BaseResult baseResult = new BaseResult { Success = true };

            try
            {
                string printName = string.Empty;
                string printerName = string.Empty;
                string title = string.Empty;
                string dh = string.Empty;
                if (ht.ContainsKey("dh"))
                {
                    dh = ht["dh"].ToString();
                }
                Log.Info($"打印-后台模板 {printtype.ToString()}" + string.Format(", 单号:" + dh + " "));
                var paylist = new Tb_PayBLL().Get();
                var baseinfo = mc_shop;
                if (ht.ContainsKey("_title"))
                {
                    title = ht["_title"].ToString();
                }
                List<Td_Pos_Sk> sks_czk = null;
                if (ht.ContainsKey("sks"))
                {
                    sks_czk = ht["sks"] as List<Td_Pos_Sk>;
                }
                printerName = template.PrintName;
                // Unlike the other two methods, an empty printer name falls back to the system
                // default printer reported by PrintDocument instead of failing.
                if (string.IsNullOrEmpty(printerName) && template.Style != "2")
                {
                    //判断打印机名称 
                    PrintDocument printDoc = new PrintDocument();
                    PrinterSettings defaultSetting = printDoc.PrinterSettings;
                    printerName = defaultSetting.PrinterName;
                }
                PaperWidth paperWidth = (template.Size == 58) ? PaperWidth.W58 : ((template.Size == 76) ? PaperWidth.W76 : PaperWidth.W80);
                List<TemplateAttribute> templateAttributes = JsonConvert.DeserializeObject<List<TemplateAttribute>>(template?.Attribute);
                int titleFontSize = 9; //标题字号
                int priceFontSize = 16;//价格字号
                int count;
                int.TryParse(template?.Count.ToString(), out count);
                if (count == 0)
                {
                    count = 1;
                }
                int.TryParse(template?.Sleep.ToString(), out int sleep);
                if (sleep > 0)
                {
                    sleep = 1000 * sleep;
                }
                int.TryParse(template?.Blank.ToString(), out int blank);
                string output_image = "0";
                if (ht.ContainsKey("output_image"))
                    output_image = ht["output_image"].ToString();

                Ts_Print_Template tempStyle = template;
                template = new Ts_Print_TemplateDAL(dbType).QueryJzdListById(template.id_online).FirstOrDefault();
                if (template == null)
                {
                    baseResult.Success = false;
                    baseResult.Message.Add($"未找到{printName}打印模板");
                    return baseResult;
                }
                // Style 0 stops unless output_image is 1. Image output switches the stored
                // template to style 1 with a PNG path, while the printer keeps tempStyle's style
                // and the name read above.
                if (template.Style == "0" && output_image == "0")
                {
                    baseResult.Success = false;
                    baseResult.Message.Add("设置的打印方式为不打印");
                    return baseResult;
                }

                if (output_image == "1")
                {
                    template.Style = "1";
                    template.PrintName = AppDomain.CurrentDomain.BaseDirectory + "\\" + dh + ".png";
                }


                var list = JsonConvert.DeserializeObject<List<Model.Other.PrintTemplateOnlineAttr>>(template?.Attribute);
                for (int n = 0; n < count; n++)
                {
                    if (list == null)
                    {
                        break;
                    }
                    if (n > 0) Thread.Sleep(sleep);
                    // A new printer is created per copy from printerName and the caller's Style
                    // and FontFamily.
                    IPrinter printer = new PrinterFactory().GetPrinter(printerName, paperWidth, null, tempStyle.Style, tempStyle.FontFamily);

                    bool isPrint = true;
                    foreach (var module in list)
                    {
                        foreach (var row in module.rows)
                        {
                            if (row.blankNumber >= 24)
                            {
                                row.blankNumber = row.blankNumber / 24 + 1;
                            }
                            for (int i = 1; i < row.blankNumber; i++)
                            {
                                printer.NewRow();
                            }
                            foreach (var component in row.components)
                            {
                                bool newRow = true;
                                string placestr = string.IsNullOrEmpty(component.placeholder) ? "" : component.placeholder;
                                #region 大小
                                int fontsize = titleFontSize;
                                int componentfontsize = int.Parse(component.valueStyle?.fontSize ?? "1");
                                fontsize += componentfontsize - 1;
                                if (componentfontsize == 4)
                                {
                                    fontsize = priceFontSize;
                                }
                                #endregion
                                if (component.type == "text")
                                {
                                    if (!component.isShow)
                                    {
                                        continue;
                                    }
                                    StringAlignment format = (component.valueStyle?.align == "") ? StringAlignment.Near : ((component.valueStyle?.align == "left") ? StringAlignment.Near :
                                        ((component.valueStyle?.align == "center") ? StringAlignment.Center : StringAlignment.Far));
                                    bool isbold = component.valueStyle?.fontWeight == "bold";
                                    // Payment heading plus one row per sks entry with flag_sk 1,
                                    // each showing the pay name and amount; the component ends no
                                    // extra row.
                                    if (placestr.Contains(EnumPlaceholder.je_zfxj_detail) && component.isShow && !isTest)
                                    {
                                        printer.PrintText("付款".GetLanguageText_print() ?? "", fontsize, StringAlignment.Near, 1f, 0f, isbold);
                                        format = (component.valueStyle?.align == "") ? StringAlignment.Near : ((component.valueStyle?.align == "left") ? StringAlignment.Near :
                                            ((component.valueStyle?.align == "center") ? StringAlignment.Center : StringAlignment.Far));
                                        // A missing sks entry yields an empty sequence, so only
                                        // the 付款 heading prints.
                                        foreach (var item in sks_czk?.Where(t => t.flag_sk == 1) ?? Enumerable.Empty<Td_Pos_Sk>())
                                        {
                                            var pay = paylist.FirstOrDefault(t => t.id == item.id_pay);
                                            printer.NewRow();
                                            string value = $"{pay?.mc} {item.je.Digit(je_print_digit)}";
                                            printer.PrintText(value, fontsize, format, 1f, 0f, isbold);
                                        }
                                        newRow = false;
                                    }
                                    else if (placestr.Contains(EnumPlaceholder.je_zfzl_detail) && component.isShow && !isTest)
                                    {
                                        // Change prints the first sks entry with flag_sk 2, if
                                        // any; otherwise nothing prints and the component still
                                        // ends its row.
                                        if (sks_czk != null)
                                        {
                                            var zl = sks_czk.FirstOrDefault(a => a.flag_sk == 2);
                                            if (zl != null)
                                            {
                                                var comp = component;
                                                if (comp.isShow)
                                                {
                                                    format = (comp.valueStyle?.align == "") ? StringAlignment.Near : ((comp.valueStyle?.align == "left") ? StringAlignment.Near :
                                                        ((comp.valueStyle?.align == "center") ? StringAlignment.Center : StringAlignment.Far));
                                                    printer.NewRow();
                                                    string value = $"{"找零".GetLanguageText_print()} {zl.je.Digit(je_print_digit)}";
                                                    printer.PrintText(value, fontsize, format, 1f, 0f, isbold);
                                                }

                                            }
                                        }
                                    }
                                    else
                                    {
                                        string value = "";
                                        string contextStr = string.Empty;
                                        // isPrint is reset to the component's isShow and, outside
                                        // test mode, overwritten by GetValue.
                                        isPrint = component.isShow;
                                        if (isTest)
                                        {
                                            contextStr = component.value;
                                        }
                                        else
                                        {
                                            contextStr = GetValue(component, ht, printtype, out isPrint);
                                        }
                                        value = contextStr;
                                        #region 单号、字体大小、字体、对齐方式
                                        if (component.label == "单号")
                                        {
                                            if (value.Split(':').Length == 2)
                                            {
                                                value = value.Split(':')[0] + ":" + value.Split(':')[1].Substring(4);
                                            }
                                            if (value.Split('：').Length == 2)
                                            {
                                                value = value.Split('：')[0] + ":" + value.Split('：')[1].Substring(4);
                                            }
                                        }
                                        #endregion
                                        if (isPrint && value != "")
                                        {
                                            if (value.IndexOf('\n') == -1)
                                            {
                                                printer.PrintText(value, fontsize, format, 1f, 0f, isbold);
                                            }
                                            else
                                            {
                                                // 进行字符串的切割操作
                                                string[] substrings = value.Split('\n');
                                                // 使用 while 循环逐行打印
                                                int index = 0;
                                                while (index < substrings.Length)
                                                {
                                                    printer.PrintText(substrings[index], fontsize, format, 1f, 0f, isbold);
                                                    index++;
                                                    if (index < substrings.Length)
                                                    {
                                                        printer.NewRow();
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            newRow = false;
                                        }
                                    }

                                }
                                else if (component.type == "gridShowChildren")
                                {
                                    int index = 1;
                                    int index2 = 0;
                                    // isNewLine starts true here, so when the header has a second
                                    // row its first visible column always starts a new printed
                                    // row.
                                    bool isNewLine = true;
                                    foreach (var thead in component.thead.tableRowSet)
                                    {
                                        float position = 0f;
                                        index2++;
                                        foreach (var data in thead.columnSet)
                                        {
                                            if (data.isShow)
                                            {
                                                //如果是第二行 并且是 向左的
                                                if (index2 == 2 && isNewLine)
                                                {
                                                    isNewLine = !isNewLine;
                                                    printer.NewRow();
                                                }

                                                int fontSize = titleFontSize;
                                                int dataFontSize = int.Parse(data.valueStyle?.fontSize ?? "1");
                                                fontSize += dataFontSize - 1;
                                                if (dataFontSize == 4)
                                                {
                                                    fontSize = priceFontSize;
                                                }

                                                // 设置字体对齐方式
                                                StringAlignment format = (data.valueStyle?.align == "") ? StringAlignment.Near : ((data.valueStyle?.align == "left") ? StringAlignment.Near :
                                                   ((data.valueStyle?.align == "center") ? StringAlignment.Center : StringAlignment.Far));

                                                bool isbold = data.valueStyle?.fontWeight == "bold";
                                                float width = float.Parse(data.width) / 100f;


                                                printer.PrintText(data.value, fontSize, format, width, position, isbold);
                                                position = position + width;
                                            }
                                        }
                                    }

                                    // Test mode prints sample body rows with positions advancing
                                    // by each column's width percentage; otherwise printinfo
                                    // prints real rows for Timescard and CZK and nothing for other
                                    // types.
                                    if (isTest)
                                    {
                                        printer.NewRow();
                                        //打印描述表格
                                        float position2 = 0f;
                                        foreach (var tbody in component.tbody.tableRowSet)
                                        {
                                            index = 1;
                                            foreach (var data in tbody.columnSet)
                                            {
                                                if (data.isShow)
                                                {

                                                    int fontSize = titleFontSize;
                                                    int dataFontSize = int.Parse(data.valueStyle?.fontSize ?? "1");
                                                    fontSize += dataFontSize - 1;
                                                    if (dataFontSize == 4)
                                                    {
                                                        fontSize = priceFontSize;
                                                    }

                                                    //设置数据打印样式
                                                    StringAlignment format = index == 1 ? StringAlignment.Near : StringAlignment.Far;
                                                    bool isbold = data.valueStyle?.fontWeight == "bold";
                                                    float width = float.Parse(data.width) / 100f;

                                                    printer.PrintText(data.value, fontSize, format, width, position2, isbold);
                                                    index++;
                                                    position2 = position2 + width;
                                                }

                                            }
                                            printer.NewRow();
                                        }
                                    }
                                    else
                                    {
                                        printer.NewRow();
                                        // The header is closed with a row break before printinfo,
                                        // and newRow false leaves the final break to printinfo,
                                        // which ends every block it prints.
                                        printinfo(component, ht, printtype, titleFontSize, printer);
                                        newRow = false;
                                    }

                                }
                                else if (component.label == "单号条形码")
                                {
                                    // Barcodes are matched by label for any component type other
                                    // than text and grid.
                                    if (!component.isShow || string.IsNullOrEmpty(component.placeholder))
                                    {
                                        continue;
                                    }
                                    try
                                    {
                                        Bitmap img = ZXingHelper.Generate(dh, 280, 60);
                                        printer.PrintImage(img, StringAlignment.Center, 280, 60);
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Info("打印单号条形码异常" + ex.Message);
                                    }
                                }
                                if (newRow)
                                {
                                    printer.NewRow();
                                }
                            }
                            // The divider prints whenever the row asks for it, independent of
                            // isPrint.
                            if (row.showLine)
                            {
                                printer.PrintLine();
                                printer.NewRow();
                            }
                        }
                    }
                    if (output_image == "1")
                    {
                        printer.FinishImage(dh);
                    }
                    else
                    {
                        printer.Finish("");
                    }
                }
                return baseResult;
            }
            catch (Exception ex)
            {
                baseResult.Success = false;
                baseResult.Message.Add(ex.Message);
                Log.Error(ex);
            }
            return baseResult;
        }

        /// <summary>
        /// 文本内容获取
        /// </summary>
        /// <param name="comp"></param>
        /// <param name="ht"></param>
        /// <param name="printtype"></param>
        /// <returns></returns>
        private string GetValue(Model.Other.Component comp, Hashtable ht, Printtype printtype, out bool isPrint)
        {
            // Resolves one text component for Print_. Common placeholders come first: dh, cashier,
            // time and member fields. Anything else is looked up by printtype, and types without a
            // case return empty text. isPrint starts as comp.isShow and member fields clear it
            // when ht has no member.
            string placestr = comp.placeholder?.Replace("#{", "").Replace("}", "");
            string text = "";
            isPrint = comp.isShow;
            string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            Member member = null;
            if (ht.ContainsKey("member"))
            {
                member = ht["member"] as Member;
            }
            // dh uses ?., so a missing key gives an empty order number instead of an exception;
            // pay_type defaults to the empty string.
            string dh = ht["dh"]?.ToString();
            string pay_type = "";
            if (ht.ContainsKey("pay_type"))
            {
                pay_type = ht["pay_type"].ToString();
            }
            Tb_User tb_User = new Tb_UserBLL().GetItem(id_user);
            switch (placestr)
            {
                case EnumPlaceholder.dh:
                    text = (comp.user_label == "" ? $"订单号" : comp.user_label) + ":" + dh;
                    break;
                case EnumPlaceholder.syy:
                    // With ischeck the cashier's bm is printed even when empty, as on top-up
                    // slips.
                    string syymc = LogonModel.user?.name;
                    if (comp.ischeck)
                    {
                        syymc = LogonModel.user?.bm;
                    }
                    text = (comp.user_label == "" ? "收银员" : comp.user_label) + ":" + syymc;
                    break;
                case EnumPlaceholder.rq:
                    text = (comp.user_label == "" ? "时间" : comp.user_label) + "：" + now;
                    break;
                case EnumPlaceholder.hy_name:
                    if (member == null)
                    {
                        text = "";
                        isPrint = false;
                        break;
                    }
                    string hyname = member.baseinfo?.name;
                    if (comp.ischeck)
                    {
                        if (hyname.Length == 2)
                        {
                            hyname = hyname.Substring(0, 1) + "*";
                        }
                        else if (hyname.Length > 2)
                        {
                            hyname = hyname.Substring(0, 1) + "*" + hyname.Substring(2);
                        }
                    }
                    text = (comp.user_label == "" ? $"会员姓名" : comp.user_label) + ":" + hyname;
                    break;
                case EnumPlaceholder.hy_phone:
                    if (member == null)
                    {
                        text = "";
                        isPrint = false;
                        break;
                    }
                    string hy_phone = member.baseinfo?.phone;
                    if (comp.ischeck && !string.IsNullOrEmpty(hy_phone) && hy_phone.Length == 11)
                    {
                        hy_phone = hy_phone.Substring(0, 3) + "****" + hy_phone.Substring(7);
                    }
                    text = (comp.user_label == "" ? "会员手机" : comp.user_label) + ":" + hy_phone;
                    break;
                case EnumPlaceholder.hy_kh:
                    if (member == null)
                    {
                        text = "";
                        isPrint = false;
                        break;
                    }
                    string hy_kh = member.baseinfo?.membercard;
                    if (hy_kh == "")
                    {
                        text = "";
                        isPrint = false;
                        break;
                    }
                    //如果是卡号不为空，隐藏卡号前面的字符用*来代替
                    if (comp.ischeck && !string.IsNullOrEmpty(hy_kh) && hy_kh.Length > 4)
                    {
                        int length = hy_kh.Substring(0, hy_kh.Length - 4).Length;
                        StringBuilder sb = new StringBuilder();

                        for (int i = 0; i < length; i++)
                        {
                            sb.Append("*");
                        }
                        sb.Append(hy_kh.Substring(hy_kh.Length - 4, 4));
                        hy_kh = sb.ToString();
                    }
                    text = (comp.user_label == "" ? "会员卡号" : comp.user_label) + ":" + hy_kh;
                    break;
                default:
                    // Placeholders outside the common set are resolved per slip type; each type's
                    // default prints the component's own value.
                    switch (printtype)
                    {
                        case Printtype.CZK:
                            switch (placestr)
                            {
                                case EnumPlaceholder.je_ys:
                                    decimal je_ys = 0m;
                                    if (ht.ContainsKey("je"))
                                    {
                                        decimal.TryParse(ht["je"].ToString(), out je_ys);
                                    }
                                    text = string.Format("{0}:{1}", comp.user_label == "" ? "应收" : comp.user_label, je_ys.Digit(je_print_digit));
                                    break;
                                // The balance is normal plus gift, e.g. 100 + 20 prints 120. The
                                // line is shown whenever a member exists, with empty text when
                                // member.je is null.
                                case EnumPlaceholder.je_qm_czk:
                                    if (member?.je != null)
                                    {
                                        decimal? je_qm_total = member?.je.je_qm + member?.je.je_qm_zs;
                                        text = string.Format("{0}：{1}", (comp.user_label == "" || comp.user_label.Contains(":") || comp.user_label.Contains("：")) ? "储值卡余额" : comp.user_label, je_qm_total.Digit(je_print_digit));
                                    }
                                    isPrint = member != null;
                                    break;
                                default:
                                    text = comp.value;
                                    break;
                            }
                            break;
                        case Printtype.Timescard_tk:
                            // Refund slips read the time card from line_Timescard_Query and the
                            // amount from je. Labels fall back to the component's own label rather
                            // than a built-in one, and tk_mx and je_tk share the refund amount.
                            Timescard_Query tq = new Timescard_Query();
                            if (ht.ContainsKey("line_Timescard_Query"))
                            {
                                tq = ht["line_Timescard_Query"] as Timescard_Query;
                            }
                            decimal je_tk = 0m;
                            if (ht.ContainsKey("je"))
                            {
                                decimal.TryParse(ht["je"].ToString(), out je_tk);
                            }
                            switch (placestr)
                            {
                                case "ck_name":
                                    text = (comp.user_label == "" ? comp.label : comp.user_label) + ":" + tq.timecard_name;
                                    break;
                                case "total_times":
                                    text = string.Format("{0}:{1}", comp.user_label == "" ? comp.label : comp.user_label, tq.times_in);
                                    break;
                                case "ky_times":
                                    text = string.Format("{0}:{1}", comp.user_label == "" ? comp.label : comp.user_label, tq.times_qm);
                                    break;
                                case "yy_times":
                                    text = string.Format("{0}:{1}", comp.user_label == "" ? comp.label : comp.user_label, tq.times_out);
                                    break;
                                case "je_gm":
                                    text = string.Format("{0}:{1}", comp.user_label == "" ? comp.label : comp.user_label, tq.dj_xs);
                                    break;
                                case "tk_mx":
                                case "je_tk":
                                    text = string.Format("{0}:{1}", comp.user_label == "" ? comp.label : comp.user_label, je_tk);
                                    break;
                                default:
                                    text = comp.value;
                                    break;
                            }
                            break;
                        case Printtype.Jf:
                            // Points adjustment slips require beforeVal, jf and afterVal in ht; a
                            // missing key throws and Print_ reports the failure.
                            decimal.TryParse(ht["beforeVal"].ToString(), out decimal beforeVal);
                            decimal.TryParse(ht["jf"].ToString(), out decimal jf);
                            decimal.TryParse(ht["afterVal"].ToString(), out decimal afterVal);
                            switch (placestr)
                            {
                                case EnumPlaceholder.jf_tzq:
                                    text = string.Format("{0}:{1}", comp.user_label == "" ? comp.label : comp.user_label, beforeVal);
                                    break;
                                case EnumPlaceholder.jf_tz:
                                    text = string.Format("{0}:{1}", comp.user_label == "" ? comp.label : comp.user_label, jf);
                                    break;
                                case EnumPlaceholder.jf_tzh:
                                    text = string.Format("{0}:{1}", comp.user_label == "" ? comp.label : comp.user_label, afterVal);
                                    break;
                                default:
                                    text = comp.value;
                                    break;
                            }
                            break;
                        case Printtype.CZK_buda:
                        case Printtype.Hycz_收银机:
                            // Top-up slips need je_pre, je_cz, je_zs and je_qm in ht; the balance
                            // keys follow the same labels as Print_OnlineHycz.
                            decimal.TryParse(ht["je_pre"].ToString(), out decimal je_pre);
                            decimal.TryParse(ht["je_cz"].ToString(), out decimal je_cz);
                            decimal.TryParse(ht["je_zs"].ToString(), out decimal je_zs);
                            decimal.TryParse(ht["je_qm"].ToString(), out decimal je_qm);
                            switch (placestr)
                            {
                                case EnumPlaceholder.je_zfxj_detail:
                                    text = string.Format("{0}：{1}", pay_type, je_cz.Digit(je_print_digit));
                                    break;
                                case "je_qm_czq_czk":
                                    text = $"{(comp.user_label == "" ? $"充值前余额" : comp.user_label)}:{je_pre.Digit(je_print_digit)}";
                                    break;
                                case "je_qm_cz_czk":
                                    text = $"{(comp.user_label == "" ? $"充值金额" : comp.user_label)}:{je_cz.Digit(je_print_digit)}";
                                    break;
                                case "je_qm_zs_czk":
                                    text = $"{(comp.user_label == "" ? $"赠送金额" : comp.user_label)}:{je_zs.Digit(je_print_digit)}";
                                    break;
                                case "je_qm_czh_czk":
                                    text = $"{(comp.user_label == "" ? $"充值后余额" : comp.user_label)}:{je_qm.Digit(je_print_digit)}";
                                    break;
                                case EnumPlaceholder.je_zfzl_detail:
                                    text = "";
                                    break;
                                default:
                                    text = comp.value;
                                    break;
                            }
                            break;
                        // Other print types return empty text for any placeholder beyond the
                        // common ones, so such components print nothing.
                        default:
                            break;
                    }
                    break;

            }
            return text;
        }

        /// <summary>
        /// Prints the body of a grid component for Print_. Timescard slips print one block per
        /// entry of ht['timescards'], CZK slips one block per ht['line'] entry and return at once
        /// when that key is absent, and other types print nothing.
        /// </summary>
        private void printinfo(Model.Other.Component comp, Hashtable ht, Printtype printtype, int titleFontSize, IPrinter printer)
        {
            float position = 0f;
            int index2 = 0;
            int fontSize;
            switch (printtype)
            {
                case Printtype.Timescard:
                    // Each time card prints its name, this use's count and the remaining count
                    // across the grid's body rows, with a row break after each card.
                    var timecards = ht["timescards"] as List<Timescard_Query>;
                    foreach (var tq in timecards)
                    {
                        position = 0;
                        index2 = 0;
                        foreach (var tbody in comp.tbody.tableRowSet)
                        {
                            // Only non-empty body rows count; rows after the first start a new
                            // printed row with position reset to 0.
                            if (tbody.columnSet.Count() > 0)
                            {
                                index2++;
                                if (index2 > 1)
                                {
                                    position = 0f;
                                    printer.NewRow();
                                }
                                bool newRow = true;
                                foreach (var data in tbody.columnSet)
                                {
                                    newRow = true;
                                    string value = "";
                                    string placestr2 = data.placeholder?.Replace("#{", "").Replace("}", "");
                                    switch (placestr2)
                                    {
                                        case EnumPlaceholder.ck_name:
                                            value = tq.timecard_name;
                                            newRow = false;
                                            break;
                                        case EnumPlaceholder.times:
                                            value = $"{tq.num}次";
                                            break;
                                        case EnumPlaceholder.sy_times:
                                            // Remaining times is times_qm minus this use, e.g. 10
                                            // − 1 prints 9次.
                                            value = $"{tq.times_qm - tq.num}次";
                                            break;
                                        default:
                                            value = "";
                                            Log.Info("后台模板打印 未识别键名:" + placestr2);
                                            break;
                                    }

                                    // Column font size is 9 plus fontSize − 1, and each column
                                    // advances position by its width percentage, e.g. 50 moves the
                                    // next column by 0.5.
                                    fontSize = titleFontSize;
                                    fontSize += int.Parse(data.valueStyle.fontSize) - 1;
                                    printer.PrintText(value, fontSize, data.valueStyle.align == "" || data.valueStyle.align == "left" ? StringAlignment.Near : data.valueStyle.align == "center" ? StringAlignment.Center : StringAlignment.Far,
                                        float.Parse(data.width) / 100f, position, data.valueStyle.fontWeight == "bold", newRow);
                                    position = position + float.Parse(data.width) / 100f;
                                }
                            }
                        }
                        position = 0f;
                        printer.NewRow();
                    }
                    break;
                case Printtype.CZK:
                    // The CZK body needs a line entry in ht holding Tb_Hy_TimeCard_Query rows;
                    // without it the grid prints only its header.
                    if (!ht.ContainsKey("line")) return;
                    var lines = ht["line"] as List<Tb_Hy_TimeCard_Query>;
                    foreach (var line in lines)
                    {
                        position = 0;
                        index2 = 0;
                        foreach (var tbody in comp.tbody.tableRowSet)
                        {
                            if (tbody.columnSet.Count() > 0)
                            {
                                index2++;
                                if (index2 > 1)
                                {
                                    position = 0f;
                                    printer.NewRow();
                                }
                                bool newRow = true;

                                foreach (var data in tbody.columnSet)
                                {
                                    newRow = true;
                                    string value = "";
                                    string placestr2 = data.placeholder?.Replace("#{", "").Replace("}", "");
                                    switch (placestr2)
                                    {
                                        case EnumPlaceholder.ck_name:
                                            value = line.mc;
                                            newRow = false;
                                            break;
                                        case EnumPlaceholder.times:
                                            value = line.times;
                                            break;
                                        case EnumPlaceholder.sl:
                                            value = line.sl.ToString("0.####");
                                            break;
                                        case EnumPlaceholder.je:
                                            // The amount is dj_xs × sl, e.g. 30 × 2 = 60.
                                            value = (line.dj_xs * line.sl).Digit(je_print_digit).ToString();
                                            break;
                                        case EnumPlaceholder.dj:
                                            value = line.dj_xs.Digit(dj_print_digit).ToString();
                                            break;
                                        case EnumPlaceholder.xh:
                                            value = index2.ToString();
                                            break;
                                        default:
                                            value = "";
                                            Log.Info("后台模板打印 未识别键名:" + placestr2);
                                            break;
                                    }

                                    fontSize = titleFontSize;
                                    fontSize += int.Parse(data.valueStyle.fontSize) - 1;
                                    printer.PrintText(value, fontSize, data.valueStyle.align == "" || data.valueStyle.align == "left" ? StringAlignment.Near : data.valueStyle.align == "center" ? StringAlignment.Center : StringAlignment.Far,
                                        float.Parse(data.width) / 100f, position, data.valueStyle.fontWeight == "bold", newRow);
                                    position = position + float.Parse(data.width) / 100f;
                                }
                            }
                        }
                        position = 0f;
                        printer.NewRow();
                    }
                    break;
                default:
                    break;
            }
        }
        #endregion

    }
}
