/*
 * Prints a checkout receipt from a Hashtable of caller parameters. It returns a failed BaseResult
 * early when the local print switch, the receipt config or the template rules printing out. Online
 * templates are passed whole to PrinterOnlineBLL. Otherwise the template's JSON attribute list
 * drives the layout. For each copy a new printer from PrinterFactory walks the head, detail, total
 * and foot sections in that order, adds blank rows and then finishes as an image or a print job.
 * Any exception is caught and returned as a failed result.
 */
using DAL;
using Model;
using Model.Enums;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Utility;
using System.Drawing;

namespace BLL
{
	public partial class PrinterBLL : BaseBLL
	{
		/// <summary>
		/// 结账单打印 4.4.029
		/// </summary>
		/// <param name="ht">参数组</param>
		/// <returns>打印结果</returns>
		public BaseResult Print_Jzd(Hashtable ht)
		{
			// ret starts as a success. Each precondition that fails sets Success to false, adds a
			// message and returns at once, so later steps can assume the checks above them passed.
			BaseResult ret = new BaseResult() { Success = true };
			try
			{
				//判断是否开启收款后打印小票
				var print_on = new Ts_LocalDAL(dbType).Get().FirstOrDefault(t => t.bm == "print")?.value;
				// type stays empty unless the caller passes it. An empty type is one of the three
				// conditions that together block printing below.
				string type = "";
				if (ht.ContainsKey("type"))
				{
					type = ht["type"].ToString();
				}
				string title = string.Empty;
				if (ht.ContainsKey("title"))     //获取指定参数  表头名称
				{
					title = ht["title"].ToString();
				}
				// "_title" is read after "title", so when both keys are present "_title" wins.
				if (ht.ContainsKey("_title"))     //获取指定参数  表头名称
				{
					title = ht["_title"].ToString();
				}
				// 微信支付的对象
				WxPayResult payResult = null;
				if (ht.ContainsKey("_wxpayResult"))
				{
					// The "as" cast leaves payResult null when the value has another type. A
					// non-null payResult later forces image output and FinishImage.
					payResult = ht["_wxpayResult"] as WxPayResult;
				}
				// 通联支付的对象
				PayResultQuery tlResult = null;
				if (ht.ContainsKey("_payResult"))
				{
					// tlResult is only read in the payment rows, for the coupon amount line.
					tlResult = ht["_payResult"] as PayResultQuery;
				}
				string output_image = "0";
				if (ht.ContainsKey("output_image"))
				{
					output_image = ht["output_image"].ToString();
				}
				//增加:如果没有打开功能,则也不打印小票
				if (print_on != "1" && type == "" && output_image != "1")
				{
					// Reached only when the local "print" switch is not "1", no type was passed
					// and no image output was asked for. Any one of these lets printing go on.
					ret.Success = false;
					ret.Message.Add("请先开启收款后打印小票");
					Log.Info("请先开启收款后打印小票");
					return ret;
				}
				// The receipt config is the Ts_Print_Config row with id "100". Its id_template
				// selects the template below.
				Ts_Print_Config config = new Ts_Print_ConfigBLL().Get(new { id = "100" }).FirstOrDefault();
				//1、先判断本地是否设置了小票打印的配置
				if (config == null)
				{
					ret.Success = false;
					ret.Message.Add("请先进行小票打印设置");
					Log.Info("请先进行小票打印设置");
					return ret;
				}
				//2、判断本地的小票打印配置是否测试了小票设置  
				Ts_Print_Template template = new Ts_Print_TemplateDAL(dbType).Get(new Where<Ts_Print_Template>().And(t => t.Bm == config.id_template)).FirstOrDefault();
				// The template is matched by its Bm against config.id_template.
				if (template == null)
				{
					ret.Success = false;
					ret.Message.Add("未找到结账单打印模板");
					Log.Info("未找到结账单打印模板");
					return ret;
				}
				// Style "0" stops here. The checks below treat "1" as image output and "2" as the
				// style that may run without a printer name.
				if (template.Style == "0")//打印方式为不打印
				{
					ret.Success = false;
					ret.Message.Add("设置的打印方式为不打印");
					Log.Info("设置的打印方式为不打印");
					return ret;
				}
				//2.1 在线小票打印
				if (template?.flag_online == 1)
				{
					// Online templates get the same ht and are printed by PrinterOnlineBLL. None
					// of the local layout below runs for them.
					return new PrinterOnlineBLL().Print_OnlineJzd(ht, template, false);
				}
				//3、处理入参
				string printName = string.Empty;

				// 获取小票头实体
				Td_Pos_1 head = new Td_Pos_1();
				//获取小票其他类型： 明细、付款、打印模板、会员信息
				List<Line> lines = new List<Line>();
				// When "_head" is absent, head stays a blank Td_Pos_1 and lines and sks stay empty
				// lists.
				List<Td_Pos_Sk> sks = new List<Td_Pos_Sk>();
				Td_Ls_Dd_1 dd_head = null;
				// 补打时打印补打时间
				bool isNeedPrintDate = false;
				string test_model = "";
				if (ht.ContainsKey("_head"))   //获取指定参数  小票头，小票明细，收款记录
				{
					// "_lines" and "_sks" are only read when "_head" is present, so the three are
					// expected to be supplied together.
					head = ht["_head"] as Td_Pos_1;
					lines = ht["_lines"] as List<Line>;
					sks = ht["_sks"] as List<Td_Pos_Sk>;
				}
				if (ht.ContainsKey("_dd_1"))
				{
					dd_head = ht["_dd_1"] as Td_Ls_Dd_1;
				}
				if (payResult != null || output_image == "1")    //如果是微信支付或输出图片
				{
					// Image output forces Style "1" and points PrintName at a png named after the
					// receipt number dh in the app base directory. That also gets past the
					// missing-printer check further down.
					template.Style = "1"; // 强制为图片打印
					template.PrintName = AppDomain.CurrentDomain.BaseDirectory + "\\" + head.dh + ".png";
				}
				//特殊处理-- 因为在切换会员后会导致WebPOS页面的会员信息不更新 所以从数据库查询出打印小票需要的会员数据
				Member hyinfo = null;
				string morecardxf = "0";
				if (ht.ContainsKey("member"))
				{
					// use_morecardxf is only looked up when a member is passed. Otherwise
					// morecardxf stays "0" and the masked card-number row in the payment section
					// never prints.
					morecardxf = new Ts_ParmBLL().Get("use_morecardxf");
					hyinfo = ht["member"] as Member;
				}
				//次卡列表
				List<Timescard_Query> timescards = null;
				if (ht.ContainsKey("timescards_total"))
				{
					timescards = ht["timescards_total"] as List<Timescard_Query>;
				}
				string json_refund = "";
				//当日收款之和
				if (ht.ContainsKey("_refund"))
				{
					json_refund = ht["_refund"].ToString();
				}
				if (ht.ContainsKey("type"))
				{
					// The value "buda" marks a reprint. GetTemplateTextValue then gets
					// isNeedPrintDate as true, and a reprint-time row follows the head_rq row.
					if (ht["type"].ToString() == "buda")
					{
						isNeedPrintDate = true;
					}
				}
				if (ht.ContainsKey("test_model"))
				{
					test_model = ht["test_model"].ToString();
				}


				List<Tb_Spfl> list_spfl = null;
				// When this parameter is "1", the category list is loaded so the detail loop can
				// print "-" in place of quantity and price for some lines.
				string is_spfl_printzldj = new Ts_ParmBLL().Get("is_spfl_printzldj");
				if (is_spfl_printzldj == "1")
				{
					list_spfl = new Tb_SpflBLL().GetList();
				}
				List<Tb_Pay> paylist = new Tb_PayBLL().Get();
				var shop = mc_shop;
				Tb_User user = new Tb_UserBLL().GetItem(new Where<Tb_User>().And(t => t.id == head.id_jbr));

				Baseinfo baseInfo = null;
				// Member data is rebuilt from the database only when the receipt has a member id
				// and the passed member is missing or has no je.
				if (head.id_hy != null && head.id_hy != "")
				{

					if (hyinfo == null || hyinfo.je == null)
					{
						// A new Member replaces the one from ht, so only baseinfo, je, jf and
						// timescard are filled. They come from MemberBLL.
						hyinfo = new Member();



						baseInfo = new MemberBLL().GetItem(head.id_hy);
						hyinfo.baseinfo = baseInfo;

						BaseResult member_result = new MemberBLL().GetMemberById(head.id_hy);
						if (member_result != null && member_result.Success)
						{
							Member datamember = member_result.Data as Member;
							if (datamember != null)
							{
								hyinfo.je = datamember.je;
								hyinfo.jf = datamember.jf;
								hyinfo.timescard = datamember.timescard;
							}
						}
					}
				}

				//查询卡类支付方式的key
				var czkid = paylist.FirstOrDefault(t => t.flag_type == (int)PayFlagType.储值)?.id;
				//卡类支付方式的付款信息
				var sks_czk = sks.Where(t => t.id_pay == czkid).ToList();
				//储值卡余额:用于判断是否是会员储值消费订单
				decimal czk_ye = -1;
				// czk_ye stays -1 when no payment uses the stored-value pay type. Otherwise it is
				// the sum of je_ye rounded to je_print_digit. The head and total sections pass it
				// on, and the foot passes 0.
				if (sks_czk != null && sks_czk.Count > 0)
				{
					//储值卡余额
					czk_ye = sks_czk.Sum(t => t.je_ye).Digit(je_print_digit);
				}

				// 初始化模板相关
				printName = template.PrintName;
				// A missing printer name is accepted only for Style "2".
				if (string.IsNullOrEmpty(printName) && template.Style != "2")         //如果小票打印机未设置，并且方式不是Excel
				{
					ret.Success = false;
					ret.Message.Add("小票未设置打印机");
					return ret;
				}
				// Size 58 maps to _58 and 76 maps to _76. Any other size, 80 included, falls to
				// _80.
				PaperWidth paperWidth = (template.Size == 58 ? PaperWidth._58 : (template.Size == 76 ? PaperWidth._76 : PaperWidth._80));
				//b.读取小票的内容
				var attributes = JsonConvert.DeserializeObject<List<TemplateAttribute>>(template?.Attribute);
				int count = 0;
				// Count is parsed from its string form. A result of 0, including a failed parse,
				// is raised to 1, so at least one copy prints.
				int.TryParse(template != null ? template.Count.ToString() : null, out count);
				if (count == 0)
				{
					count = 1;
				}
				int sleep = 0;
				int.TryParse(template != null ? template.Sleep.ToString() : null, out sleep);
				if (sleep > 0)
				{
					// Sleep is taken as seconds and turned into milliseconds, so 2 becomes 2000.
					// It is only waited between copies, never before the first one.
					sleep = 1000 * sleep;
				}
				int blank = 0;
				// blank is the number of space rows appended to the end of every copy.
				int.TryParse(template != null ? template.Blank.ToString() : null, out blank);
				Log.Info(string.Format("打印结账单, 单号:{0} ", head.dh));
				// k is the copy index. Every copy gets its own printer and reprints every section
				// from the start.
				for (int k = 0; k < count; k++)
				{
					if (k > 0)
					{
						Thread.Sleep(sleep);
					}
					// The printer made here is closed at the end of this copy by FinishImage or
					// Finish.
					IPrinter printer = new PrinterFactory().GetPrinter(printName, paperWidth, null, template.Style, template.FontFamily);
					foreach (TemplateAttribute attr in attributes.Where(a => a.Data == "head"))
					{
						// Every section uses the same row rule. Text containing "------" prints a
						// divider, blank text prints a space row, and anything else prints the
						// field's resolved value.
						if (attr.Text.Contains("------"))
						{
							printer.NewRow();
							printer.PrintLine(9);
						}
						else if (attr.Text.Trim() == "")
						{
							printer.NewRow();
							printer.PrintText(" ", 9, StringAlignment.Near, 1, 0, false, true, "");
						}
						else
						{
							if (attr.Visible)
							{
								// GetTemplateTextValue resolves the attribute into text from the
								// receipt, lines, payments and member. An empty result prints no
								// value row.
								string text = GetTemplateTextValue(head, lines, sks, attr, hyinfo, false, isNeedPrintDate, czk_ye);
								if (text != "")
								{
									//只对二联打印小票中第二联的标题处理
									if (attr.Field == "head_title" && title != "" && k == 0)
									{
										// This branch runs only in the first copy (k == 0) when a
										// title was passed. head_title then prints 4 points
										// smaller, followed by a label row.
										text = text ?? "";
										printer.NewRow();
										printer.PrintText(text, attr.FontSize - 4, (attr.textalign == "1" ? StringAlignment.Center : (attr.textalign == "0" ? StringAlignment.Near : StringAlignment.Far)), 1, 0, attr.Bold, true, "");
										//根据类型在标题上方显示打印类型
										string str_dj = string.Empty;
										// Bill types other than these three leave str_dj empty.
										// The label row then holds only test_model and/or
										// "(title)". For LS020 with title X the row reads 退货打印(X).
										switch (head.bm_djlx)
										{
											case "LS020": str_dj = "退货打印"; break;
											case "LS030": str_dj = "积分兑换打印"; break;
											case "LS040": str_dj = "换货打印"; break;
										}
										//练习模式
										if (!string.IsNullOrEmpty(test_model))
										{
											str_dj = test_model;
										}
										if (!string.IsNullOrEmpty(title))
										{
											str_dj = str_dj + string.Format("({0})", title);
										}
										printer.NewRow();
										printer.PrintText(str_dj, 9, (attr.textalign == "1" ? StringAlignment.Center : (attr.textalign == "0" ? StringAlignment.Near : StringAlignment.Far)), 1, 0, attr.Bold, true, "", FontStyle.Regular);
									}
									else
									{
										printer.NewRow();
										printer.PrintText(text, attr.FontSize, (attr.textalign == "1" ? StringAlignment.Center : (attr.textalign == "0" ? StringAlignment.Near : StringAlignment.Far)), 1, 0, attr.Bold, true, "");
									}
								}
								// The reprint time is added under the date row whenever
								// isNeedPrintDate is set, even if the date text itself was empty.
								if (attr.Field == "head_rq" & isNeedPrintDate)
								{
									printer.NewRow();
									printer.PrintText("补打时间:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), attr.FontSize, (attr.textalign == "1" ? StringAlignment.Center : (attr.textalign == "0" ? StringAlignment.Near : StringAlignment.Far)), 1, 0, attr.Bold, true, "");
								}
								// After the receipt number, the merchant order number of the first
								// payment whose pay type has flag_type 66, 10, 5 or 4 is printed.
								// Only that one payment is shown.
								if (attr.Field == "head_dh")
								{
									//人民币支付
									var szrmb = paylist.FirstOrDefault(a => a.flag_type == 66)?.id;
									//云闪付
									var ysf = paylist.FirstOrDefault(a => a.flag_type == 10)?.id;
									//微信
									var wx = paylist.FirstOrDefault(a => a.flag_type == 5)?.id;
									//支付宝
									var zfb = paylist.FirstOrDefault(a => a.flag_type == 4)?.id;
									//判断是否是第三方支付
									var skitem = sks.FirstOrDefault(a => a.id_pay == szrmb || a.id_pay == ysf || a.id_pay == wx || a.id_pay == zfb);
									if (skitem != null)
									{
										printer.NewRow();
										printer.PrintText("商户订单号:" + skitem.dh_pay, attr.FontSize, (attr.textalign == "1" ? StringAlignment.Center : (attr.textalign == "0" ? StringAlignment.Near : StringAlignment.Far)), 1, 0, attr.Bold, true, "");
									}
								}
							}
							// This sits outside the Visible check. Order number, consignee, phone
							// and address print at the head_hy_zk position whenever dd_head was
							// passed, even if that field is hidden.
							if (attr.Field == "head_hy_zk" && dd_head != null)
							{
								printer.NewRow();
								printer.PrintText("订单号:" + dd_head.dh, attr.FontSize, (attr.textalign == "1" ? StringAlignment.Center : (attr.textalign == "0" ? StringAlignment.Near : StringAlignment.Far)), 1, 0, attr.Bold, true, "");
								printer.NewRow();
								printer.PrintText("收货人:" + dd_head.shr, attr.FontSize, (attr.textalign == "1" ? StringAlignment.Center : (attr.textalign == "0" ? StringAlignment.Near : StringAlignment.Far)), 1, 0, attr.Bold, true, "");
								printer.NewRow();
								printer.PrintText("电话:" + dd_head.shr_phone, attr.FontSize, (attr.textalign == "1" ? StringAlignment.Center : (attr.textalign == "0" ? StringAlignment.Near : StringAlignment.Far)), 1, 0, attr.Bold, true, "");
								printer.NewRow();
								printer.PrintText("地址:" + dd_head.shr_address, attr.FontSize, (attr.textalign == "1" ? StringAlignment.Center : (attr.textalign == "0" ? StringAlignment.Near : StringAlignment.Far)), 1, 0, attr.Bold, true, "");
								// The delivery label prints on its own row, and only when a
								// carrier name is present.
								if (dd_head.fs_wl_mc != "")
								{
									printer.NewRow();
									printer.PrintText("配送:" + dd_head.fs_wl_mc, attr.FontSize, (attr.textalign == "1" ? StringAlignment.Center : (attr.textalign == "0" ? StringAlignment.Near : StringAlignment.Far)), 1, 0, attr.Bold, true, "");
								}
							}
						}
					}
					// The four column attributes are looked up once. They decide the column widths
					// and the fonts and alignment of every detail line.
					TemplateAttribute attrmc = attributes.FirstOrDefault(t => t.Field == "detail_mc");
					TemplateAttribute attrsl = attributes.FirstOrDefault(t => t.Field == "detail_sl");
					TemplateAttribute attrdj = attributes.FirstOrDefault(t => t.Field == "detail_dj");
					TemplateAttribute attrje = attributes.FirstOrDefault(t => t.Field == "detail_je");
					int total_cnt = 1;
					float each = 0.0f;
					float start = 0.0f;
					// isstart makes sure the heading row is opened only once, on the first text
					// attribute of the detail section.
					bool isstart = true;
					if (attrmc != null && attrmc.Visible)
					{
						total_cnt++;
					}
					if (attrsl != null && attrsl.Visible)
					{
						total_cnt++;
					}
					if (attrdj != null && attrdj.Visible)
					{
						total_cnt++;
					}
					if (attrje != null && attrje.Visible)
					{
						total_cnt++;
					}
					// Each visible column adds one share to total_cnt, which starts at 1 because
					// the name column takes two shares. With name, quantity, price and amount all
					// visible, total_cnt is 5 and each is 0.2, so the name gets 0.4 of the width
					// and the other three get 0.2 apiece.
					each = float.Parse((1.0 / total_cnt).ToString());
					foreach (TemplateAttribute attr in attributes.Where(a => a.Data == "detail"))
					{
						// The "1"-suffixed attributes are skipped, except detail_mc1. That
						// attribute drives the per-line loop further down.
						if (attr.Field == "detail_sl1" || attr.Field == "detail_dj1" || attr.Field == "detail_je1")
						{
							continue;
						}
						if (attr.Text.Contains("------"))
						{
							printer.NewRow();
							printer.PrintLine(9);
						}
						else if (attr.Text.Trim() == "")
						{
							printer.NewRow();
							printer.PrintText(" ", 9, StringAlignment.Near, 1, 0, false, true, "");
						}
						else
						{
							// total_cnt above 1 means at least one column is visible. Otherwise no
							// heading row is opened.
							if (total_cnt > 1 & isstart)
							{
								isstart = false;
								printer.NewRow();
							}
							if (attr.Field == "detail_mc" && attr.Visible)
							{
								// start is the left offset as a fraction of the row width. With
								// each at 0.2, the name heading sits at 0, quantity at 0.4, price
								// at 0.6 and amount at 0.8.
								printer.PrintText("品名", attr.FontSize, (attr.textalign == "1" ? StringAlignment.Center : (attr.textalign == "0" ? StringAlignment.Near : StringAlignment.Far)), each * 2, 0, attr.Bold, true, "");
								start = each * 2;
							}
							if (attr.Field == "detail_sl" && attr.Visible)
							{
								printer.PrintText("数量", attr.FontSize, (attr.textalign == "1" ? StringAlignment.Center : (attr.textalign == "0" ? StringAlignment.Near : StringAlignment.Far)), each, start, attr.Bold, true, "");
								start += each;
							}
							if (attr.Field == "detail_dj" && attr.Visible)
							{
								printer.PrintText("单价", attr.FontSize, (attr.textalign == "1" ? StringAlignment.Center : (attr.textalign == "0" ? StringAlignment.Near : StringAlignment.Far)), each, start, attr.Bold, true, "");
								start += each;
							}
							if (attr.Field == "detail_je" && attr.Visible)
							{
								printer.PrintText("金额", attr.FontSize, (attr.textalign == "1" ? StringAlignment.Center : (attr.textalign == "0" ? StringAlignment.Near : StringAlignment.Far)), each, start, attr.Bold, true, "");
								start += each;
							}
							// detail_mc1 prints one row per line with the same offsets as the
							// headings, whether or not detail_mc1 itself is visible.
							if (attr.Field == "detail_mc1")
							{
								foreach (Line line in lines)
								{
									if (total_cnt > 1)
									{
										printer.NewRow();
									}
									start = 0;
									if (attrmc != null && attrmc.Visible)
									{
										string mc = line.mc;
										// Only one prefix is added. A special price that differs
										// from the retail price wins over a promotion discount,
										// which wins over the gift flag.
										if (line.dj_tj > 0 && line.dj_tj != line.dj_ls)
										{
											mc = "(特)" + mc;
										}
										else if (line.je_yh_cx > 0)
										{
											mc = "(促)" + mc;
										}
										else if (line.flag_zs)
										{
											mc = "(赠)" + mc;
										}
										// The name uses attrmc's font size and alignment but the
										// bold setting of detail_mc1.
										printer.PrintText(mc, attrmc.FontSize, (attrmc.textalign == "1" ? StringAlignment.Center : (attrmc.textalign == "0" ? StringAlignment.Near : StringAlignment.Far)), each * 2, 0, attr.Bold, false, "");
										start = each * 2;
									}
									//如果开启设置 则不打印不称重的商品单价数量
									var flag = true;
									// A line with flag_czfs 1, whose category has flag_noprintzl
									// 1, prints "-" for quantity and price. The amount column is
									// not affected.
									if (is_spfl_printzldj == "1" && line.flag_czfs == 1 && list_spfl != null)
									{
										var spfl_model = list_spfl.FirstOrDefault(a => a.id == line.id_spfl);
										if (spfl_model != null && spfl_model.flag_noprintzl == 1)
										{
											flag = false;
											Log.Info("分类 " + spfl_model.mc + "设置不打印单价数量");
										}
									}
									if (attrsl != null && attrsl.Visible)
									{
										if (flag)
										{
											// Lines with flag_czfs 1 keep the default decimal
											// text. Others use "0.####" to drop trailing zeros, so
											// 2.50 prints as 2.5.
											var numstr = line.sl.Digit(sl_print_digit).ToString();
											if (line.flag_czfs != 1)
											{
												numstr = line.sl.Digit(sl_print_digit).ToString("0.####");
											}
											printer.PrintText(numstr, attrmc.FontSize, (attrsl.textalign == "1" ? StringAlignment.Center : (attrsl.textalign == "0" ? StringAlignment.Near : StringAlignment.Far)), each, start, attr.Bold, true, "");
										}
										else
										{
											printer.PrintText("-", attrmc.FontSize, (attrsl.textalign == "1" ? StringAlignment.Center : (attrsl.textalign == "0" ? StringAlignment.Near : StringAlignment.Far)), each, start, attr.Bold, true, "");
										}
										start += each;
									}
									if (attrdj != null && attrdj.Visible)
									{
										if (flag)
										{
											// The price shows dj_tj when it is non-zero, otherwise
											// dj.
											printer.PrintText((line.dj_tj == 0 ? line.dj.Digit(dj_print_digit).ToString() : line.dj_tj.Digit(dj_print_digit).ToString()), attrdj.FontSize, (attrdj.textalign == "1" ? StringAlignment.Center : (attrdj.textalign == "0" ? StringAlignment.Near : StringAlignment.Far)), each, start, attr.Bold, true, "");
										}
										else
										{
											printer.PrintText("-", attrdj.FontSize, (attrdj.textalign == "1" ? StringAlignment.Center : (attrdj.textalign == "0" ? StringAlignment.Near : StringAlignment.Far)), each, start, attr.Bold, true, "");
										}
										start += each;
									}
									if (attrje != null && attrje.Visible)
									{
										// The amount is je_ys rounded to je_print_digit and always
										// prints when the column is visible.
										printer.PrintText(line.je_ys.Digit(je_print_digit).ToString(), attrje.FontSize, (attrje.textalign == "1" ? StringAlignment.Center : (attrje.textalign == "0" ? StringAlignment.Near : StringAlignment.Far)), each, start, attr.Bold, true, "");
										start += each;
									}
									//处理积分兑换 明细信息
									if (head.bm_djlx == "LS030")
									{
										// LS030 lines get an extra row with the retail price and
										// the points deducted as an absolute value.
										printer.NewRow();
										printer.PrintText(string.Format("原价:{0} 扣减积分:{1}", line.dj_ls, Math.Abs(line.jf_sp)), attrje.FontSize, (attrje.textalign == "1" ? StringAlignment.Center : (attrje.textalign == "0" ? StringAlignment.Near : StringAlignment.Far)), 1, 0, attr.Bold, true, "");
									}
								}
							}
						}
					}
					// iscxzj controls divider rows in the total section. It becomes false after a
					// total_cx with no promotions or a total_yh with no discount, and a later
					// non-empty generic row sets it back to true.
					bool iscxzj = true;
					bool isfkfs = true;
					bool isFirstCx = true;
					int num = 0;
					foreach (TemplateAttribute attr in attributes.Where(a => a.Data == "total"))
					{
						// A divider is skipped while iscxzj is false, so no empty block is fenced
						// off. The "&" evaluates both operands.
						if (attr.Text.Contains("------") & iscxzj)
						{
							printer.NewRow();
							printer.PrintLine(9);
						}
						else if (attr.Text.Trim() == "")
						{
							printer.NewRow();
							printer.PrintText(" ", 9, StringAlignment.Near, 1, 0, false, true, "");
						}
						else if (attr.Visible)
						{

							string text = GetTemplateTextValue(head, lines, sks, attr, hyinfo, false, isNeedPrintDate, czk_ye);
							if (attr.Field == "total_cx")
							{
								// Promotions are listed only once per copy, even if the template
								// has several total_cx attributes.
								if (isFirstCx)
								{
									isFirstCx = false;
									List<cx_info> cxinfos = new List<cx_info>();
									//reg中同一个活动名称只统计一次
									var grouplines_zsz = lines.Where(a => a.rulename_cx_zsz != null && a.rulename_cx_zsz != "").GroupBy(d => d.rulename_cx_zsz);
									var grouplines = lines.Where(a => a.rulename_cx != null && a.rulename_cx != "").GroupBy(d => d.rulename_cx);
									// Each rulename_cx group adds one entry with its summed
									// je_yh_cx. The rulename_cx_zsz groups below are merged by
									// name. For example, two lines under rule R with 3 and 2, plus
									// a zsz line under R with 1, give one entry for R of 6.
									foreach (var reg in grouplines)
									{
										if (reg.Key != null && reg.Key != "")
										{
											cxinfos.Add(new cx_info()
											{
												cx_name = reg.Key,
												cx_je = reg.Sum(a => a.je_yh_cx)
											});
										}
									}
									//reg中同一个活动名称只统计一次
									foreach (var reg in grouplines_zsz)
									{
										if (reg.Key != null && reg.Key != "")
										{
											var one = cxinfos.FirstOrDefault(a => a.cx_name == reg.Key);
											if (one == null)
											{
												cxinfos.Add(new cx_info()
												{
													cx_name = reg.Key,
													cx_je = reg.Sum(a => a.je_yh_cx_zsz)
												});
											}
											else
											{
												one.cx_je += reg.Sum(a => a.je_yh_cx_zsz);
											}
										}
									}
									foreach (var reg in cxinfos)
									{
										// num counts promotions printed in this copy, so a divider
										// goes between entries but not before the first one.
										if (num != 0)
										{
											printer.NewRow();
											printer.PrintLine(9);
										}
										num = num + 1;
										printer.NewRow();
										printer.PrintText("您已享受(" + reg.cx_name + ")促销", attr.FontSize, (attr.textalign == "1" ? StringAlignment.Center : (attr.textalign == "0" ? StringAlignment.Near : StringAlignment.Far)), 1, 0, attr.Bold, true, "");
										printer.NewRow();
										printer.PrintText(string.Format("优惠金额:{0}", reg.cx_je.Digit(je_print_digit)), attr.FontSize, (attr.textalign == "1" ? StringAlignment.Center : (attr.textalign == "0" ? StringAlignment.Near : StringAlignment.Far)), 1, 0, attr.Bold, true, "");
									}
									// With no promotions nothing prints, and iscxzj turns off the
									// divider that would follow.
									if (cxinfos.Count() == 0)
									{
										iscxzj = false;
									}
								}
							}
							else if (attr.Field == "total_yh")
							{
								// The discount row prints only when the retail value exceeds the
								// receivable amount. For example, 2 × 10 = 20 against je_ys 18
								// prints the row.
								if (lines.Sum(a => a.dj_ls * a.sl) - head.je_ys > 0)
								{
									printer.NewRow();
									printer.PrintText(text, attr.FontSize, (attr.textalign == "1" ? StringAlignment.Center : (attr.textalign == "0" ? StringAlignment.Near : StringAlignment.Far)), 1, 0, attr.Bold, true, "");
								}
								else
								{
									iscxzj = false;
								}
							}
							else if (attr.Field == "total_pay")
							{
								// isfkfs makes the payment block print only once per copy.
								if (isfkfs)
								{
									isfkfs = false;

									// Only payment records with flag_sk 1 are listed, each as pay
									// name and amount.
									foreach (var sk in sks.Where(t => t.flag_sk == 1))
									{
										var payitem = paylist.FirstOrDefault(t => t.id == sk.id_pay);
										printer.NewRow();
										printer.PrintText(string.Format("{0} {1}", payitem.mc, sk.je.Digit(je_print_digit)), attr.FontSize, (attr.textalign == "1" ? StringAlignment.Center : (attr.textalign == "0" ? StringAlignment.Near : StringAlignment.Far)), 1, 0, attr.Bold, true, "");
										// The card-number row is shown only for stored-value
										// payments, with multi-card use on ("1") and a non-empty
										// card number.
										if (payitem.flag_type == (int)PayFlagType.储值 && morecardxf == "1" && sk.membercard != "")
										{
											string membercard = sk.membercard;
											if (!string.IsNullOrEmpty(membercard) && membercard.Length > 4)
											{
												/* 卡号保留后4位 */
												int _rLen = membercard.Substring(0, membercard.Length - 4).Length;
												var str = new System.Text.StringBuilder();
												for (int i = 0; i < _rLen; i++)
												{
													str.Append("*");
												}
												str.Append(membercard.Substring(membercard.Length - 4, 4));
												membercard = str.ToString();
											}
											printer.NewRow();
											printer.PrintText("卡号:" + membercard, attr.FontSize, (attr.textalign == "1" ? StringAlignment.Center : (attr.textalign == "0" ? StringAlignment.Near : StringAlignment.Far)), 1, 0, attr.Bold, true, "");
										}
									}
									if (tlResult != null && !string.IsNullOrEmpty(tlResult.coupon_fee))//支付优惠金额 
									{
										decimal coupon_fee = 0;
										// coupon_fee must parse as a positive decimal. It is
										// divided by 100 and rounded to je_digit, so "150" prints
										// as 1.5.
										if (decimal.TryParse(tlResult.coupon_fee, out coupon_fee) && coupon_fee > 0)
										{
											string zfyhmc = LangUtil.GetLanguageText_print("支付优惠", "");
											// When flag_payment_use_hyid is "1", a non-empty local
											// print_zfyh_title replaces the default coupon label.
											if (BaseBLL.flag_payment_use_hyid == "1")
											{
												var zfyh_title = this.ts_locals.FirstOrDefault(a => a.bm == "print_zfyh_title")?.value;
												if (!string.IsNullOrEmpty(zfyh_title))
												{
													zfyhmc = zfyh_title;
												}
											}
											printer.NewRow();
											printer.PrintText(string.Format("{0}:{1}", zfyhmc, (coupon_fee / 100).Digit(je_digit)), attr.FontSize, (attr.textalign == "1" ? StringAlignment.Center : (attr.textalign == "0" ? StringAlignment.Near : StringAlignment.Far)), 1, 0, attr.Bold, true, "");
										}
									}
									//现金的存零和找零
									if (head.je_cl > 0)
									{
										// A positive je_cl prints as a cash rounding row.
										printer.NewRow();
										printer.PrintText(string.Format("存零 {0}", head.je_cl.Digit(je_print_digit)), attr.FontSize, (attr.textalign == "1" ? StringAlignment.Center : (attr.textalign == "0" ? StringAlignment.Near : StringAlignment.Far)), 1, 0, attr.Bold, true, "");
									}
									// Change is je_zh minus je_cl, so je_zh 5 with je_cl 0.5
									// prints 4.5. No row prints when the difference is not
									// positive.
									if ((head.je_zh - head.je_cl) > 0)
									{
										printer.NewRow();
										printer.PrintText(string.Format("找零 {0}", (head.je_zh - head.je_cl).Digit(je_print_digit)), attr.FontSize, (attr.textalign == "1" ? StringAlignment.Center : (attr.textalign == "0" ? StringAlignment.Near : StringAlignment.Far)), 1, 0, attr.Bold, true, "");
									}
								}
							}
							else
							{
								// Generic total fields print their resolved text. A non-empty row
								// turns dividers back on.
								if (text != "")
								{
									printer.NewRow();
									printer.PrintText(text, attr.FontSize, (attr.textalign == "1" ? StringAlignment.Center : (attr.textalign == "0" ? StringAlignment.Near : StringAlignment.Far)), 1, 0, attr.Bold, true, "");
									iscxzj = true;
								}
							}
						}
					}
					foreach (TemplateAttribute attr in attributes.Where(a => a.Data == "foot"))
					{
						if (attr.Text.Contains("------"))
						{
							printer.NewRow();
							printer.PrintLine(9);
						}
						else if (attr.Text.Trim() == "")
						{
							printer.NewRow();
							printer.PrintText(" ", 9, StringAlignment.Near, 1, 0, false, true, "");
						}
						else if (attr.Visible)
						{
							// The foot passes 0 instead of czk_ye to GetTemplateTextValue.
							string text = GetTemplateTextValue(head, lines, sks, attr, hyinfo, false, isNeedPrintDate, 0);
							//添加次卡消费信息
							if (attr.Field == "foot_title" && timescards != null)
							{
								// Times-card usage rows print before the foot_title text, one pair
								// per card, always left-aligned and not bold.
								foreach (var item in timescards)
								{
									printer.NewRow();
									printer.PrintText("次卡消费:" + item.timecard_name, attr.FontSize, (StringAlignment.Near), 1, 0, false, true, "");
									printer.NewRow();
									printer.PrintText(string.Format("当前消费:{0}次  剩余:{1}次", item.num_total, item.times_qm_total), attr.FontSize, (StringAlignment.Near), 1, 0, false, true, "");
								}
							}
							if (text != "")
							{
								printer.NewRow();
								printer.PrintText(text, attr.FontSize, (attr.textalign == "1" ? StringAlignment.Center : (attr.textalign == "0" ? StringAlignment.Near : StringAlignment.Far)), 1, 0, attr.Bold, true, "");
							}
						}
					}
					// The blank rows are added after the foot on every copy.
					if (blank > 0)
					{
						for (int i = 0; i < blank; i++)
						{
							printer.NewRow();
							printer.PrintText(" ", 9, StringAlignment.Near, 1, 0, false, true, "");
						}
					}
					// This uses the same test as the image switch at the start. Image output is
					// saved under the receipt number, and anything else is sent with
					// template.Param.
					if (payResult != null || output_image == "1")
					{
						printer.FinishImage(head.dh);
					}
					else
					{
						printer.Finish(template.Param);
					}
				}
				// Success is confirmed only after every copy has finished.
				ret.Success = true;
			}
			catch (Exception ex)
			{
				// Any exception during config lookup, JSON parsing or printing becomes a failed
				// result carrying the exception message, and is logged. Nothing is rethrown.
				ret.Success = false;
				ret.Message.Add(ex.Message);
				Log.Error(ex);
			}
			return ret;
		}
	}
}
