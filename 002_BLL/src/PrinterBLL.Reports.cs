/*
 * Prints three kinds of sales report on narrow receipt paper: a cashier report, a product sales
 * summary and a shift-handover product sales report. Each public method first loads print
 * configuration record "100" and the template it points to, and returns a failed BaseResult with a
 * message if either is missing. It then reads the report data from the caller's Hashtable and gets
 * an IPrinter from PrinterFactory. It writes each line as NewRow followed by one or more PrintText
 * calls or a PrintLine separator, and calls Finish once at the end. Any exception is caught, and
 * its message is added to the result and logged; getname only serves the cashier report, renaming
 * its payment columns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Model;
using System.Drawing;
using Utility;
using System.Drawing.Printing;
using DAL;
using System.Reflection;

namespace BLL
{
    /// <summary>
    /// 打印BLL
    /// </summary>
    public partial class PrinterBLL : BaseBLL
    {

        /// <summary>
        /// 打印收银报表
        /// </summary>
        /// <param name="ht"></param>
        /// <returns></returns>
        public BaseResult Print_SY(Hashtable ht)
        {
            // Builds the cashier report from the Hashtable keys title, date, datebegin, dateend,
            // pays and list. The detail rows are discovered by reflection over SybbModel, so
            // adding a property with a PropertyAttribute to that model adds a printed line without
            // changing this method.
            BaseResult _result = new BaseResult();
            try
            {
                // All three methods read the same configuration id "100". A missing configuration
                // or template ends the call here, before any printer is created.
                var _print_config = new Ts_Print_ConfigBLL().Get(new { id = "100" }).FirstOrDefault();
                if (_print_config == null)
                {
                    _result.Success = false;
                    _result.Message.Add("请先进行小票打印设置");
                    Log.Info("请先进行小票打印设置");
                    return _result;
                }
                var _print_template = new Ts_Print_TemplateDAL(dbType).Get(new { id = _print_config.id_template }).FirstOrDefault();
                if (_print_template == null)
                {
                    _result.Success = false;
                    _result.Message.Add("未找到结账单打印模板");
                    Log.Info("未找到结账单打印模板");
                    return _result;
                }

                // These keys are required. A missing key makes the indexer return null, so
                // ToString throws and the catch block records the error.
                string title = ht["title"].ToString();
                string date = ht["date"].ToString();

                // The payment list is only used by getname to turn a coded column header into a
                // payment name. If the value is not a List<Tb_Pay>, "as" yields null.
                List<Tb_Pay> pays = ht["pays"] as List<Tb_Pay>;

                string begin = ht["datebegin"].ToString();
                string end = ht["dateend"].ToString();
                // The current user, looked up by id_user, supplies the 打印人 line.
                Tb_User user = new Tb_UserBLL().GetItem(new { id = id_user });
                //纸宽
                PrintDocument printdoc = new PrintDocument();
                // This report always uses the machine's default printer and 58 mm width, but still
                // takes Style and FontFamily from the template.
                string printname = printdoc.PrinterSettings.PrinterName;
                PaperWidth pw = PaperWidth.PaperWidth58;
                IPrinter printer = new PrinterFactory().GetPrinter(printname, pw, null, _print_template.Style, _print_template.FontFamily);
                int fontSize = 9;
                // Each row is opened with NewRow before its text is placed. The title is printed
                // at size 16 and centred, and every other header line is printed at size 9.
                printer.NewRow();
                printer.PrintText(title, 16, StringAlignment.Center, 1, 0, false, padding: true, fontStyle: FontStyle.Regular);
                printer.NewRow();
                printer.PrintText("查询:" + begin + "到" + end, 9, StringAlignment.Near, 1, 0, false, padding: true, fontStyle: FontStyle.Regular);
                printer.NewRow();
                printer.PrintText("门店编码:" + shop.bm, 9, StringAlignment.Near, 1, 0, false, padding: true, fontStyle: FontStyle.Regular);
                printer.NewRow();
                printer.PrintText("门店名称:" + shop.mc, 9, StringAlignment.Near, 1, 0, false, padding: true, fontStyle: FontStyle.Regular);
                printer.NewRow();
                printer.PrintText("打印人:" + user.name, fontSize, StringAlignment.Near, 1, 0, false, padding: true, fontStyle: FontStyle.Regular);
                printer.NewRow();
                printer.PrintText("打印时间:" + date, fontSize, StringAlignment.Near, 1, 0, false, padding: true, fontStyle: FontStyle.Regular);
                printer.NewRow();
                printer.PrintLine(9);
                // The last element of list is treated as the totals row. The loop stops at Count -
                // 1, so it never prints that element as a record; with three elements, indexes 0
                // and 1 print and index 2 feeds the 合计 line.
                List<SybbModel> list = ht["list"] as List<SybbModel>;
                // Every public instance property of SybbModel is visited for each record. The
                // order of printed lines follows the order that GetProperties returns.
                PropertyInfo[] infos = typeof(SybbModel).GetProperties();
                for (int i = 0; i < list.Count - 1; i++)
                {
                    SybbModel model = list[i];
                    foreach (var prop in infos)
                    {
                        var val = prop.GetValue(model);
                        // Properties whose value is null are skipped entirely, header included.
                        if (val != null)
                        {
                            string headername = string.Empty;
                            // Every custom attribute on the property is cast to PropertyAttribute,
                            // so the model's properties must carry only that attribute type. When
                            // there are several, the name from the last one wins.
                            var attrs = prop.GetCustomAttributes(false);
                            if (attrs != null && attrs.Length > 0)
                            {
                                foreach (PropertyAttribute attr in attrs)
                                {
                                    headername =getname( attr.Name,pays);
                                }
                            }
                            // Decimal values of zero or less are left out, so a payment column
                            // holding 0.00 prints no line on the receipt.
                            if (prop.PropertyType.Name == "Decimal" && decimal.TryParse(val.ToString(), out decimal d) && d <= 0)
                            {
                                continue;
                            }
                            // A property with no attribute keeps an empty header and is not
                            // printed; neither is the 序号 (sequence) column.
                            if (!string.IsNullOrEmpty(headername) && headername != "序号")
                            {
                                printer.NewRow();
                                printer.PrintText(headername + " " + val.ToString(), fontSize, StringAlignment.Near, 1, 0, false, padding: true, fontStyle: FontStyle.Regular);
                            }
                        }
                    }
                    // A separator line closes each record.
                    printer.NewRow();
                    printer.PrintLine(9);
                }
                printer.NewRow();
                // The total comes from je_total of the last element. An empty list makes
                // LastOrDefault return null, and the resulting exception is handled by the catch
                // below.
                printer.PrintText("合计 " + list.LastOrDefault().je_total.ToString(), fontSize, StringAlignment.Near, 1, 0, false, padding: true, fontStyle: FontStyle.Regular);
                printer.NewRow();
                // Finish is called once, after every row has been added.
                printer.Finish("");

                _result.Success = true;

            }
            catch (Exception ex)
            {
                // Success is not assigned here, so it keeps whatever value new BaseResult() gives
                // it; only the message and the log entry record the failure.
                _result.Message.Add(ex.Message);
                Log.Error(ex.ToString());
            }
            return _result;
        }

        private string getname(string headercellname,List<Tb_Pay> pays)
        {
            // A header of the form "name:code" is looked up by payment type. For "现金:3", the first
            // payment whose flag_type is 3 supplies its mc as the header; if there is none, "现金"
            // is used. A header without a colon is returned unchanged.
            if (headercellname.Contains(":"))
            {
                string[] names =headercellname.Split(':');
                // Only the part after the first colon is used as the code. Convert.ToInt32 throws
                // if it is not a number, and the exception reaches Print_SY's catch.
                Tb_Pay pay = pays.FirstOrDefault(a => a.flag_type == Convert.ToInt32(names[1]));
                if (pay != null)
                {
                    return pay.mc;
                }
                return names[0];
            }
            return headercellname;
        }

        /// <summary>
        /// 打印商品销售汇总
        /// </summary>
        /// <param name="ht"></param>
        /// <returns></returns>
        public BaseResult Print_SpSaleTotal(Hashtable ht)
        {
            // Follows the same configuration, header and printer steps as Print_SY, then prints a
            // three-column table of CpxshzModel rows from the Hashtable key list.
            BaseResult _result = new BaseResult();
            try
            {
                var _print_config = new Ts_Print_ConfigBLL().Get(new { id = "100" }).FirstOrDefault();
                if (_print_config == null)
                {
                    _result.Success = false;
                    _result.Message.Add("请先进行小票打印设置");
                    Log.Info("请先进行小票打印设置");
                    return _result;
                }
                var _print_template = new Ts_Print_TemplateDAL(dbType).Get(new { id = _print_config.id_template }).FirstOrDefault();
                if (_print_template == null)
                {
                    _result.Success = false;
                    _result.Message.Add("未找到结账单打印模板");
                    Log.Info("未找到结账单打印模板");
                    return _result;
                }

                string title = ht["title"].ToString();
                string date = ht["date"].ToString();
                string begin = ht["datebegin"].ToString();
                string end = ht["dateend"].ToString();
                Tb_User user = new Tb_UserBLL().GetItem(new { id = id_user });
                //纸宽
                PrintDocument printdoc = new PrintDocument();
                string printname = printdoc.PrinterSettings.PrinterName;
                PaperWidth pw = PaperWidth.PaperWidth58;
                IPrinter printer = new PrinterFactory().GetPrinter(printname, pw, null, _print_template.Style, _print_template.FontFamily);
                int fontSize = 9;
                printer.NewRow();
                printer.PrintText(title, 16, StringAlignment.Center, 1, 0, false, padding: true, fontStyle: FontStyle.Regular);
                printer.NewRow();
                printer.PrintText("查询:" + begin + "到" + end, 9, StringAlignment.Near, 1, 0, false, padding: true, fontStyle: FontStyle.Regular);
                printer.NewRow();
                printer.PrintText("门店编码:" + shop.bm, 9, StringAlignment.Near, 1, 0, false, padding: true, fontStyle: FontStyle.Regular);
                printer.NewRow();
                printer.PrintText("门店名称:" + shop.mc, 9, StringAlignment.Near, 1, 0, false, padding: true, fontStyle: FontStyle.Regular);
                printer.NewRow();
                printer.PrintText("打印人:" + user.name, fontSize, StringAlignment.Near, 1, 0, false, padding: true, fontStyle: FontStyle.Regular);
                printer.NewRow();
                printer.PrintText("打印时间:" + date, fontSize, StringAlignment.Near, 1, 0, false, padding: true, fontStyle: FontStyle.Regular);
                printer.NewRow();
                printer.PrintLine(9);

                // As in the cashier report, the last element holds the totals and is printed only
                // on the 合计 line.
                List<CpxshzModel> list = ht["list"] as List<CpxshzModel>;
                printer.NewRow();
                // The column positions pair up as share and start: 0.45 at 0, 0.2 at 0.45 and 0.35
                // at 0.65, which together cover the row up to 1. Data rows and the totals row
                // reuse the same pairs so that they line up under these headers.
                printer.PrintText("品名", fontSize, StringAlignment.Near, 0.45f, 0, false, padding: true, fontStyle: FontStyle.Regular);
                printer.PrintText("数量", fontSize, StringAlignment.Far, 0.2f, 0.45f, false, padding: true, fontStyle: FontStyle.Regular);
                printer.PrintText("金额", fontSize, StringAlignment.Far, 0.35f, 0.65f, false, padding: true, fontStyle: FontStyle.Regular);
                // Count - 1 excludes the totals element. A one-element list prints no detail rows,
                // only 合计.
                for (int i = 0; i < list.Count - 1; i++)
                {
                    printer.NewRow();
                    printer.PrintText(list[i].mc, 9, StringAlignment.Near, 0.45f, 0, false, padding: false, fontStyle: FontStyle.Regular);
                    printer.PrintText(list[i].sl.ToString(), 9, StringAlignment.Far, 0.2f, 0.45f, false, padding: true, fontStyle: FontStyle.Regular);
                    printer.PrintText(list[i].je_ss.ToString(), 9, StringAlignment.Far, 0.35f, 0.65f, false, padding: true, fontStyle: FontStyle.Regular);
                }
                printer.NewRow();
                printer.PrintLine(9);
                printer.NewRow();
                printer.PrintText("合计", 9, StringAlignment.Near, 0.45f, 0, false, padding: true, fontStyle: FontStyle.Regular);
                // The quantity and amount totals are both read from the last element, not summed
                // from the rows; an empty list throws here.
                printer.PrintText(list.LastOrDefault().sl.ToString(), 9, StringAlignment.Far, 0.2f, 0.45f, false, padding: true, fontStyle: FontStyle.Regular);
                printer.PrintText(list.LastOrDefault().je_ss.ToString(), 9, StringAlignment.Far, 0.35f, 0.65f, false, padding: true, fontStyle: FontStyle.Regular);
                printer.NewRow();
                printer.Finish("");

                _result.Success = true;

            }
            catch (Exception ex)
            {
                _result.Message.Add(ex.Message);
                Log.Error(ex.ToString());
            }
            return _result;
        }



        public BaseResult Print_JbSpSale(Hashtable ht)
        {
            // Success starts true but is set to false on every early return and on an exception,
            // whose message is added.
            BaseResult _result = new BaseResult() { Success = true };
            try
            {
                // The shift-handover report differs from the other two methods: it honours the
                // template's Style, printer name, size and blank-line settings. It also computes
                // its totals itself instead of reading them from a totals element.
                var _print_config = new Ts_Print_ConfigBLL().Get(new { id = "100" }).FirstOrDefault();
                if (_print_config == null)
                {
                    Log.Info("请先进行小票打印设置");
                    _result.Success = false;
                    _result.Message.Add("请先进行小票打印设置");
                    Log.Info("请先进行小票打印设置");
                    return _result;
                }
                var template = new Ts_Print_TemplateDAL(dbType).Get(new { id = _print_config.id_template }).FirstOrDefault();
                if (template == null)
                {
                    Log.Info("未找到小票打印模板");
                    _result.Success = false;
                    _result.Message.Add("未找到结账单打印模板");
                    Log.Info("未找到结账单打印模板");
                    return _result;
                }

                // Style "0" means the template is set not to print, so the call fails with that
                // message before a printer is created.
                if (template != null && template.Style == "0")  //不打印
                {
                    Log.Info("交班打印设置为不打印");
                    _result.Success = false;
                    _result.Message.Add("设置的打印方式为不打印");
                    return _result;
                }
                string dyrq = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                string bt = "商品销售报表";
                // The title defaults to 商品销售报表 and is replaced only when _title is supplied.
                if (ht.ContainsKey("_title"))
                {
                    bt = ht["_title"].ToString();
                }
                // _user and _rq are required; a missing key throws and is caught below.
                string yhm = ht["_user"].ToString();
                string rq = ht["_rq"].ToString();
                List<Nextshift_SpSale> spsale = new List<Nextshift_SpSale>();
                List<Nextshift_SpSale> spfl = new List<Nextshift_SpSale>();
                List<Nextshift_SpSale> spfl_father = new List<Nextshift_SpSale>();
                // Each of the three lists is optional and starts empty. A missing key still prints
                // its section headers, with no rows and totals of 0.
                if (ht.ContainsKey("_sps"))
                {
                    spsale = ht["_sps"] as List<Nextshift_SpSale>;
                }
                if (ht.ContainsKey("_sps_fl"))
                {
                    spfl = ht["_sps_fl"] as List<Nextshift_SpSale>;
                }
                if (ht.ContainsKey("_sps_fl_father"))
                {
                    spfl_father = ht["_sps_fl_father"] as List<Nextshift_SpSale>;
                }
                var allpay = new Tb_PayBLL().GetAllList();
                string printname = template.PrintName;
                // A printer name is required unless the template's Style is "2".
                if (string.IsNullOrEmpty(printname) && template.Style != "2")
                {
                    Log.Info("交班商品销售报表未设置打印机");
                    _result.Success = false;
                    _result.Message.Add("未设置打印机");
                    return _result;

                }
                Log.Info("交班商品销售报表打印");

                var lastJb = new Td_Ls_Jb_1BLL().GetNoShowJe();
                // An unparsable Blank leaves blank at 0, meaning no trailing blank lines. A Count of
                // 0 is raised to 1.
                int.TryParse(template?.Blank.ToString(), out int blank);
                int.TryParse(template?.Count.ToString(), out int count);
                if (count == 0)
                {
                    count = 1;
                }
                PrintDocument printdoc = new PrintDocument();
                PaperWidth pw = PaperWidth.PaperWidth58;
                if (template == null)
                {
                    pw = PaperWidth.PaperWidth80;
                }
                else
                {
                    // An empty PrintName falls back to the default printer of a new PrintDocument.
                    printname = (template?.PrintName) == "" ? printdoc.PrinterSettings.PrinterName : template.PrintName;
                    // Size 58 selects 58 mm and 76 selects 76 mm; any other value, such as 80 or
                    // 0, selects 80 mm.
                    pw = template?.Size == 58 ? PaperWidth.PaperWidth58 : (template.Size == 76 ? PaperWidth.PaperWidth76 : PaperWidth.PaperWidth80);
                }

                // The title here is printed at size 12, smaller than the size 16 used by the other
                // two reports.
                IPrinter printer = new PrinterFactory().GetPrinter(printname, pw, null, template.Style, template.FontFamily);
                printer.NewRow();
                printer.PrintText(bt, 12, StringAlignment.Center, 1, 0, false, padding: true, fontStyle: FontStyle.Regular);
                printer.NewRow();
                printer.PrintText("打印时间:" + dyrq, 9, StringAlignment.Near, 1, 0, false, padding: true, fontStyle: FontStyle.Regular);
                printer.NewRow();
                printer.PrintText("门店:" + mc_shop, 9, StringAlignment.Near, 1, 0, false, padding: true, fontStyle: FontStyle.Regular);
                printer.NewRow();
                printer.PrintText("操作员:" + yhm, 9, StringAlignment.Near, 1, 0, false, padding: true, fontStyle: FontStyle.Regular);
                printer.NewRow();
                printer.PrintText("当班时间:" + rq, 9, StringAlignment.Near, 1, 0, false, padding: true, fontStyle: FontStyle.Regular);
                printer.NewRow();
                printer.PrintLine(9);
                printer.NewRow();
                // The four columns use shares 0.35, 0.2, 0.2 and 0.25, starting at 0, 0.35 and
                // 0.55, with the amount column starting near 0.75.
                printer.PrintText("名称", 9, StringAlignment.Near, 0.35f, 0, false, padding: true, fontStyle: FontStyle.Regular);
                printer.PrintText("单位", 9, StringAlignment.Far, 0.2f, 0.35f, false, padding: true, fontStyle: FontStyle.Regular);
                printer.PrintText("数量", 9, StringAlignment.Far, 0.2f, 0.55f, false, padding: true, fontStyle: FontStyle.Regular);
                printer.PrintText("金额", 9, StringAlignment.Far, 0.25f, 0.77f, false, padding: true, fontStyle: FontStyle.Regular);
                printer.NewRow();
                printer.PrintLine(9);
                for (var i = 0; i <= spsale.Count - 1; i++)
                {
                    Nextshift_SpSale spsaleone = spsale[i];
                    printer.NewRow();
                    printer.PrintText(spsaleone.mc, 9, StringAlignment.Near, 0.35f, 0, false, padding: false, fontStyle: FontStyle.Regular);
                    printer.PrintText(spsaleone.dw?.ToString(), 9, StringAlignment.Far, 0.2f, 0.35f, false, padding: true, fontStyle: FontStyle.Regular);
                    printer.PrintText(spsaleone.sl.ToString(), 9, StringAlignment.Far, 0.2f, 0.55f, false, padding: true, fontStyle: FontStyle.Regular);
                    printer.PrintText(spsaleone.je.ToString(), 9, StringAlignment.Far, 0.25f, 0.75f, false, padding: true, fontStyle: FontStyle.Regular);
                }

                #region 汇总
                printer.NewRow();
                printer.PrintText("合计:", 9, StringAlignment.Near, 0.35f, 0, false, padding: true, fontStyle: FontStyle.Regular);
                printer.PrintText("", 9, StringAlignment.Far, 0.2f, 0.35f, false, padding: true, fontStyle: FontStyle.Regular);
                // The totals are summed over every element of spsale, so no element is reserved as
                // a totals row; an empty list sums to 0.
                printer.PrintText(spsale.Sum(a => a.sl).ToString(), 9, StringAlignment.Far, 0.2f, 0.55f, false, padding: true, fontStyle: FontStyle.Regular);
                printer.PrintText(spsale.Sum(a => a.je).ToString(), 9, StringAlignment.Far, 0.25f, 0.75f, false, padding: true, fontStyle: FontStyle.Regular);
                printer.NewRow();
                printer.PrintLine(9);
                printer.NewRow();
                // The category section prints the parent categories (大分类, from _sps_fl_father)
                // first, then the sub-categories (小分类, from _sps_fl). Each has its own header and
                // separator, and neither has a totals line.
                printer.PrintText("按分类", 9, StringAlignment.Near, 1f, 0, true, padding: true, fontStyle: FontStyle.Regular);
                printer.NewRow();
                printer.PrintLine(9);
                printer.NewRow();
                printer.PrintText("大分类", 9, StringAlignment.Near, 0.55f, 0, false, padding: false, fontStyle: FontStyle.Regular);
                printer.PrintText("数量", 9, StringAlignment.Far, 0.2f, 0.55f, false, padding: true, fontStyle: FontStyle.Regular);
                printer.PrintText("金额", 9, StringAlignment.Far, 0.25f, 0.77f, false, padding: true, fontStyle: FontStyle.Regular);
                printer.NewRow();
                printer.PrintLine(9);
                for (var i = 0; i <= spfl_father.Count - 1; i++)
                {
                    Nextshift_SpSale spfl_fatherone = spfl_father[i];
                    printer.NewRow();
                    printer.PrintText(spfl_fatherone.mc_spfl, 9, StringAlignment.Near, 0.55f, 0, false, padding: false, fontStyle: FontStyle.Regular);
                    printer.PrintText(spfl_fatherone.sl.ToString(), 9, StringAlignment.Far, 0.2f, 0.55f, false, padding: true, fontStyle: FontStyle.Regular);
                    printer.PrintText(spfl_fatherone.je.ToString(), 9, StringAlignment.Far, 0.25f, 0.75f, false, padding: true, fontStyle: FontStyle.Regular);
                }
                printer.NewRow();
                printer.PrintLine(9);
                printer.NewRow();
                printer.PrintText("小分类", 9, StringAlignment.Near, 0.55f, 0, false, padding: true, fontStyle: FontStyle.Regular);
                printer.PrintText("数量", 9, StringAlignment.Far, 0.2f, 0.55f, false, padding: true, fontStyle: FontStyle.Regular);
                printer.PrintText("金额", 9, StringAlignment.Far, 0.25f, 0.77f, false, padding: true, fontStyle: FontStyle.Regular);
                printer.NewRow();
                printer.PrintLine(9);
                for (var i = 0; i <= spfl.Count - 1; i++)
                {
                    Nextshift_SpSale spflone = spfl[i];
                    printer.NewRow();
                    printer.PrintText(spflone.mc_spfl, 9, StringAlignment.Near, 0.55f, 0, false, padding: false, fontStyle: FontStyle.Regular);
                    printer.PrintText(spflone.sl.ToString(), 9, StringAlignment.Far, 0.2f, 0.55f, false, padding: true, fontStyle: FontStyle.Regular);
                    printer.PrintText(spflone.je.ToString(), 9, StringAlignment.Far, 0.25f, 0.75f, false, padding: true, fontStyle: FontStyle.Regular);
                }
                #endregion

                // Blank adds that many rows holding a single space after the last section; for
                // example, Blank 3 adds three such rows before Finish.
                if (blank > 0)
                {
                    for (int h = 0; h < blank; h++)
                    {
                        printer.NewRow();
                        printer.PrintText(" ", 9, StringAlignment.Near, 1, 0, false, padding: true, fontStyle: FontStyle.Regular);
                    }
                }
                printer.NewRow();
                // Success is set to true only after Finish returns.
                printer.Finish("");
                _result.Success = true;
            }
            catch (Exception ex)
            {
                // Unlike the other two methods, this catch explicitly marks the result as failed.
                _result.Success = false;
                _result.Message.Add(ex.Message);
                Log.Error(ex.ToString());
            }
            return _result;
        }
    }
}
