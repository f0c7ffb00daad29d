/*
 * Fills the general settings form when it loads. It reads local parameter records (Ts_Local, keyed
 * by bm), POS parameter records (Ts_Parm_Pos) and two ini files. Option lists are bound to
 * label-to-code dictionaries. Each stored value is copied into its control, with a default when
 * the record is missing, and most controls get the parameter key in their Tag. A loop then uses
 * those Tags to disable every control whose Ts_Parm_Pos entry has flag_allowedit "0". Last come
 * the installed printers, the upload limits and payment names, the registry IDs, the face-pay
 * fields, and then scrolling and focus.
 */
using BLL;
using log4net.Repository.Hierarchy;
using Model;
using Model.Enums;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using System.Text;
using System.Web;
using System.Windows.Forms;
using Utility;

namespace UI
{
    public partial class FrmSettingGeneral : FormBase
    {

        private void FrmSettingGeneral_Load(object sender, EventArgs e)
        {
            // The container takes the full client height of body, so its own scrolling (set up at
            // the end) covers the page.
            container.Height = body.ClientSize.Height;
            // The vertical scrollbar width is taken off so the heading label fits beside the
            // scrollbar without adding a horizontal one.
            lblTYSZ.Width = this.container.Width - SystemInformation.VerticalScrollBarWidth;
            #region 查询本地参数
            // All lookups below scan this list with FirstOrDefault on bm. A missing record yields
            // null through ?., and the ?? defaults on later lines turn that into a starting value.
            List<Ts_Local> tsLocals = new Ts_LocalBLL().Get();
            // Used only by the disable loop further down, which reads parmcode and flag_allowedit.
            List<Ts_Parm_Pos> tsParmPos = new Ts_Parm_PosBLL().list();
            // Some settings come from this ini file rather than from tsLocals: base_button_voice
            // in section Voice and realtimepromotion in section UISetting.
            IniUtil uiConfigIniUtil = new IniUtil(PublicUtil.UISettingIni);
            #endregion

            #region 基础参数

            //基础参数 二维码单价乘数
            Dictionary<string, string> barcodenumDictionary = new Dictionary<string, string>
            {
                { LangUtil.GetLanguageText("1角"), "0.1"},
                { LangUtil.GetLanguageText("5角"), "0.5"},
                { LangUtil.GetLanguageText("1元"), "1"},
                { LangUtil.GetLanguageText("10元"), "10"}
            };
            // Binding a dictionary through a BindingSource lists KeyValuePair items. DisplayMember
            // Key shows the localized label, and ValueMember Value is the code that SelectedValue
            // is later set to and read as. Two labels that localize to the same text would throw
            // ArgumentException when the dictionary is built.
            cb_base_cl.DataSource = new BindingSource(barcodenumDictionary, null);
            cb_base_cl.DisplayMember = "Key";
            cb_base_cl.ValueMember = "Value";
            //基础参数 条码重量码
            Dictionary<string, string> barcodetypeDictionary = new Dictionary<string, string>
            {
                { LangUtil.GetLanguageText("13位金额码"), "2"},
                { LangUtil.GetLanguageText("13位重量码"), "1"},
                { LangUtil.GetLanguageText("18位重量+金额码"), "4"},
                { LangUtil.GetLanguageText("18位重量+单价码"), "5"},
                { LangUtil.GetLanguageText("18位单价+重量码"), "6"},
                { LangUtil.GetLanguageText("18位金额+重量码"), "3"}
            };
            // These codes are what barcode_type stores. The same codes, plus a leading "0" entry,
            // are bound to cb_scale_plu2 next.
            cb_scale_plu.DataSource = new BindingSource(barcodetypeDictionary, null);
            cb_scale_plu.DisplayMember = "Key";
            cb_scale_plu.ValueMember = "Value";
            Dictionary<string, string> barcodetypeDictionary2 = new Dictionary<string, string>
            {
                { LangUtil.GetLanguageText("不开启"), "0"},
                { LangUtil.GetLanguageText("13位金额码"), "2"},
                { LangUtil.GetLanguageText("13位重量码"), "1"},
                { LangUtil.GetLanguageText("18位重量+金额码"), "4"},
                { LangUtil.GetLanguageText("18位重量+单价码"), "5"},
                { LangUtil.GetLanguageText("18位单价+重量码"), "6"},
                { LangUtil.GetLanguageText("18位金额+重量码"), "3"}
            };
            // barcodetypeDictionary2 differs from barcodetypeDictionary only by its first entry,
            // "0". barcode_type2 falls back to that entry when it has no value.
            cb_scale_plu2.DataSource = new BindingSource(barcodetypeDictionary2, null);
            cb_scale_plu2.DisplayMember = "Key";
            cb_scale_plu2.ValueMember = "Value";

            //基础参数 扫码提示音
            Dictionary<string, string> openSmspokDictionary = new Dictionary<string, string>
            {
                { LangUtil.GetLanguageText("不提示"), "0"},
                { LangUtil.GetLanguageText("提示【嘀】一声"), "1"},
                { LangUtil.GetLanguageText("提示【扫码成功】"), "2"},
                { LangUtil.GetLanguageText("播放商品名称"),"3"}
            };
            cb_base_smspok.DataSource = new BindingSource(openSmspokDictionary, null);
            cb_base_smspok.DisplayMember = "Key";
            cb_base_smspok.ValueMember = "Value";

            //基础参数 是否自动完成订单
            var isAutoWlddjd = tsLocals.FirstOrDefault(t => t.bm == "is_auto_wlddjd")?.value == "1" ? "1" : "0";
            if (!string.IsNullOrEmpty(isAutoWlddjd))
            {
                // The click handler is reused with the chosen control as sender and null
                // EventArgs, so the initial choice follows the same path as a user click. The
                // handler must therefore not depend on the EventArgs.
                cb_order_hand_Click(isAutoWlddjd == "0" ? cb_order_hand : cb_order_auto, null);
            }
            // Both controls of the pair share one Tag, so the disable loop treats them as one
            // setting.
            cb_order_hand.Tag = "is_auto_wlddjd";
            cb_order_auto.Tag = "is_auto_wlddjd";

            Dictionary<string, string> speechTypeDictionary = new Dictionary<string, string>
            {
                { LangUtil.GetLanguageText("文件语音播报"), "文件语音播报"},
                { LangUtil.GetLanguageText("机械语音播报"), "机械语音播报"}
            };
            // The stored value of open_speech_jx is the untranslated text itself, so Key and Value
            // differ only once the label is localized.
            cb_speechType.DataSource = new BindingSource(speechTypeDictionary, null);
            cb_speechType.DisplayMember = "Key";
            cb_speechType.ValueMember = "Value";

            Dictionary<string, string> promoteFindModeDictionary = new Dictionary<string, string>
            {
                { LangUtil.GetLanguageText("正常模式"), "1"},
                { LangUtil.GetLanguageText("快速模式"), "2"}
            };
            cb_promotefindmode.DataSource = new BindingSource(promoteFindModeDictionary, null);
            cb_promotefindmode.DisplayMember = "Key";
            cb_promotefindmode.ValueMember = "Value";

            // Model labels are shown as they are, without localization. The short codes are what
            // wx_facepay_xh stores.
            Dictionary<string, string> wx_facepay_xhDictionary = new Dictionary<string, string>
            {
                { "CY88", "C8" },
                { "CY89", "C9" }
            };
            cb_wx_facepay_xh.DataSource = new BindingSource(wx_facepay_xhDictionary, null);
            cb_wx_facepay_xh.DisplayMember = "Key";
            cb_wx_facepay_xh.ValueMember = "Value";

            //基础参数 开启收款播报
            var sk_bb = tsLocals.FirstOrDefault(t => t.bm == "open_speech")?.value;
            if (!string.IsNullOrEmpty(sk_bb))
            {
                // Only "1" checks the box. A missing, empty or other value leaves it unchecked.
                ck_base_skbb.Checked = sk_bb == "1" ? true : false;
            }
            else
            {
                ck_base_skbb.Checked = false;
            }

            //基础参数 开启语音播报
            var yybb = tsLocals.FirstOrDefault(t => t.bm == "open_speech_yybb")?.value;
            if (!string.IsNullOrEmpty(yybb))
            {
                ck_base_yybb.Checked = yybb == "1" ? true : false;
            }
            else
            {
                ck_base_yybb.Checked = false;
            }

            //基础参数 扫码提示音
            var openSmspok = tsLocals.FirstOrDefault(t => t.bm == "open_smspok")?.value;
            if (!string.IsNullOrEmpty(openSmspok))
            {
                // Applied only when a value is stored; otherwise the combo keeps the selection it
                // got from binding.
                cb_base_smspok.SelectedValue = openSmspok;
            }

            //基础参数 促销查找模式
            var promotefindmode = tsLocals.FirstOrDefault(t => t.bm == "promotefindmode")?.value;
            if (!string.IsNullOrEmpty(promotefindmode))
            {
                cb_promotefindmode.SelectedValue = promotefindmode;
            }

            //基础参数 开启文件语音播报模式
            var speechType = tsLocals.FirstOrDefault(t => t.bm == "open_speech_jx")?.value;
            if (!string.IsNullOrEmpty(speechType))
            {
                // Any stored text other than the machine option falls back to the file option, as
                // does a missing record at the else branch.
                cb_speechType.SelectedValue = speechType == "机械语音播报" ? "机械语音播报" : "文件语音播报";
            }
            else
            {
                cb_speechType.SelectedValue = "文件语音播报";
            }
            // This flag is per machine in the ini file; it is not stored in tsLocals.
            var base_button_voice = uiConfigIniUtil.GetValue("Voice", "base_button_voice");
            if (!string.IsNullOrEmpty(base_button_voice))
            {
                ck_base_button_voice.Checked = base_button_voice == "1" ? true : false;
            }
            else
            {
                ck_base_button_voice.Checked = false;
            }

            // 基础参数 商品增量销售
            var mergextsp = tsLocals.FirstOrDefault(t => t.bm == "mergextsp")?.value ?? "1";
            cb_xtsp_on_click(mergextsp == "0" ? cb_xtsp_off : cb_xtsp_on, null);
            //条形码TJ商品合并
            ck_base_tj_scale.Checked = (tsLocals.FirstOrDefault(t => t.bm == "base_tj_scale")?.value == "1") ? true : false;
            ck_base_tj_scale.Tag = "base_tj_scale";
            //POS支付WXZF取消轮询
            ck_pos_pay_cssptm.Checked = (tsLocals.FirstOrDefault(t => t.bm == "pos_pay_cssptm")?.value == "0") ? false : true;
            ck_pos_pay_cssptm.Tag = "pos_pay_cssptm";
            //基础参数 收银结账标签自动打印标识
            ck_base_auto_printlable.Checked = (tsLocals.FirstOrDefault(t => t.bm == "base_auto_printlable")?.value == "1") ? true : false;
            ck_base_auto_printlable.Tag = "base_auto_printlable";
            // Called by hand because assigning Checked raises CheckedChanged only when the value
            // actually changes. This call makes the dependent UI match the stored state even when
            // the box stays unchecked.
            ck_base_auto_printlable_CheckedChanged(ck_base_auto_printlable, null);
            //基础参数 理想打印价签（实况清单）
            ck_base_lx_auto_printlable.Checked = (tsLocals.FirstOrDefault(t => t.bm == "base_lx_auto_printlable")?.value == "1") ? true : false;
            ck_base_lx_auto_printlable.Tag = "base_lx_auto_printlable";
            //基础参数 单号规则
            var _dhrule = tsLocals.FirstOrDefault(t => t.bm == "billnumberrule")?.value == "1" ? "1" : "0";
            if (!string.IsNullOrEmpty(_dhrule))
            {
                // "1" selects cb_dhrule_flow and anything else cb_dhrule_random, using the same
                // reused-handler pattern as the order option above.
                cb_down_CheckedChanged(_dhrule == "0" ? cb_dhrule_random : cb_dhrule_flow, null);
            }
            cb_dhrule_random.Tag = "billnumberrule";
            cb_dhrule_flow.Tag = "billnumberrule";

            //基础参数 订单自动抹零
            Dictionary<string, string> MlDictionary = new Dictionary<string, string>
            {
            { LangUtil.GetLanguageText("不自动抹零"), "0"},
            { LangUtil.GetLanguageText("自动抹零到角"), "1"},
            { LangUtil.GetLanguageText("自动抹零到元"), "2"},
            { LangUtil.GetLanguageText("自动四舍五入到角"), "3"},
            { LangUtil.GetLanguageText("自动四舍五入到元"), "4"},
            { LangUtil.GetLanguageText("0-4入0，5-9入5到角"), "5"},
            { LangUtil.GetLanguageText("0-4入0，5-9入5到元"), "6"}
            };
            cb_OrderAutoML.DataSource = new BindingSource(MlDictionary, null);
            cb_OrderAutoML.DisplayMember = "Key";
            cb_OrderAutoML.ValueMember = "Value";

            //基础参数 商品自动抹零
            cb_SpAutoML.DataSource = new BindingSource(MlDictionary, null);
            cb_SpAutoML.DisplayMember = "Key";
            cb_SpAutoML.ValueMember = "Value";

            //基础参数 商品排序
            Dictionary<string, string> spOrderByDictionary = new Dictionary<string, string>
            {
                { LangUtil.GetLanguageText("默认排序"), "0"},
                { LangUtil.GetLanguageText("按商品编码"), "bm"},
                { LangUtil.GetLanguageText("按单价正序"), "dj_ls_asc"},
                { LangUtil.GetLanguageText("按单价倒序"), "dj_ls_desc"},
                { LangUtil.GetLanguageText("按修改时间倒序"), "rq_desc"},
                { LangUtil.GetLanguageText("按新品排序"), "rq_create_desc"},
                { LangUtil.GetLanguageText("按商品销量排序"),"salecount_desc"},
                { LangUtil.GetLanguageText("按商品热度排序"),"hot_desc"}
            };
            // The stored sp_orderby value is the code on the right, for example "dj_ls_asc", and
            // not an index.
            cb_sp_orderby.DataSource = new BindingSource(spOrderByDictionary, null);
            cb_sp_orderby.DisplayMember = "Key";
            cb_sp_orderby.ValueMember = "Value";
            //基础参数 订单列表 货币别
            Dictionary<string, string> symbolList = new Dictionary<string, string>
            {
                { "", "" },
                { "¥", "¥" },
                { "NT＄", "NT＄" },
                { "HK＄", "HK＄" },
                { "MOP", "MOP" },
                { "＄", "＄" },
                { "€", "€" },
                { "£", "£" },
                { "Ұ", "Ұ" },
                { "R$", "R$" },
                { "Rs", "Rs" },
                { "A$", "A$" },
                { "C$", "C$" },
                { "₩", "₩" },
                { "฿", "฿" },
                { "₫", "₫" },
                { "₽", "₽" },
                { "XOF", "XOF" }
            };
            cb_money_symbol.DataSource = new BindingSource(symbolList, null);
            cb_money_symbol.DisplayMember = "Key";
            cb_money_symbol.ValueMember = "Value";

            #endregion

            #region 小票参数
            Dictionary<string, string> printXsDictionary = new Dictionary<string, string>
            {
                { LangUtil.GetLanguageText("与后台参数一致"), "0"},
                { LangUtil.GetLanguageText("自定义"), "1"}
            };
            cb_print_xs.DataSource = new BindingSource(printXsDictionary, null);
            cb_print_xs.DisplayMember = "Key";
            cb_print_xs.ValueMember = "Value";
            var print_xs = tsLocals.FirstOrDefault(t => t.bm == "print_xs")?.value ?? "0";
            if (!string.IsNullOrEmpty(print_xs))
            {
                cb_print_xs.SelectedValue = print_xs;
            }
            // The digit fields default to 2. decimal.Parse throws on a non-numeric stored value,
            // and NumericUpDown.Value throws when the number lies outside the control's
            // Minimum/Maximum; nothing in this method catches either.
            txt_print_je_xs.Value = decimal.Parse(tsLocals.FirstOrDefault(t => t.bm == "print_je_digit")?.value ?? "2");
            txt_print_sl_xs.Value = decimal.Parse(tsLocals.FirstOrDefault(t => t.bm == "print_sl_digit")?.value ?? "2");
            txt_print_dj_xs.Value = decimal.Parse(tsLocals.FirstOrDefault(t => t.bm == "print_dj_digit")?.value ?? "2");

            // The panel is only ever made visible here. When the flag is not "1" it keeps whatever
            // visibility it already had.
            if (BaseBLL.flag_payment_use_hyid == "1") {
                panel_print_zfyh_title.Visible = true;
            }
            txt_print_zfyh_title.Text = tsLocals.FirstOrDefault(t => t.bm == "print_zfyh_title")?.value;

            var orderml = tsLocals.FirstOrDefault(t => t.bm == "orderzdml")?.value ?? "0";
            if (!string.IsNullOrEmpty(orderml))
            {
                // orderzdml and spzdml select entries of the shared rounding dictionary by code,
                // "0" when missing.
                cb_OrderAutoML.SelectedValue = orderml;
            }
            cb_OrderAutoML.Tag = "orderzdml";
            var spml = tsLocals.FirstOrDefault(t => t.bm == "spzdml")?.value ?? "0";
            if (!string.IsNullOrEmpty(spml))
            {
                cb_SpAutoML.SelectedValue = spml;
            }
            cb_SpAutoML.Tag = "spzdml";
            var needyyy = tsLocals.FirstOrDefault(t => t.bm == "need_yyy")?.value ?? "0";
            if (!string.IsNullOrEmpty(needyyy))
            {
                // need_yyy defaults to "0", which picks cb_input_yyy_off through its click
                // handler.
                cb_input_yyy_off_Click(needyyy == "0" ? cb_input_yyy_off : cb_input_yyy_on, null);
            }
            cb_input_yyy_off.Tag = "need_yyy";
            cb_input_yyy_on.Tag = "need_yyy";
            ck_NoCashAutoML.Checked = (tsLocals.FirstOrDefault(t => t.bm == "noxjzdml")?.value == "1") ? true : false;
            ck_NoCashAutoML.Tag = "noxjzdml";
            ck_CzSpAutoMLF.Checked = (tsLocals.FirstOrDefault(t => t.bm == "czspzdml")?.value == "1") ? true : false;
            ck_CzSpAutoMLF.Tag = "czspzdml";
            ck_base_sk_yhj.Checked = (tsLocals.FirstOrDefault(t => t.bm == "sk_show_yhj")?.value == "1") ? true : false;
            ck_base_sk_yhj.Tag = "sk_show_yhj";
            ck_bak.Checked = (tsLocals.FirstOrDefault(t => t.bm == "ls_bak_flag")?.value == "1") ? true : false;
            ck_bak.Tag = "ls_bak_flag";
            var bak_path = tsLocals.FirstOrDefault(t => t.bm == "ls_bak_path")?.value;
            txt_bak_path.Text = bak_path;
            txt_bak_path.Tag = "ls_bak_path";
            var bak_time = tsLocals.FirstOrDefault(t => t.bm == "ls_bak_time")?.value ?? "0";
            if (!string.IsNullOrEmpty(bak_time))
            {
                cb_baktime.SelectedValue = bak_time;
            }
            cb_baktime.Tag = "ls_bak_time";
            var spOrderBy = tsLocals.FirstOrDefault(t => t.bm == "sp_orderby")?.value ?? "0";
            if (!string.IsNullOrEmpty(spOrderBy))
            {
                cb_sp_orderby.SelectedValue = spOrderBy;
            }
            cb_sp_orderby.Tag = "sp_orderby";
            var gd_auto_print = tsLocals.FirstOrDefault(t => t.bm == "base_gd_auto_print")?.value ?? "0";
            if (!string.IsNullOrEmpty(gd_auto_print))
            {
                ck_Gd_Auto_Print.Checked = gd_auto_print == "1" ? true : false;
            }
            ck_Gd_Auto_Print.Tag = "base_gd_auto_print";
            var canhand = tsLocals.FirstOrDefault(t => t.bm == "base_payfail_canhand")?.value ?? "0";
            if (!string.IsNullOrEmpty(canhand))
            {
                // Unlike the "== 1" boxes, these use "any value but 0 checks". With the "0"
                // default, a missing record still means unchecked.
                ck_base_payfail_canhand.Checked = canhand == "0" ? false : true;
            }
            ck_base_payfail_canhand.Tag = "base_payfail_canhand";
            var onlinepay_first = tsLocals.FirstOrDefault(t => t.bm == "base_onlinepay_first")?.value ?? "0";
            if (!string.IsNullOrEmpty(onlinepay_first))
            {
                ck_base_onlinepay_first.Checked = onlinepay_first == "0" ? false : true;
            }
            ck_base_onlinepay_first.Tag = "base_onlinepay_first";

            var _base_seach_paycode = tsLocals.FirstOrDefault(t => t.bm == "base_seach_paycode")?.value ?? "0";
            if (!string.IsNullOrEmpty(_base_seach_paycode))
            {
                ck_base_seach_paycode.Checked = _base_seach_paycode == "0" ? false : true;
            }
            ck_base_seach_paycode.Tag = "base_seach_paycode";

            var _base_only_seach_cz = tsLocals.FirstOrDefault(t => t.bm == "base_only_seach_cz")?.value ?? "0";
            if (!string.IsNullOrEmpty(_base_only_seach_cz))
            {
                ck_base_only_seach_cz.Checked = _base_only_seach_cz == "0" ? false : true;
            }
            ck_base_only_seach_cz.Tag = "base_only_seach_cz";

            var _base_cp_autosearch = tsLocals.FirstOrDefault(t => t.bm == "base_cp_autosearch")?.value ?? "0";
            if (!string.IsNullOrEmpty(_base_cp_autosearch))
            {
                ck_base_cp_autosearch.Checked = _base_cp_autosearch == "0" ? false : true;
            }
            ck_base_cp_autosearch.Tag = "base_cp_autosearch";

            var _not_original_refund = tsLocals.FirstOrDefault(t => t.bm == "not_original_refund")?.value ?? "0";
            if (!string.IsNullOrEmpty(_not_original_refund))
            {
                // Here only "1" checks the box; other non-zero values leave it unchecked.
                cb_not_original_refund.Checked = _not_original_refund == "1" ? true : false;
            }
            cb_not_original_refund.Tag = "not_original_refund";

            // The default here is "1", so a missing base_jfdx_canjf or base_hy_yh_tx record shows
            // the box checked.
            var jfcanjf = tsLocals.FirstOrDefault(t => t.bm == "base_jfdx_canjf")?.value ?? "1";
            if (!string.IsNullOrEmpty(jfcanjf))
            {
                ck_base_jfdx_canjf.Checked = jfcanjf == "0" ? false : true;
            }
            ck_base_jfdx_canjf.Tag = "base_jfdx_canjf";
            var base_hy_yh_tx = tsLocals.FirstOrDefault(t => t.bm == "base_hy_yh_tx")?.value ?? "1";
            if (!string.IsNullOrEmpty(base_hy_yh_tx))
            {
                ck_base_hy_yh_tx.Checked = base_hy_yh_tx == "0" ? false : true;
            }
            ck_base_hy_yh_tx.Tag = "base_hy_yh_tx";
            // A missing record selects the ¥ entry of symbolList.
            var moneysymbol = tsLocals.FirstOrDefault(t => t.bm == "money_symbol")?.value ?? "¥";
            cb_money_symbol.SelectedValue = moneysymbol;
            cb_money_symbol.Tag = "money_symbol";
            var noshowdj = tsLocals.FirstOrDefault(t => t.bm == "base_noshow_updateprice")?.value ?? "0";
            if (!string.IsNullOrEmpty(noshowdj))
            {
                ck_base_noshow_updateprice.Checked = noshowdj == "0" ? false : true;
            }
            ck_base_noshow_updateprice.Tag = "base_noshow_updateprice";
            var spgiveinfo = tsLocals.FirstOrDefault(t => t.bm == "base_spgiveinfo")?.value ?? "0";
            if (!string.IsNullOrEmpty(spgiveinfo))
            {
                ck_base_spgiveinfo.Checked = spgiveinfo == "0" ? false : true;
            }
            ck_base_spgiveinfo.Tag = "base_spgiveinfo";
            var notallowczfuje = tsLocals.FirstOrDefault(t => t.bm == "pos_notallow_czfuje")?.value ?? "0";
            if (!string.IsNullOrEmpty(notallowczfuje))
            {
                ck_pos_notallow_czfuje.Checked = notallowczfuje == "0" ? false : true;
            }
            ck_pos_notallow_czfuje.Tag = "pos_notallow_czfuje";
            // The stored text is shown as it is, with no numeric check; a missing record shows 50.
            var gd_maxcount = tsLocals.FirstOrDefault(t => t.bm == "pos_gd_maxcount")?.value ?? "50";
            if (!string.IsNullOrEmpty(gd_maxcount))
            {
                txt_pos_gd_maxcount.Text = gd_maxcount;
            }
            txt_pos_gd_maxcount.Tag = "pos_gd_maxcount";
            var wmsp_nozk = tsLocals.FirstOrDefault(t => t.bm == "wmsp_nozk")?.value ?? "0";
            if (!string.IsNullOrEmpty(wmsp_nozk))
            {
                ck_wmsp_nozk.Checked = wmsp_nozk == "0" ? false : true;
            }
            ck_wmsp_nozk.Tag = "wmsp_nozk";
            var handupdateprice_nozdyh = tsLocals.FirstOrDefault(t => t.bm == "handupdateprice_nozdyh")?.value ?? "0";
            if (!string.IsNullOrEmpty(handupdateprice_nozdyh))
            {
                ck_handupdateprice_nozdyh.Checked = handupdateprice_nozdyh == "0" ? false : true;
            }
            var cp_showchiledsp = tsLocals.FirstOrDefault(t => t.bm == "cp_showchiledsp")?.value ?? "0";
            if (!string.IsNullOrEmpty(cp_showchiledsp))
            {
                ck_cp_showchiledsp.Checked = cp_showchiledsp == "0" ? false : true;
            }
            var is_czknoje_auto_cash = tsLocals.FirstOrDefault(t => t.bm == "is_czknoje_auto_cash")?.value ?? "0";
            if (!string.IsNullOrEmpty(is_czknoje_auto_cash))
            {
                ck_is_czknoje_auto_cash.Checked = is_czknoje_auto_cash == "0" ? false : true;
            }
            ck_is_czknoje_auto_cash.Tag = "is_czknoje_auto_cash";
            var pos_nothyzf_ye = tsLocals.FirstOrDefault(t => t.bm == "pos_nothyzf_ye")?.value ?? "0"; //会员微信支付账户余额支付退款
            if (!string.IsNullOrEmpty(pos_nothyzf_ye))
            {
                cb_pos_nothyzf_ye.Checked = pos_nothyzf_ye == "1" ? true : false;
            }
            var pos_spinput_queryhy = tsLocals.FirstOrDefault(t => t.bm == "pos_spinput_queryhy")?.value ?? "0"; //录入会员商品查询时查询会员ID
            if (!string.IsNullOrEmpty(pos_spinput_queryhy))
            {
                cb_pos_spinput_queryhy.Checked = pos_spinput_queryhy == "1" ? true : false;
            }
            var realtimepromotion = uiConfigIniUtil.GetValue("UISetting", "realtimepromotion");//实时促销
            if (!string.IsNullOrEmpty(realtimepromotion))
            {
                ck_realtimepromotion.Checked = realtimepromotion == "1" ? true : false;
            }
            else
            {
                ck_realtimepromotion.Checked = false;
            }
            // On wide screens, input rows stretch to container width minus 500 and full-width
            // labels to width minus 50. For example, a 1366 wide container gives rows 866 and
            // labels 1316. At 1024 or less the widths are left as they are.
            if (this.container.Width > 1024)
            {
                panel3.Width = TY08.Width = panel4.Width = TY04.Width = TY05.Width = panel16.Width = panel18.Width = panel20.Width = panel22.Width = panel24.Width = panel26.Width = panel28.Width = this.container.Width - 500;
                lblTYSZ.Width = label1.Width = label18.Width = panel12.Width = panel13.Width = panel_bak.Width = panel29.Width = panel30.Width = label53.Width = label44.Width = label41.Width = label30.Width = this.container.Width - 50;

            }
            #endregion

            #region 标签参数
            var barcode_type = tsLocals.FirstOrDefault(t => t.bm == "barcode_type")?.value;
            // Only null falls back to "2". A stored empty string is passed on as it is, unlike
            // barcode_type2 below, which also treats empty as missing.
            cb_scale_plu.SelectedValue = barcode_type == null ? "2" : barcode_type;
            cb_scale_plu.Tag = "barcode_type";
            var barcode_type2 = tsLocals.FirstOrDefault(t => t.bm == "barcode_type2")?.value;
            cb_scale_plu2.SelectedValue = string.IsNullOrEmpty(barcode_type2) ? "0" : barcode_type2;
            cb_scale_plu2.Tag = "barcode_type2";
            // The digit fields are filled only when dzc_bs exists. In that case the four
            // barcode_*_digit records must also exist, because decimal.Parse(null) throws
            // ArgumentNullException.
            if (tsLocals.FirstOrDefault(t => t.bm == "dzc_bs")?.value != null)
            {
                txt_scale_flag.Text = tsLocals.FirstOrDefault(t => t.bm == "dzc_bs")?.value;
                txt_scale_cz_xs.Value = decimal.Parse(tsLocals.FirstOrDefault(t => t.bm == "barcode_zl_digit")?.value);
                txt_scale_jj_xs.Value = decimal.Parse(tsLocals.FirstOrDefault(t => t.bm == "barcode_sl_digit")?.value);
                txt_scale_dj_xs.Value = decimal.Parse(tsLocals.FirstOrDefault(t => t.bm == "barcode_dj_digit")?.value);
                txt_scale_je_xs.Value = decimal.Parse(tsLocals.FirstOrDefault(t => t.bm == "barcode_je_digit")?.value);
                ck_13.Checked = (tsLocals.FirstOrDefault(t => t.bm == "barcode_13_tj")?.value == "1") ? true : false;
            }
            // Tags are set whether or not dzc_bs exists, so these controls can still be disabled
            // by the loop below.
            txt_scale_flag.Tag = "dzc_bs";
            txt_scale_cz_xs.Tag = "barcode_zl_digit";
            txt_scale_jj_xs.Tag = "barcode_sl_digit";
            txt_scale_dj_xs.Tag = "barcode_dj_digit";
            txt_scale_je_xs.Tag = "barcode_je_digit";
            ck_13.Tag = "barcode_13_tj";
            var is_start_cl = tsLocals.FirstOrDefault(t => t.bm == "is_start_cl")?.value;
            var barcode_num = tsLocals.FirstOrDefault(t => t.bm == "cl_je")?.value;
            if (is_start_cl == "1")
            {
                // Only a stored "1" turns cl on. Missing or other values pass cb_cl_off to the
                // same handler.
                cb_cl_off_Click(cb_cl_on, null);
            }
            else
            {
                cb_cl_off_Click(cb_cl_off, null);
            }
            cb_base_cl.SelectedValue = barcode_num == null ? "0.1" : barcode_num;
            // All three controls share the tag hycl, so a single non-editable parmcode mapped to
            // hycl disables the switch pair and the multiplier combo together.
            cb_cl_off.Tag = "hycl";
            cb_cl_on.Tag = "hycl";
            cb_base_cl.Tag = "hycl";
            ck_zl_zh.Checked = (tsLocals.FirstOrDefault(t => t.bm == "unit_type")?.value == "1") ? true : false;
            ck_zl_zh.Tag = "unit_type";
            //管理后台控制设置不可用
            foreach (var item in tsParmPos.Where(a => a.flag_allowedit == "0"))
            {
                // Parm_Pos_Code maps a POS parameter code to a control Tag. Codes with no mapping
                // give an empty string and are skipped.
                string tagEquals = Parm_Pos_Code.ContainsKey(item.parmcode) ? Parm_Pos_Code[item.parmcode] : string.Empty;
                if (!string.IsNullOrEmpty(tagEquals))
                {
                    // Every control under container whose Tag equals the mapped key is disabled,
                    // which covers both buttons of a shared-tag pair. This loop only sees Tags
                    // assigned before it runs.
                    foreach (Control result in FindControlsByTag(container, tagEquals))
                    {
                        result.Enabled = false;
                    }
                }
            }

            /* 标签参数设置 */
            IniUtil iniutil = new IniUtil(printlableSettingIni);
            // Label printer choices and the clear-list flag are kept in a separate ini file, in
            // section REMEMBER. dj_digit is read here but applied after the label digit combo is
            // bound.
            var printername1 = iniutil.GetValue("REMEMBER", "PRINTERNAME1");
            var printername2 = iniutil.GetValue("REMEMBER", "PRINTERNAME2");
            var printcleansp = iniutil.GetValue("REMEMBER", "PRINTCLEANSP");
            var dj_digit = iniutil.GetValue("REMEMBER", "dj_digit");
            if (!string.IsNullOrEmpty(printcleansp))
            {
                ck_printclearlist.Checked = printcleansp == "1" ? true : false;
            }
            else
            {
                ck_printclearlist.Checked = false;
            }//获取打印机
            try
            {
                // A new PrintDocument starts with the system default printer, so its PrinterName
                // serves as the first choice for both combos.
                string defaultName = new PrintDocument().PrinterSettings.PrinterName;
                // Two separate lists are used because controls bound to the same list object share
                // one CurrencyManager in the form's BindingContext. One list would make choosing a
                // barcode printer also change the price printer.
                List<string> printerNames1 = new List<string>();
                List<string> printerNames2 = new List<string>();
                // Every printer installed on this machine is offered.
                foreach (string queue in PrinterSettings.InstalledPrinters)
                {
                    printerNames1.Add(queue);
                    printerNames2.Add(queue);
                }
                this.cb_printlable_barcode.DataSource = printerNames1;
                this.cb_printlable_barcode.Text = defaultName;
                this.cb_printlable_price.DataSource = printerNames2;
                this.cb_printlable_price.Text = defaultName;
                // A remembered printer name takes priority over the default. An empty entry keeps
                // the default chosen above.
                if (!String.IsNullOrEmpty(printername1))
                {
                    this.cb_printlable_barcode.Text = printername1;
                }
                if (!String.IsNullOrEmpty(printername2))
                {
                    this.cb_printlable_price.Text = printername2;
                }
            }
            catch (Exception ex)
            {
                // The log entry gets the exception message and stack trace, and the user then sees
                // a modal notice.
                Log.Error("通用设置 - 标签设置获取打印机错误" + ex.Message + ex.StackTrace);
                using (Messages ShowMsg = new Messages("获取打印机失败，请先安装打印机（驱动）", false))
                {
                    // If printers cannot be listed, loading goes on with the rest of the page.
                    ShowMsg.ShowDialog();
                }
            }

            /* 会员参数必须上传参数 */
            var noupload_min_je = tsLocals.FirstOrDefault(t => t.bm == "noupload_min_je")?.value ?? "0";
            if (!String.IsNullOrEmpty(noupload_min_je))
            {
                this.txt_noupload_min_je.Text = noupload_min_je;
            }
            var noupload_max_je = tsLocals.FirstOrDefault(t => t.bm == "noupload_max_je")?.value ?? "0";
            if (!String.IsNullOrEmpty(noupload_max_je))
            {
                this.txt_noupload_max_je.Text = noupload_max_je;
            }
            var noupload_bs = tsLocals.FirstOrDefault(t => t.bm == "noupload_bs")?.value ?? "0";
            if (!String.IsNullOrEmpty(noupload_bs))
            {
                this.txt_noupload_bs.Text = noupload_bs;
            }
            // A missing date defaults to 1990-01-01. Convert.ToDateTime parses with the current
            // culture and throws on text it cannot read.
            var noupload_begin_date = tsLocals.FirstOrDefault(t => t.bm == "noupload_begin_date")?.value ?? "1990-01-01";
            if (!string.IsNullOrEmpty(noupload_begin_date))
            {
                this.date_noupload_begin_date.Value = Convert.ToDateTime(noupload_begin_date);
            }
            var noupload_end_date = tsLocals.FirstOrDefault(t => t.bm == "noupload_end_date")?.value ?? "1990-01-01";
            if (!string.IsNullOrEmpty(noupload_end_date))
            {
                this.date_noupload_end_date.Value = Convert.ToDateTime(noupload_end_date);
            }
            var noupload_begin_time = tsLocals.FirstOrDefault(t => t.bm == "noupload_begin_time")?.value ?? "00:00";
            if (!string.IsNullOrEmpty(noupload_begin_time))
            {
                // The stored time is split on ':', so "08:30" fills hours with "08" and minutes
                // with "30". A value without ':' would throw at index 1.
                this.time_b_hh.Text = noupload_begin_time.Split(':')[0];
                this.time_b_mm.Text = noupload_begin_time.Split(':')[1];
            }
            var noupload_end_time = tsLocals.FirstOrDefault(t => t.bm == "noupload_end_time")?.value ?? "00:00";
            if (!string.IsNullOrEmpty(noupload_end_time))
            {
                this.time_e_hh.Text = noupload_end_time.Split(':')[0];
                this.time_e_mm.Text = noupload_end_time.Split(':')[1];
            }

            /* 会员参数必须上传支付方式 */
            var noupload_pays = tsLocals.FirstOrDefault(t => t.bm == "noupload_pays")?.value ?? "";
            if (!string.IsNullOrEmpty(noupload_pays))
            {
                // noupload_pays holds comma-separated payment ids, which are matched against id in
                // the full payment list.
                List<Tb_Pay> lsPay = new Tb_PayBLL().GetAllList();
                StringBuilder stringBuilder = new StringBuilder();
                foreach (var item in noupload_pays.Split(','))
                {
                    var paymodel = lsPay.FirstOrDefault(a => a.id == item);
                    if (paymodel != null)
                    {
                        // Each name is followed by a comma, so ids "3,7" with known names A and B
                        // display as "A,B,". Ids with no match are dropped from the display.
                        stringBuilder.Append(string.Concat(paymodel.mc, ","));
                    }
                }
                this.txt_noupload_pays.Text = stringBuilder.ToString();
                // The Tag keeps the raw id string while the text box shows names, so the ids are
                // still available after the display has been resolved.
                this.txt_noupload_pays.Tag = noupload_pays;
            }


            /* 标签单价小数位*/
            Dictionary<string, string> labelDigit = new Dictionary<string, string>
            {
                { LangUtil.GetLanguageText("0位小数"), "0"},
                { LangUtil.GetLanguageText("1位小数"), "1"},
                { LangUtil.GetLanguageText("2位小数"), "2"},
                { LangUtil.GetLanguageText("3位小数"), "3"},
                { LangUtil.GetLanguageText("使用后台小数位"), "web_dj_digit"}
            };
            cb_label_dj_xs.DataSource = new BindingSource(labelDigit, null);
            cb_label_dj_xs.DisplayMember = "Key";
            cb_label_dj_xs.ValueMember = "Value";
            if (!string.IsNullOrEmpty(dj_digit))
            {
                // The label ini value selects a digit code. When it is empty, the combo falls back
                // to the web_dj_digit entry.
                cb_label_dj_xs.SelectedValue = dj_digit;
            }
            else
            {
                cb_label_dj_xs.SelectedValue = "web_dj_digit";
            }

            #endregion


            #region 微信扫码参数

            // These two IDs are read from the registry, not from tsLocals or an ini file.
            string op_shop_id = SystemUtil.ReadFromRegistry("op_shop_id");
            string op_device_id = SystemUtil.ReadFromRegistry("op_device_id");
            txt_op_shop_id.Text = op_shop_id;
            txt_op_device_id.Text = op_device_id;

            string mac = tsLocals.FirstOrDefault(t => t.bm == "mac")?.value;
            // When no mac record value exists, the local machine's MAC from SystemUtil.GetMacLocal
            // is used. It serves only as the default for wx_facepay_mac.
            if (mac == "" || mac == null)
                mac = SystemUtil.GetMacLocal();

            var wx_facepay_start = tsLocals.FirstOrDefault(t => t.bm == "wx_facepay_start")?.value ?? "0";
            var wx_facepay_mch = tsLocals.FirstOrDefault(t => t.bm == "wx_facepay_mch")?.value ?? "";
            // ?? applies only when the record is missing; a stored empty value is kept as empty
            // rather than replaced by mac.
            var wx_facepay_mac = tsLocals.FirstOrDefault(t => t.bm == "wx_facepay_mac")?.value ?? mac;
            var wx_facepay_devicesn = tsLocals.FirstOrDefault(t => t.bm == "wx_facepay_devicesn")?.value ?? "";
            var wx_facepay_xh = tsLocals.FirstOrDefault(t => t.bm == "wx_facepay_xh")?.value ?? "";
            //如果本地没有商戶號則讀取後台配置
            if (string.IsNullOrEmpty(wx_facepay_mch))
            {
                // When no merchant number is stored locally, the first pay config entry with
                // parmcode pay_wx_mch_id_child and a non-empty value is used, or an empty string
                // if none exists.
                wx_facepay_mch = new Tb_PayBLL().get_pay_config(5).FirstOrDefault(d => d.parmcode == "pay_wx_mch_id_child" && !string.IsNullOrEmpty(d.parmvalue))?.parmvalue ?? "";
            }

            if (!string.IsNullOrEmpty(wx_facepay_start))
            {
                cb_wx_facepay_start.Checked = wx_facepay_start == "1" ? true : false;
            }

            txt_wx_facepay_mch.Text = wx_facepay_mch;
            txt_wx_facepay_mac.Text = wx_facepay_mac;
            txt_wx_facepay_devicesn.Text = wx_facepay_devicesn;
            if (!string.IsNullOrEmpty(wx_facepay_xh))
            {
                cb_wx_facepay_xh.SelectedValue = wx_facepay_xh;
            }

            // Run by hand so that dependent face-pay UI follows the loaded checkbox state even
            // when Checked did not change.
            cb_wx_facepay_start_CheckedChanged(cb_wx_facepay_start, null);
            // Subscribed only after the stored model has been selected, so that the programmatic
            // selection above does not trigger RunFacePayVerify.
            cb_wx_facepay_xh.SelectedIndexChanged += RunFacePayVerify;
            #endregion

            // Runs after every width and visibility change above, so the scroll setup sees the
            // final layout.
            container.InitializePanelScroll();

            textBox1.Focus();

        }
    }
}
