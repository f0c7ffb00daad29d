/*
 * Validates and saves the general settings form, and handles the form's own controls: paired
 * radio-style checkboxes, rounding tips, time pickers, the payment picker, the on-screen keyboard,
 * voice tests and an audio-service repair. save() is the core. It rejects bad input first, then
 * writes most settings as code/value rows through one Ts_LocalBLL.Add call. It then writes the
 * label-printer and UI INI files and two registry values. The main form reloads its parameters
 * only when the row write reports success. Many radio-style handlers change the Checked state of
 * their pair, and save() reads that state to choose the saved values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using BLL;
using Utility;
using System.Security.Principal;
using System.Diagnostics;
using System.ServiceProcess;
using Model.Enums;
using System.Threading;
using System.Security.Cryptography;
using Model;
namespace UI
{
    public partial class FrmSettingGeneral : FormBase
    {
        /// <summary>
        /// 保存按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSave_Click(object sender, EventArgs e)
        {
            // The Save button passes true, so a successful save offers a re-login. The speech test
            // calls save(false) to store the current choices without that prompt.
            save(true);
        }

        /// <summary>
        /// Any failed check shows a message and returns before anything is written, so no settings
        /// are changed by a rejected save. After the checks, the writes go in order: database rows,
        /// the optional serial file, the INI files, then the registry. The main form reloads only
        /// when the database rows were saved.
        /// </summary>
        private void save(bool isNeedRestart = false)
        {
            #region 验证
            //验证配置
            //判断最大挂单数为数字
            int int_maxcount;
            // A non-numeric max pending-order count stops the save. The parsed number itself is
            // not used; the raw text is what gets stored as pos_gd_maxcount.
            if (!int.TryParse(txt_pos_gd_maxcount.Text, out int_maxcount))
            {
                using (Messages m = new Messages("最大挂单数填写不正确"))
                {
                    m.ShowDialog(this);
                }

                return;
            }
            // The two PLU barcode formats must differ and must not come from the same length
            // group. Values 1–2 form one group and 3–6 the other, as the messages name them
            // (13-digit and 18-digit). For example, "1" with "4" passes, "1" with "2" is rejected,
            // and "3" with "3" is caught by the equality test first.
            if (cb_scale_plu.SelectedValue.ToString() == cb_scale_plu2.SelectedValue.ToString())
            {
                using (Messages m = new Messages("PLU码格式,PLU码格式2 选中值不允许重复!")) { m.ShowDialog(this); }
                return;
            }
            else if ((cb_scale_plu.SelectedValue.ToString() == "1" || cb_scale_plu.SelectedValue.ToString() == "2") && (cb_scale_plu2.SelectedValue.ToString() == "1" || cb_scale_plu2.SelectedValue.ToString() == "2"))
            {
                using (Messages m = new Messages("PLU码格式,PLU码格式2 不允许同时采用13位码!")) { m.ShowDialog(this); }
                return;
            }
            else if ((cb_scale_plu.SelectedValue.ToString() == "3" || cb_scale_plu.SelectedValue.ToString() == "4" || cb_scale_plu.SelectedValue.ToString() == "5" || cb_scale_plu.SelectedValue.ToString() == "6") && (cb_scale_plu2.SelectedValue.ToString() == "3" || cb_scale_plu2.SelectedValue.ToString() == "4" || cb_scale_plu2.SelectedValue.ToString() == "5" || cb_scale_plu2.SelectedValue.ToString() == "6"))
            {
                using (Messages m = new Messages("PLU码格式,PLU码格式2 不允许同时采用18位码!")) { m.ShowDialog(this); }
                return;
            }
            // The merchant number and device serial are required only while face payment is
            // switched on. With it off, empty fields are saved as they are.
            if (cb_wx_facepay_start.Checked)
            {
                if (string.IsNullOrEmpty(txt_wx_facepay_mch.Text))
                {
                    using (Messages m = new Messages("超赢商户号不可为空")) { m.ShowDialog(this); }
                    return;
                }
                if (string.IsNullOrEmpty(txt_wx_facepay_devicesn.Text))
                {
                    using (Messages m = new Messages("设备号不能为空,请先进行验证")) { m.ShowDialog(this); }
                    return;
                }
            }


            #endregion
            // Most entries are "1"/"0" from checkboxes or a combo's SelectedValue. Several invert
            // a radio pair: is_auto_wlddjd, billnumberrule, need_yyy and is_start_cl store "0"
            // when the hand, random or off choice is checked. Every combo must have a selected
            // value here, or ToString on null throws.
            List<Ts_Local> lst = new List<Model.Ts_Local>() 
            {
                #region 好用插件
                new Model.Ts_Local(){bm="mergextsp",value=cb_xtsp_on.Checked?"1":"0"},
                new Model.Ts_Local{bm="sk_show_yhj",value=ck_base_sk_yhj.Checked?"1":"0"},
                new Model.Ts_Local{bm="is_auto_wlddjd",value=cb_order_hand.Checked?"0":"1"},
                new Model.Ts_Local{bm="open_speech",value=ck_base_skbb.Checked?"1":"0"},
                new Model.Ts_Local(){bm="open_smspok",value=cb_base_smspok.SelectedValue.ToString()},
                new Model.Ts_Local(){bm="base_noshow_updateprice",value=ck_base_noshow_updateprice.Checked?"1":"0"},
                new Model.Ts_Local(){bm="base_tj_scale",value=ck_base_tj_scale.Checked?"1":"0"},
                new Model.Ts_Local(){bm="pos_pay_cssptm",value=ck_pos_pay_cssptm.Checked?"1":"0"},
                new Model.Ts_Local(){bm="base_gd_auto_print",value=ck_Gd_Auto_Print.Checked?"1":"0"},
                new Model.Ts_Local(){bm="base_payfail_canhand",value=ck_base_payfail_canhand.Checked?"1":"0"},
                new Model.Ts_Local(){bm="base_onlinepay_first",value=ck_base_onlinepay_first.Checked?"1":"0"},
                new Model.Ts_Local(){bm="base_seach_paycode",value=ck_base_seach_paycode.Checked?"1":"0"},
                new Model.Ts_Local(){bm="base_only_seach_cz",value=ck_base_only_seach_cz.Checked?"1":"0"},
                new Model.Ts_Local(){bm="base_cp_autosearch",value=ck_base_cp_autosearch.Checked?"1":"0"},
                new Model.Ts_Local(){bm="not_original_refund",value=cb_not_original_refund.Checked?"1":"0"},
                new Model.Ts_Local(){bm="money_symbol",value=cb_money_symbol.SelectedValue.ToString()},
                new Model.Ts_Local(){bm="billnumberrule",value=cb_dhrule_random.Checked?"0":"1"},
                new Model.Ts_Local(){bm="orderzdml",value=cb_OrderAutoML.SelectedValue.ToString()},
                new Model.Ts_Local(){bm="spzdml",value=cb_SpAutoML.SelectedValue.ToString()},
                new Model.Ts_Local(){bm="noxjzdml",value=ck_NoCashAutoML.Checked?"1":"0"},
                new Model.Ts_Local(){bm="czspzdml",value=ck_CzSpAutoMLF.Checked?"1":"0"},
                new Model.Ts_Local(){bm="base_spgiveinfo",value=ck_base_spgiveinfo.Checked?"1":"0"},
                new Model.Ts_Local(){bm="pos_notallow_czfuje",value=ck_pos_notallow_czfuje.Checked?"1":"0"},
                new Model.Ts_Local(){bm="wmsp_nozk",value=ck_wmsp_nozk.Checked?"1":"0"},
                new Model.Ts_Local(){bm="cp_showchiledsp",value=ck_cp_showchiledsp.Checked?"1":"0"},
                new Model.Ts_Local(){bm="is_czknoje_auto_cash",value=ck_is_czknoje_auto_cash.Checked?"1":"0"},
                #endregion

                #region 交易
                #region 好用插件
                new Model.Ts_Local{bm="need_yyy",value=cb_input_yyy_off.Checked?"0":"1"},
                new Model.Ts_Local(){bm="open_speech_yybb",value=ck_base_yybb.Checked?"1":"0"},
                 new Model.Ts_Local{bm="base_auto_printlable",value=ck_base_auto_printlable.Checked?"1":"0"},
                 new Model.Ts_Local{bm="base_lx_auto_printlable",value=ck_base_lx_auto_printlable.Checked?"1":"0"},
                new Model.Ts_Local(){bm="open_speech_jx",value=cb_speechType.SelectedValue.ToString()},
                new Model.Ts_Local(){bm="sp_orderby",value=cb_sp_orderby.SelectedValue.ToString()},
                new Model.Ts_Local(){bm="is_start_cl",value=cb_cl_off.Checked?"0":"1"},
                new Model.Ts_Local(){bm="cl_je",value=cb_base_cl.SelectedValue.ToString()},
                new Model.Ts_Local(){bm="base_jfdx_canjf",value=ck_base_jfdx_canjf.Checked?"1":"0"},
                new Model.Ts_Local(){bm="base_hy_yh_tx",value=ck_base_hy_yh_tx.Checked?"1":"0"},
                new Model.Ts_Local{bm="pos_gd_maxcount",value=txt_pos_gd_maxcount.Text},
                #endregion

                #region 电子秤
                new Model.Ts_Local(){bm="barcode_type",value=cb_scale_plu.SelectedValue.ToString()},
                new Model.Ts_Local(){bm="barcode_type2",value=cb_scale_plu2.SelectedValue.ToString()},
                new Model.Ts_Local{bm="dzc_bs",value=txt_scale_flag.Text},
                new Model.Ts_Local{bm="barcode_zl_digit",value=txt_scale_cz_xs.Value.ToString()},
                new Model.Ts_Local{bm="barcode_sl_digit",value=txt_scale_jj_xs.Value.ToString()},
                new Model.Ts_Local{bm="barcode_dj_digit",value=txt_scale_dj_xs.Value.ToString()},
                new Model.Ts_Local{bm="barcode_je_digit",value=txt_scale_je_xs.Value.ToString()},
                new Model.Ts_Local{bm="barcode_13_tj",value=ck_13.Checked?"1":"0"},
                #endregion

                #region 计量单位 
                new Model.Ts_Local(){bm="unit_type",value=ck_zl_zh.Checked?"1":"0"},
                new Model.Ts_Local{bm="print_xs",value=cb_print_xs.SelectedValue.ToString()},
                new Model.Ts_Local{bm="print_je_digit",value=txt_print_je_xs.Value.ToString()},
                new Model.Ts_Local{bm="print_sl_digit",value=txt_print_sl_xs.Value.ToString()},
                new Model.Ts_Local{bm="print_dj_digit",value=txt_print_dj_xs.Value.ToString()},
                new Model.Ts_Local{bm="print_zfyh_title",value=txt_print_zfyh_title.Text},
                new Model.Ts_Local{bm="promotefindmode",value=cb_promotefindmode.SelectedValue.ToString()},
                #endregion

                new Model.Ts_Local{bm="handupdateprice_nozdyh",value=ck_handupdateprice_nozdyh.Checked?"1":"0"},
                new Model.Ts_Local{bm="pos_nothyzf_ye",value= cb_pos_nothyzf_ye.Checked?"1":"0" },
                new Model.Ts_Local{bm="pos_spinput_queryhy",value= cb_pos_spinput_queryhy.Checked?"1":"0" },

                //未上传交易
                new Model.Ts_Local{bm="noupload_min_je",value=txt_noupload_min_je.Text},
                new Model.Ts_Local{bm="noupload_max_je",value=txt_noupload_max_je.Text},
                new Model.Ts_Local{bm="noupload_bs",value=txt_noupload_bs.Text},
                #endregion

                #region 超赢计算
                new Model.Ts_Local{bm="wx_facepay_start",value=cb_wx_facepay_start.Checked?"1":"0"},
                new Model.Ts_Local{bm="wx_facepay_mch",value=txt_wx_facepay_mch.Text},
                new Model.Ts_Local{bm="wx_facepay_mac",value=txt_wx_facepay_mac.Text},
                new Model.Ts_Local{bm="wx_facepay_devicesn",value=txt_wx_facepay_devicesn.Text},
                new Model.Ts_Local{bm="wx_facepay_xh",value=cb_wx_facepay_xh.SelectedValue.ToString()},
                #endregion
            };
            // Special-business fields are added only when that flag is "1". Otherwise their rows
            // are not part of this save at all.
            if (BaseBLL.flag_special_business == "1")
            {
                lst.Add(new Ts_Local() { bm = "noupload_begin_date", value = date_noupload_begin_date.Value.ToString("yyyy-MM-dd") });
                lst.Add(new Ts_Local() { bm = "noupload_end_date", value = date_noupload_end_date.Value.ToString("yyyy-MM-dd") });
                // The pay ids come from the text box's Tag, which the payment picker fills with
                // comma-terminated ids. The Tag is null until a selection is made, so the stored
                // value can be null.
                lst.Add(new Ts_Local() { bm = "noupload_pays", value = txt_noupload_pays.Tag?.ToString() });
                // Empty hour or minute boxes are written back as "00" before composing, so the
                // stored times are never like ":30". For example, hours "8" and empty minutes give
                // "8:00".
                if (string.IsNullOrEmpty(time_b_hh.Text)) { time_b_hh.Text = "00"; }
                if (string.IsNullOrEmpty(time_b_mm.Text)) { time_b_mm.Text = "00"; }
                if (string.IsNullOrEmpty(time_e_hh.Text)) { time_e_hh.Text = "00"; }
                if (string.IsNullOrEmpty(time_e_mm.Text)) { time_e_mm.Text = "00"; }
                string bt = $"{time_b_hh.Text}:{time_b_mm.Text}";
                string et = $"{time_e_hh.Text}:{time_e_mm.Text}";
                lst.Add(new Ts_Local() { bm = "noupload_begin_time", value = bt });
                lst.Add(new Ts_Local() { bm = "noupload_end_time", value = et });
                StringBuilder sb = new StringBuilder();
                // The log line covers every row whose code contains "noupload_", including the
                // min/max amount and count rows from the main list. Pairs are appended as
                // code:value with no separator between them.
                lst.Where(a => a.bm.Contains("noupload_")).ToList().ForEach(a => sb.Append(a.bm + ":" + a.value));
                Log.Info($"通用设置TS业务保存:[{sb.ToString()}]");
            }
            #region 通用保存流程
            // A single Add call stores the whole list. Its return value is kept so the reload and
            // restart step below runs only when it is positive.
            int ret = new BLL.Ts_LocalBLL().Add(lst);
            #endregion

            #region 自定义保存流程            
            // The serial file is written only when face payment is on and a device serial exists,
            // as the comment below explains.
            if (cb_wx_facepay_start.Checked && !string.IsNullOrEmpty(txt_wx_facepay_devicesn.Text))
            {
                //超赢POS小票打印程序会通过此文件找SN,如果文件中没有SN,通过打印程序无法调用超赢秤
                TextUtil.WriteToFileUTF8(@"C:\serial.txt", txt_wx_facepay_devicesn.Text, true);
            }
            //保存条码标签
            IniUtil p_ini = new IniUtil(printlableSettingIni);
            // These INI values are written regardless of whether the database save succeeded. A
            // combo with no selection passes null to SetValue.
            p_ini.SetValue("REMEMBER", "PRINTERNAME1", cb_printlable_barcode.SelectedValue?.ToString());
            p_ini.SetValue("REMEMBER", "PRINTERNAME2", cb_printlable_price.SelectedValue?.ToString());
            p_ini.SetValue("REMEMBER", "PRINTCLEANSP", ck_printclearlist.Checked ? "1" : "0");
            p_ini.SetValue("REMEMBER", "dj_digit", cb_label_dj_xs.SelectedValue?.ToString());
            //改变UI配置
            IniUtil ini = new IniUtil(Utility.PublicUtil.UISettingIni);
            // The real-time promotion switch lives in the UI INI file rather than in the database
            // rows.
            ini.SetValue("UISetting", "realtimepromotion", ck_realtimepromotion.Checked ? "1" : "0");

         
            // Registry failures are caught and logged only, so the user sees no error. The save
            // then continues to the reload step.
            try
            {
                //支付参数配置
                // a 存注册表
                string op_shop_id = txt_op_shop_id.Text.Trim();
                string op_device_id = txt_op_device_id.Text.Trim();
                // 商场编号
                SystemUtil.WriteToRegistry("op_shop_id", op_shop_id);
                //设备编号               
                SystemUtil.WriteToRegistry("op_device_id", op_device_id);
            }
            catch (Exception ex)
            {
                Log.Info("支付参数配置保存失败" + ex.Message);
            }

            #endregion

            // When Add returns 0 or less, nothing reloads and no restart is offered, even though
            // the INI and registry values above have already been written.
            if (ret > 0)
            {
                // The main form re-reads its parameters straight away, so many settings apply
                // before any restart.
                MainController mainController = new MainController();
                mainController.FrmMain.ParamLoad();
                // A restart happens only when the caller asks for it and the user answers OK in
                // the confirmation dialog.
                if (isNeedRestart)
                {
                    using (Utility.Messages dia = new Utility.Messages("配置修改必须重新登录才\r\n可启用，是否重新登录？", false))
                    {
                        if (dia.ShowDialog(this) == DialogResult.OK)
                        {
                            SystemUtil.Restart();
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Only the checkbox image is swapped here. The Checked value itself is read later by
        /// save().
        /// </summary>
        private void ck_NoCashAutoML_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox box = sender as CheckBox;
            if (box.Checked)
            {
                box.Image = UI.Properties.Resources.check_on;
            }
            else
            {
                box.Image = UI.Properties.Resources.check_off;
            }
        }


        /// <summary>
        /// Rounding modes "5" and "6" show a worked example in the tip label, for instance 12.44 to
        /// 12.40 for "5" and 12.40 to 12.00 for "6". Every other mode hides the tip.
        /// </summary>
        private void cb_OrderAutoML_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cb_OrderAutoML.SelectedValue.ToString() == "5")
            {
                lbl_zdml_tip.Visible = true;
                lbl_zdml_tip.Text = "例如：12.44抹零到12.40，15.49抹零到15.45";
            }
            else if (cb_OrderAutoML.SelectedValue.ToString() == "6")
            {
                lbl_zdml_tip.Visible = true;
                lbl_zdml_tip.Text = "例如：12.40抹零到12.00，15.90抹零到15.50";
            }
            else { lbl_zdml_tip.Visible = false; }
        }
        /// <summary>
        /// Does the same as the order rounding tip, but for the per-item rounding combo and its own
        /// label.
        /// </summary>
        private void cb_SpAutoML_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cb_SpAutoML.SelectedValue.ToString() == "5")
            {
                lbl_dpml_tip.Visible = true;
                lbl_dpml_tip.Text = "例如：12.44抹零到12.40，15.49抹零到15.45";
            }
            else if (cb_SpAutoML.SelectedValue.ToString() == "6")
            {
                lbl_dpml_tip.Visible = true;
                lbl_dpml_tip.Text = "例如：12.40抹零到12.00，15.90抹零到15.50";
            }
            else { lbl_dpml_tip.Visible = false; }
        }
        /// <summary>
        /// Besides swapping the image, this shows the backup panel only while the box is checked.
        /// </summary>
        private void cb_bak_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox box = sender as CheckBox;
            if (box.Checked)
            {
                box.Image = UI.Properties.Resources.check_on;
                panel_bak.Visible = true;
            }
            else
            {
                box.Image = UI.Properties.Resources.check_off;
                panel_bak.Visible = false;
            }
        }

        /// <summary>
        /// Cancelling the folder dialog leaves the current backup path unchanged.
        /// </summary>
        private void xLabel1_Click(object sender, EventArgs e)
        {
            if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
            {
                txt_bak_path.Text = folderBrowserDialog1.SelectedPath;
            }
        }

        /// <summary>
        /// The two boxes act as a radio pair: whichever one raised the event becomes checked and
        /// the other is cleared. save() reads only cb_dhrule_random, so the flow choice is saved as
        /// "1".
        /// </summary>
        private void cb_down_CheckedChanged(object sender, EventArgs e)
        {
            if (sender.Equals(cb_dhrule_flow))
            {
                cb_dhrule_flow.Checked = true;
                cb_dhrule_random.Checked = false;
                cb_dhrule_flow.Image = UI.Properties.Resources.btn_radio_on;
                cb_dhrule_random.Image = UI.Properties.Resources.btn_radio;
            }
            else
            {
                cb_dhrule_random.Checked = true;
                cb_dhrule_flow.Checked = false;
                cb_dhrule_random.Image = UI.Properties.Resources.btn_radio_on;
                cb_dhrule_flow.Image = UI.Properties.Resources.btn_radio;
            }

        }

        /// <summary>
        /// The hand/auto pair works the same way. save() stores is_auto_wlddjd as "0" when hand is
        /// chosen and "1" when auto is chosen.
        /// </summary>
        private void cb_order_hand_Click(object sender, EventArgs e)
        {
            if (sender.Equals(cb_order_hand))
            {
                cb_order_hand.Checked = true;
                cb_order_auto.Checked = false;
                cb_order_hand.Image = UI.Properties.Resources.btn_radio_on;
                cb_order_auto.Image = UI.Properties.Resources.btn_radio;
            }
            else
            {
                cb_order_auto.Checked = true;
                cb_order_hand.Checked = false;
                cb_order_auto.Image = UI.Properties.Resources.btn_radio_on;
                cb_order_hand.Image = UI.Properties.Resources.btn_radio;
            }
        }

        /// <summary>
        /// Choosing off hides the panel_cl settings and choosing on shows them. save() stores
        /// is_start_cl as "0" for off.
        /// </summary>
        private void cb_cl_off_Click(object sender, EventArgs e)
        {
            if (sender.Equals(cb_cl_off))
            {
                cb_cl_off.Checked = true;
                cb_cl_on.Checked = false;
                panel_cl.Visible = false;
                cb_cl_off.Image = UI.Properties.Resources.btn_radio_on;
                cb_cl_on.Image = UI.Properties.Resources.btn_radio;
            }
            else
            {
                cb_cl_on.Checked = true;
                cb_cl_off.Checked = false;
                panel_cl.Visible = true;
                cb_cl_on.Image = UI.Properties.Resources.btn_radio_on;
                cb_cl_off.Image = UI.Properties.Resources.btn_radio;
            }
        }

        /// <summary>
        /// save() reads only the off box, storing need_yyy as "0" when off is checked and "1"
        /// otherwise.
        /// </summary>
        private void cb_input_yyy_off_Click(object sender, EventArgs e)
        {
            if (sender.Equals(cb_input_yyy_off))
            {
                cb_input_yyy_off.Checked = true;
                cb_input_yyy_on.Checked = false;
                cb_input_yyy_off.Image = UI.Properties.Resources.btn_radio_on;
                cb_input_yyy_on.Image = UI.Properties.Resources.btn_radio;
            }
            else
            {
                cb_input_yyy_on.Checked = true;
                cb_input_yyy_off.Checked = false;
                cb_input_yyy_on.Image = UI.Properties.Resources.btn_radio_on;
                cb_input_yyy_off.Image = UI.Properties.Resources.btn_radio;
            }
        }

        /// <summary>
        /// save() stores mergextsp from cb_xtsp_on, so choosing off saves "0".
        /// </summary>
        private void cb_xtsp_on_click(object sender, EventArgs e)
        {
            if (sender.Equals(cb_xtsp_on))
            {
                cb_xtsp_on.Checked = true;
                cb_xtsp_off.Checked = false;
                cb_xtsp_on.Image = UI.Properties.Resources.btn_radio_on;
                cb_xtsp_off.Image = UI.Properties.Resources.btn_radio;
            }
            else
            {
                cb_xtsp_off.Checked = true;
                cb_xtsp_on.Checked = false;
                cb_xtsp_off.Image = UI.Properties.Resources.btn_radio_on;
                cb_xtsp_on.Image = UI.Properties.Resources.btn_radio;
            }
        }

        /// <summary>
        /// Clicking acts as a toggle: a keyboard that is already open gets closed.
        /// </summary>
        private void keyboard_Click(object sender, EventArgs e)
        {

            // Closing inside the loop over OpenForms is followed right away by return or break, so
            // the loop never continues over the changed collection. On the first close, first is
            // cleared and a fresh keyboard is still shown. After that, a close just returns.
            foreach (Form f in Application.OpenForms)
            {
                if (f is FrmKeyboardNew)
                {
                    f.Close();
                    if (!first)
                    {
                        return;
                    }
                    first = false;
                    break;
                }
            }
            // The keyboard is centred horizontally and its bottom edge lines up with the form's
            // bottom. For example, a 1024-wide form at X 0 with an 800-wide keyboard gives x =
            // 112.
            frmKeyboard = new FrmKeyboardNew();
            frmKeyboard.StartPosition = FormStartPosition.Manual;
            int x = (this.Width - frmKeyboard.Width) / 2 + Location.X;
            int y = this.Height - frmKeyboard.Height + Location.Y;
            frmKeyboard.Location = new Point(x, y);
            frmKeyboard.KeyboardStyle(false);
            frmKeyboard.Show();
            // The form gives up TopMost and the keyboard takes it, so the keyboard stays in front
            // while focus returns to the form for typing.
            TopMost = false;
            frmKeyboard.TopMost = true;
            Focus();

        }

        private void lblTitle_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Double-clicking switches the label between its two voice captions. Any other caption is
        /// left alone.
        /// </summary>
        private void label8_DoubleClick(object sender, EventArgs e)
        {
            if (label8.Text == "机械语音播报")
            {
                label8.Text = "语音播报";
            }
            else if (label8.Text == "语音播报")
            {
                label8.Text = "机械语音播报";
            }
        }

        private void lblTYSZ_DoubleClick(object sender, EventArgs e)
        {

        }


        /// <summary>
        /// Unlike most options, button voice is written to the UI INI file at once, without waiting
        /// for save().
        /// </summary>
        private void ck_base_button_voice_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox box = sender as CheckBox;
            if (box.Checked)
            {
                box.Image = UI.Properties.Resources.check_on;
            }
            else
            {
                box.Image = UI.Properties.Resources.check_off;
            }
            IniUtil ini = new IniUtil(Utility.PublicUtil.UISettingIni);
            ini.SetValue("Voice", "base_button_voice", box.Checked ? "1" : "0");

        }

        /// <summary>
        /// Returns every control under parent, parent included, whose Tag equals the given tag. The
        /// result is an empty list when none match.
        /// </summary>
        public static List<Control> FindControlsByTag(Control parent, object tag)
        {
            List<Control> matchingControls = new List<Control>();
            FindControlsByTagRecursive(parent, tag, matchingControls);
            return matchingControls;
        }

        /// <summary>
        /// The walk is depth-first with the parent checked before its children, so results are in
        /// pre-order. Tag.Equals compares values, so a string tag matches an equal string on
        /// another control.
        /// </summary>
        private static void FindControlsByTagRecursive(Control parent, object tag, List<Control> matchingControls)
        {
            if (parent.Tag != null && parent.Tag.Equals(tag))
            {
                matchingControls.Add(parent);
            }
            foreach (Control child in parent.Controls)
            {
                FindControlsByTagRecursive(child, tag, matchingControls);
            }
        }

        /// <summary>
        /// 播放试播报
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_speech_test_Click(object sender, EventArgs e)
        {
            // The current choices are saved first, without the re-login prompt, and the test plays
            // only after the dialog is closed.
            save(false);
            // Each enabled voice option plays its own sample. If none is enabled, the payment
            // sample plays anyway, so the test always tries to make a sound.
            bool play_anything = false;
            using (Utility.Messages dia = new Utility.Messages("测试播报...", false))
            {
                dia.ShowDialog(this);
            }
            if (ck_base_skbb.Checked)
            {
                new BLL.Hardware().AsyncCall(VoiceType.PayMoney, 0.01M, "现金", -1, true);
                play_anything = true;
            }
            if (ck_base_yybb.Checked)
            {
                new BLL.Hardware().AsyncCall(VoiceType.JxSaleReturn, 1M, "现金", -1, true);
                play_anything = true;
            }
            if (ck_base_button_voice.Checked)
            {
                VoiceUtil.Send(true);
                play_anything = true;
            }
            if (!play_anything)
            {
                new BLL.Hardware().AsyncCall(VoiceType.PayMoney, 0.01M, "现金", -1, true);
            }
        }

        /// <summary>
        /// The Windows Audio service can be restarted only with administrator rights. Without them,
        /// a message is shown and nothing runs.
        /// </summary>
        private void btn_test_xiufu_Click(object sender, EventArgs e)
        {
            //判断window是否管理员账户
            if (!IsRunAsAdmin())
            {
                using (Utility.Messages dia = new Utility.Messages("修复失败,当前系统用户权限不足,无法重启Windows服务 Windows Audio."))
                {
                    dia.ShowDialog(this);
                }
                return;
            }
            // Restarting the audio service runs in the background because of the fixed 5-second
            // wait. When the stop or start throws, the error is shown instead of "finished".
            this.DoWorkAsync(
                 (message) =>
                 {
                     ServiceController serviceController = new ServiceController("Audiosrv");
                     try
                     {
                         // When the service cannot be stopped, Stop is skipped but the wait and
                         // Start still run. Stop only requests the stop, so the fixed sleep is the
                         // only pause before Start.
                         if (serviceController.CanStop)
                         {
                             serviceController.Stop();
                         }
                         Thread.Sleep(5000);
                         serviceController.Start();
                     }
                     catch (Exception ex)
                     {
                         Console.WriteLine(ex.Message);
                         message = "修复失败," + ex.Message;
                     }
                     // The message is changed only in the catch block. Otherwise the value passed
                     // in is returned unchanged.
                     return message;

                 },
                 (message) =>
                 {
                     // A message that is not a string, such as null, falls back to the completion
                     // text.
                     using (Utility.Messages dia = new Utility.Messages(message as string ?? "修复完成,请重新播放"))
                     {
                         dia.ShowDialog(this);
                     }
                 }
             );
        }
        // 检查当前用户是否具有管理员权限
        public static bool IsRunAsAdmin()
        {
            // Checks the current process token for membership of the built-in Administrators role.
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        // 以管理员权限重新启动当前程序
        public static void RunAsAdmin()
        {
            // The runas verb needs UseShellExecute to be true and raises the Windows elevation
            // prompt for the same executable.
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.UseShellExecute = true;
            startInfo.WorkingDirectory = Environment.CurrentDirectory;
            startInfo.FileName = Application.ExecutablePath;
            startInfo.Verb = "runas"; // 使用管理员权限启动
                                      // 启动新实例
            try
            {
                // The current instance exits only after the new process starts. If the user
                // declines elevation, Process.Start throws, the error is written to the console,
                // and this instance keeps running.
                Process.Start(startInfo);
                Application.Exit();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }


        }

        /// <summary>
        /// Mode "1" shows all three print-digit panels and every other mode hides them. Their
        /// values are saved either way.
        /// </summary>
        private void cb_print_xs_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cb_print_xs.SelectedValue.ToString() == "1")
            {
                panel_print_sl_xs.Visible = panel_print_dj_xs.Visible = panel_print_je_xs.Visible = true;
            }
            else
            {
                panel_print_sl_xs.Visible = panel_print_dj_xs.Visible = panel_print_je_xs.Visible = false;
            }
        }



        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Ctrl+F5 toggles the special-business panel only when the special-business flag is
            // "1", and scrolls to the panel when it appears.
            if (keyData == (Keys.F5 | Keys.Control))
            {
                //开启关闭特殊业务设置
                if (BaseBLL.flag_special_business == "1")
                {
                    flp_tsyw.Visible = !flp_tsyw.Visible;
                    if (flp_tsyw.Visible)
                    {
                        container.ScrollControlIntoView(flp_tsyw);
                    }
                }
            }
            // The key is always passed on to the base handler, so Ctrl+F5 is not consumed here.
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// The current ids in the Tag are handed to the picker so it can start from them. A null
        /// Tag is passed as an empty string.
        /// </summary>
        private void btn_noupload_pays_Click(object sender, EventArgs e)
        {
            using (FrmPaySelect f = new FrmPaySelect(txt_noupload_pays.Tag?.ToString() ?? ""))
            {
                // The names go to the text box and the ids go to the Tag, both comma-terminated.
                // For example, two pays give "A,B," and "1,2,", and an empty selection gives empty
                // strings.
                f.TransfEvent += (List<Model.Tb_Pay> select_pays) =>
                {
                    StringBuilder sb_mc = new StringBuilder();
                    StringBuilder sb_id = new StringBuilder();
                    select_pays.ForEach(a =>
                    {
                        sb_mc.Append(a.mc + ",");
                        sb_id.Append(a.id + ",");
                    });
                    txt_noupload_pays.Text = sb_mc.ToString();
                    txt_noupload_pays.Tag = sb_id.ToString();
                };
                f.ShowDialog(this);
            }
        }

        /// <summary>
        /// One handler serves both the up and down buttons for the begin time. It changes the
        /// minutes when the minute box has focus and the hours otherwise.
        /// </summary>
        private void lbl_btime_up_Click(object sender, EventArgs e)
        {
            if (sender.Equals(lbl_btime_up))
            {
                if (time_b_mm.Focused)
                {
                    // Text that is not a number parses as 0, so pressing up on an empty box gives
                    // "01".
                    int.TryParse(time_b_mm.Text, out int mm);
                    mm++;
                    // Values stop at the ends of the range instead of wrapping: up from 59 minutes
                    // or 23 hours, or down from 0, leaves the text unchanged. Results are padded
                    // to two digits, so 5 becomes "05".
                    if (mm > 59)
                    {
                        return;
                    }
                    time_b_mm.Text = mm.ToString().PadLeft(2, '0');
                }
                else
                {
                    int.TryParse(time_b_hh.Text, out int hh);
                    hh++;
                    if (hh > 23)
                    {
                        return;
                    }
                    time_b_hh.Text = hh.ToString().PadLeft(2, '0');

                }


            }
            else
            {
                if (time_b_mm.Focused)
                {
                    int.TryParse(time_b_mm.Text, out int mm);
                    mm--;
                    if (mm < 0)
                    {
                        return;
                    }
                    time_b_mm.Text = mm.ToString().PadLeft(2, '0');
                }
                else
                {
                    int.TryParse(time_b_hh.Text, out int hh);
                    hh--;
                    if (hh < 0)
                    {
                        return;
                    }
                    time_b_hh.Text = hh.ToString().PadLeft(2, '0');

                }

            }
        }

        /// <summary>
        /// Works the same as the begin-time handler, but on the end-time hour and minute boxes. It
        /// has the same 0–23 and 0–59 limits without wrapping, and the same two-digit padding.
        /// </summary>
        private void lbl_etime_up_Click(object sender, EventArgs e)
        {
            if (sender.Equals(lbl_etime_up))
            {
                if (time_e_mm.Focused)
                {
                    int.TryParse(time_e_mm.Text, out int mm);
                    mm++;
                    if (mm > 59)
                    {
                        return;
                    }
                    time_e_mm.Text = mm.ToString().PadLeft(2, '0');
                }
                else
                {
                    int.TryParse(time_e_hh.Text, out int hh);
                    hh++;
                    if (hh > 23)
                    {
                        return;
                    }
                    time_e_hh.Text = hh.ToString().PadLeft(2, '0');

                }


            }
            else
            {
                if (time_e_mm.Focused)
                {
                    int.TryParse(time_e_mm.Text, out int mm);
                    mm--;
                    if (mm < 0)
                    {
                        return;
                    }
                    time_e_mm.Text = mm.ToString().PadLeft(2, '0');
                }
                else
                {
                    int.TryParse(time_e_hh.Text, out int hh);
                    hh--;
                    if (hh < 0)
                    {
                        return;
                    }
                    time_e_hh.Text = hh.ToString().PadLeft(2, '0');

                }

            }
        }
    }
}
