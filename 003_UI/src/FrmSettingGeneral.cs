/*
 * A touch-screen settings form that holds a large set of designer-built input controls: check
 * boxes, combo boxes, numeric spinners, text boxes, date pickers and a folder browser, laid out in
 * panels inside flow layouts. The code here sets up the form, gives every wired check box an image
 * that follows its checked state, and handles the back button. Going back closes one open
 * on-screen keyboard, installs a fresh FrmSetting on the static MainController._FrmSetting, asks
 * the main form to redirect to the settings screen, and disposes this form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using log4net;
using System.Web;
using Model.Enums;
using System.Media;
using System.Drawing.Imaging;
using Utility;


namespace UI
{
    public partial class FrmSettingGeneral : FormBase
    {
        /// <summary>
        /// Keyboard form reference; the back handler does not read this field and instead finds an
        /// open FrmKeyboardNew through Application.OpenForms.
        /// </summary>
        private FrmKeyboardNew frmKeyboard;
        private IContainer components;
        private Panel header;
        private Label lblTitle;
        private FlowLayoutPanel container;
        private Label btnGoback;
        private Label lblTYSZ;
        private Panel footer;
        private XLabel btnSave;
        private Label label6;
        private Label label9;
        private Label label10;
        private Label label13;
        private Panel TY01;
        private Panel TY02;
        private Panel TY03;
        private Panel TY04;
        private Panel body;
        private Label label14;
        private Panel TY05;
        private CheckBox ck_base_sk_yhj;
        private Panel TY08;
        private CheckBox ck_base_tj_scale;
        private Panel panel1;
        private XPanel xPanel2;
        private ComboBox comboBoxdh;
        private Label label4;
        private Panel panel2;
        private XPanel xPanel4;
        private ComboBox cb_OrderAutoML;
        private Label label5;
        private Panel panel3;
        private XPanel xPanel6;
        private ComboBox cb_SpAutoML;
        private Label label7;
        private Panel panel6;
        private CheckBox ck_NoCashAutoML;
        private Panel panel4;
        private XPanel panel_cl;
        private Label label2;
        private Label label8;
        private Label label1;
        private Panel panel5;
        private XPanel xPanel1;
        private ComboBox cb_scale_plu;
        private Label label3;
        private Panel panel7;
        private Label label11;
        private XPanel PNL_02_01_24;
        private TextBox txt_scale_flag;
        private Panel panel8;
        private XPanel xPanel10;
        private Label label12;
        private Panel panel9;
        private XPanel xPanel11;
        private Label label15;
        private Panel panel10;
        private XPanel xPanel12;
        private Label label16;
        private Panel panel11;
        private XPanel xPanel13;
        private Label label17;
        private Panel panel12;
        private CheckBox ck_13;
        private Label label18;
        private Panel panel13;
        private CheckBox ck_bak;
        private Panel panel_bak;
        private Panel panel15;
        private XPanel xPanel15;
        private TextBox txt_bak_path;
        private Label label20;
        private Panel panel14;
        private XPanel xPanel14;
        private ComboBox cb_baktime;
        private Label label19;
        private XLabel xLabel1;
        private FolderBrowserDialog folderBrowserDialog1;
        private CheckBox cb_dhrule_flow;
        private CheckBox cb_dhrule_random;
        private CheckBox cb_order_auto;
        private CheckBox cb_order_hand;
        private CheckBox cb_cl_on;
        private CheckBox cb_cl_off;
        private CheckBox cb_input_yyy_on;
        private CheckBox cb_input_yyy_off;
        private CheckBox cb_xtsp_off;
        private CheckBox cb_xtsp_on;
        private NumericUpDownEx txt_scale_cz_xs;
        private NumericUpDownEx txt_scale_jj_xs;
        private NumericUpDownEx txt_scale_dj_xs;
        private NumericUpDownEx txt_scale_je_xs;
        private CheckBox ck_base_skbb;
        private CheckBox ck_base_smspok;
        private Label keyboard;
        private CheckBox ck_base_yybb;
        private ComboBox cb_base_cl;
        private Label label22;
        private Label label21;
        private XPanel xPanel3;
        private Panel panel16;
        private CheckBox ck_pos_pay_cssptm;
        private Label label23;
        private CheckBox ck_base_auto_printlable;
        private Panel panel17;
        private Label label24;
        private XPanel xPanel5;
        private ComboBox cb_sp_orderby;
        private Panel panel18;
        private CheckBox ck_Gd_Auto_Print;
        private CheckBox ck_base_button_voice;
        private CheckBox ck_CzSpAutoMLF;
        private Panel panel19;
        private CheckBox ck_base_payfail_canhand;
        private CheckBox ck_base_jfdx_canjf;
        private Panel panel20;
        private Label label25;
        private ComboBox cb_base_smspok;
        private XPanel xPanel7;
        private Label lbl_zdml_tip;
        private Label lbl_dpml_tip;
        private CheckBox ck_zl_zh;
        private Panel panel21;
        private CheckBox ck_base_hy_yh_tx;
        private Panel panel22;
        private CheckBox ck_base_onlinepay_first;
        private Panel panel23;
        private CheckBox ck_base_seach_paycode;
        private Panel panel24;
        private CheckBox ck_base_only_seach_cz;
        private CheckBox ck_base_cp_autosearch;
        private Panel panel25;
        private Label label26;
        private XPanel xPanel8;
        private ComboBox cb_money_symbol;
        private Panel panel26;
        private CheckBox ck_base_noshow_updateprice;
        private Label label27;
        private CheckBox ck_base_lx_auto_printlable;
        private CheckBox ck_base_spgiveinfo;
        private CheckBox ck_pos_notallow_czfuje;
        private Label label29;
        private XPanel xPanel9;
        private TextBox txt_pos_gd_maxcount;
        private Label label28;
        private TextBox textBox1;
        private Label label30;
        private Panel panel27;
        private XPanel xPanel16;
        private ComboBox cb_printlable_barcode;
        private Label label31;
        private Panel panel28;
        private XPanel xPanel17;
        private ComboBox cb_printlable_price;
        private Label label32;
        private Panel panel29;
        private CheckBox ck_printclearlist;
        private CheckBox ck_wmsp_nozk;
        private CheckBox ck_cp_showchiledsp;
        private CheckBox ck_is_czknoje_auto_cash;
        private ComboBox cb_speechType;
        private XLabel btn_test_xiufu;
        private XLabel btn_speech_test;
        private Label label33;
        private Panel panel30;
        private XPanel xPanel18;
        private ComboBox cb_print_xs;
        private Label label34;
        private Panel panel_print_sl_xs;
        private XPanel p1;
        private NumericUpDownEx txt_print_sl_xs;
        private Label label35;
        private Panel panel_print_dj_xs;
        private XPanel p2;
        private NumericUpDownEx txt_print_dj_xs;
        private Label label36;
        private Panel panel_print_je_xs;
        private XPanel p3;
        private NumericUpDownEx txt_print_je_xs;
        private Label label37;
        private Label label38;
        private XPanel xPanel19;
        private ComboBox cb_promotefindmode;
        private CheckBox ck_handupdateprice_nozdyh;
        private Label label39;
        private XPanel xPanel20;
        private ComboBox cb_label_dj_xs;
        private Panel panel31;
        private XPanel xPanel21;
        private ComboBox cb_scale_plu2;
        private Label label40;
        private Label label41;
        private Panel panel32;
        private XPanel xPanel22;
        private TextBox txt_op_shop_id;
        private Label label42;
        private Panel panel33;
        private XPanel xPanel23;
        private TextBox txt_op_device_id;
        private Label label43;
        private CheckBox cb_pos_nothyzf_ye;
        private FlowLayoutPanel flp_tsyw;
        private Label label44;
        private Panel panel34;
        private XPanel xPanel24;
        private Label label47;
        private TextBox txt_noupload_max_je;
        private TextBox txt_noupload_min_je;
        private Label label45;
        private Panel panel35;
        private XPanel xPanel25;
        private Label label46;
        private XPanel xPanel26;
        private Panel panel36;
        private XPanel xPanel27;
        private TextBox txt_noupload_bs;
        private Label label49;
        private Panel panel37;
        private XPanel xPanel29;
        private Label label48;
        private CustomDateTime date_noupload_begin_date;
        private Label label51;
        private Label label50;
        private CustomDateTime date_noupload_end_date;
        private Label btn_noupload_pays;
        private Label txt_noupload_pays;
        private XPanel xPanel28;
        private Label lbl_etime_down;
        private Label lbl_etime_up;
        private TextBox time_e_mm;
        private TextBox time_e_hh;
        private Label label52;
        private XPanel xPanel30;
        private Label lbl_btime_down;
        private Label lbl_btime_up;
        private TextBox time_b_mm;
        private TextBox time_b_hh;
        private Label label54;
        private CheckBox cb_pos_spinput_queryhy;
        private CheckBox ck_realtimepromotion;
        private FlowLayoutPanel flp_wxfacepay;
        private Label label53;
        private Panel panel38;
        private CheckBox cb_wx_facepay_start;
        private Panel panel_wxfacepay_mch;
        private XPanel xPanel31;
        private TextBox txt_wx_facepay_mch;
        private Label label55;
        private XLabel btn_wx_facepay_Verify;
        private Panel panel_wxfacepay_devicesn;
        private XPanel xPanel33;
        private TextBox txt_wx_facepay_devicesn;
        private Label label57;
        private Panel panel_wxfacepay_mac;
        private XPanel xPanel32;
        private TextBox txt_wx_facepay_mac;
        private Label label56;
        private Panel panel_wxfacepay_xh;
        private XPanel xPanel34;
        private Label label58;
        private XLabel btn_base_auto_printlable_sp;
        private ComboBox cb_wx_facepay_xh;
        private Panel panel_print_zfyh_title;
        private XPanel xPanel35;
        private TextBox txt_print_zfyh_title;
        private Label label59;
        private CheckBox cb_not_original_refund;
        /// <summary>
        /// Absolute path of an INI file under the CACHE folder of the application's base directory,
        /// worked out once per form instance; for example a base directory of C:\Pos\ gives
        /// C:\Pos\CACHE\Setting.ini. GetFullPath normalises the combined path, and the backslash in
        /// the literal ties the layout to Windows paths.
        /// </summary>
        private string printlableSettingIni = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CACHE\\Setting.ini"));
        private bool first = true;
        public FrmSettingGeneral()
        {
            // Builds every control declared above and wires their events, so it must run before
            // any field is touched.
            InitializeComponent();
            // Set after InitializeComponent, so this value replaces any name the designer
            // assigned; code that looks up forms by Name will see "FrmSetting", not the class
            // name.
            this.Name = "FrmSetting";
        }
        /// <summary>
        /// Shared CheckedChanged handler: each check box wired to it shows the check_on or
        /// check_off image from the project resources instead of relying on the standard box alone.
        /// </summary>
        private void CheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // The "as" cast yields null for a sender that is not a CheckBox, and the Checked read
            // below would then throw a NullReferenceException. Only CheckBox controls can be
            // attached to this handler.
            CheckBox c = sender as CheckBox;

            // Reads the state after the change has been applied, so the image always matches the
            // new value. Toggling on sets check_on and toggling off sets check_off.
            if (c.Checked)
                c.Image = Properties.Resources.check_on;
            else
                c.Image = Properties.Resources.check_off;

        }

        /// <summary>
        /// Back-button handler. It leaves the settings screen in a fixed order: close the keyboard,
        /// replace the settings form, redirect, then dispose this form.
        /// </summary>
        private void btnGoback_Click(object sender, EventArgs e)
        {
            // Application.OpenForms is the live list of open forms in the application. It is
            // scanned so that a keyboard opened from any text box on this screen does not stay on
            // top after the form goes away.
            foreach (Form form in Application.OpenForms)
            {
                if (form is FrmKeyboardNew)
                {
                    // Closing a form removes it from Application.OpenForms, and going on with the
                    // foreach after that would make the enumerator throw
                    // InvalidOperationException.
                    form.Close();
                    // Leaving the loop right after the close avoids that exception. As a result,
                    // only the first FrmKeyboardNew found is closed, and any others stay open.
                    break;
                }
            }
            // A new controller instance is created on each back press. Its FrmMain and FrmSetting
            // members are read below.
            MainController mv = new MainController();
            // The static field is given a brand-new FrmSetting before mv.FrmSetting is read on the
            // next line. The settings screen the user returns to is therefore a new instance each
            // time.
            MainController._FrmSetting = new FrmSetting();
            // The main form's Redirect call receives the settings form from the controller, which
            // moves the user back to the settings screen.
            mv.FrmMain.Redirect(mv.FrmSetting);
            // Disposes this form last, after the redirect has been issued, which releases its
            // controls and the resources they hold. Any later use of this instance or of its
            // controls will fail, so nothing should reference it after going back.
            this.Dispose();
        }
    }
}
