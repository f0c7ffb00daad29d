using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Utility;

namespace UI
{
    partial class FrmSettingGeneral
    {
        /// <summary>
        /// 布局：标题栏（返回、标题、键盘）；可滚动的设置区，分节，每项左为说明、右为取值；底部保存
        /// </summary>
        private void InitializeComponent()
        {
            Font font = new Font(PublicUtil.DefaultFontName, PublicUtil.DefaultFontSizeMedium, GraphicsUnit.Pixel);
            Color green = Color.FromArgb(30, 180, 151);
            List<Control> captions = new List<Control>();
            Label Caption(string text)
            {
                Label caption = new Label { Text = text, Size = new Size(300, 40), Margin = new Padding(3, 3, 12, 3), TextAlign = ContentAlignment.MiddleRight };
                captions.Add(caption);
                return caption;
            }
            Label Title(string text, int width = 950) => new Label { Text = text, Size = new Size(width, 44), TextAlign = ContentAlignment.BottomLeft, ForeColor = green, Font = new Font(font, FontStyle.Bold) };
            Label Note(string text) => new Label { Text = text, AutoSize = true, Margin = new Padding(3, 12, 3, 0) };
            Panel Row(int width, params Control[] controls)
            {
                FlowLayoutPanel row = new FlowLayoutPanel { Size = new Size(width, 40), WrapContents = false };
                row.Controls.AddRange(controls);
                return row;
            }
            CheckBox Toggle(string text, Image image)
            {
                CheckBox box = new CheckBox { Text = text, AutoSize = true, Image = image, ImageAlign = ContentAlignment.MiddleLeft, TextImageRelation = TextImageRelation.ImageBeforeText, Appearance = Appearance.Button, FlatStyle = FlatStyle.Flat, Margin = new Padding(3, 6, 20, 3) };
                box.FlatAppearance.BorderSize = 0;
                box.FlatAppearance.CheckedBackColor = box.FlatAppearance.MouseOverBackColor = box.FlatAppearance.MouseDownBackColor = Color.White;
                return box;
            }
            CheckBox Check(string text, EventHandler changed = null)
            {
                CheckBox box = Toggle(text, Properties.Resources.check_off);
                box.CheckedChanged += changed ?? CheckBox_CheckedChanged;
                return box;
            }
            // 成对的单选：点击时由处理方法定两者的状态
            CheckBox Radio(string text, EventHandler click)
            {
                CheckBox box = Toggle(text, Properties.Resources.btn_radio);
                box.AutoCheck = false;
                box.Click += click;
                return box;
            }
            XPanel Box(Control inner, int width = 240)
            {
                XPanel box = new XPanel { Size = new Size(width, 34), Padding = new Padding(6, 7, 6, 4), _Border = 1, _BorderColor = Color.Silver, _Radius = 4, _BackColor = Color.White };
                inner.Dock = DockStyle.Fill;
                box.Controls.Add(inner);
                return box;
            }
            XLabel Btn(string text, EventHandler click)
            {
                XLabel btn = new XLabel { Text = text, Size = new Size(100, 34), TextAlign = ContentAlignment.MiddleCenter, _BackColor = green, _ForeColor = Color.White, _Radius = 4, Cursor = Cursors.Hand };
                btn.Click += click;
                return btn;
            }
            ComboBox Combo() => new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, FlatStyle = FlatStyle.Flat };
            TextBox Input() => new TextBox { BorderStyle = BorderStyle.None };
            NumericUpDownEx Digit() => new NumericUpDownEx { Maximum = 6, Width = 60 };
            CustomDateTime Date() => new CustomDateTime { Format = DateTimePickerFormat.Custom, CustomFormat = "yyyy-MM-dd" };
            // 时:分，上下箭头调时或（分钟框有焦点时）调分
            XPanel Time(TextBox hh, TextBox mm, Label up, Label down, EventHandler click)
            {
                XPanel box = Box(new Label { Text = ":", Location = new Point(40, 8), AutoSize = true }, 150);
                box.Controls[0].Dock = DockStyle.None;
                hh.SetBounds(10, 8, 28, 20);
                mm.SetBounds(52, 8, 28, 20);
                up.SetBounds(90, 2, 24, 28);
                down.SetBounds(118, 2, 24, 28);
                up.Text = "▲";
                down.Text = "▼";
                up.Click += click;
                down.Click += click;
                box.Controls.AddRange(new Control[] { hh, mm, up, down });
                return box;
            }

            SuspendLayout();
            folderBrowserDialog1 = new FolderBrowserDialog();

            btnGoback = new Label { Text = "< 返回", Location = new Point(10, 0), Size = new Size(100, 60), TextAlign = ContentAlignment.MiddleLeft, Cursor = Cursors.Hand };
            lblTitle = new Label { Text = "通用设置", Location = new Point(120, 0), Size = new Size(300, 60), TextAlign = ContentAlignment.MiddleLeft, Font = new Font(font.FontFamily, PublicUtil.DefaultFontSize18, FontStyle.Bold, GraphicsUnit.Pixel) };
            keyboard = new Label { Text = "键盘", Dock = DockStyle.Right, Width = 100, TextAlign = ContentAlignment.MiddleCenter, Cursor = Cursors.Hand };
            header = new Panel { Dock = DockStyle.Top, Height = 60, BackColor = Color.FromArgb(245, 245, 245) };
            header.Controls.AddRange(new Control[] { btnGoback, lblTitle, keyboard });

            btnSave = Btn("保存", btnSave_Click);
            btnSave.Width = 200;
            btnSave.Dock = DockStyle.Right;
            textBox1 = new TextBox { Location = new Point(-20, -20), Size = new Size(1, 1) };
            footer = new Panel { Dock = DockStyle.Bottom, Height = 70, Padding = new Padding(0, 12, 40, 12) };
            footer.Controls.AddRange(new Control[] { btnSave, textBox1 });

            flp_wxfacepay = new FlowLayoutPanel { Size = new Size(950, 130) };
            flp_wxfacepay.Controls.AddRange(new Control[]
            {
                label53 = Title("刷脸支付", 940),
                panel38 = Row(940, cb_wx_facepay_start = Check("开启刷脸支付", cb_wx_facepay_start_CheckedChanged)),
                panel_wxfacepay_mch = Row(465, Note("商户号"), xPanel31 = Box(txt_wx_facepay_mch = Input(), 200), btn_wx_facepay_Verify = Btn("验证", RunFacePayVerify)),
                panel_wxfacepay_devicesn = Row(465, Note("设备号"), xPanel33 = Box(txt_wx_facepay_devicesn = Input(), 200)),
                panel_wxfacepay_mac = Row(465, Note("MAC"), xPanel32 = Box(txt_wx_facepay_mac = Input(), 200)),
                panel_wxfacepay_xh = Row(465, Note("型号"), xPanel34 = Box(cb_wx_facepay_xh = Combo(), 200))
            });

            flp_tsyw = new FlowLayoutPanel { Size = new Size(950, 290), Visible = false };
            flp_tsyw.Controls.AddRange(new Control[]
            {
                label44 = Title("特殊业务（未上传交易）", 940),
                panel34 = Row(940, Caption("应收金额"), xPanel24 = Box(txt_noupload_min_je = Input(), 120), Note("至"), xPanel26 = Box(txt_noupload_max_je = Input(), 120)),
                panel36 = Row(940, Caption("每天笔数"), xPanel27 = Box(txt_noupload_bs = Input(), 120)),
                panel37 = Row(940, Caption("日期"), xPanel29 = Box(date_noupload_begin_date = Date(), 160), Note("至"), xPanel25 = Box(date_noupload_end_date = Date(), 160)),
                panel35 = Row(940, Caption("时间"), xPanel30 = Time(time_b_hh = Input(), time_b_mm = Input(), lbl_btime_up = new Label(), lbl_btime_down = new Label(), lbl_btime_up_Click),
                    Note("至"), xPanel28 = Time(time_e_hh = Input(), time_e_mm = Input(), lbl_etime_up = new Label(), lbl_etime_down = new Label(), lbl_etime_up_Click)),
                Row(940, Caption("支付方式"), txt_noupload_pays = Note(""), btn_noupload_pays = Btn("选择", btn_noupload_pays_Click))
            });

            container = new FlowLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(10, 0, 10, 20) };
            container.Controls.AddRange(new Control[]
            {
                lblTYSZ = Title("通用设置"),
                label6 = Caption("单号规则"), TY01 = Row(600, cb_dhrule_random = Radio("随机单号", cb_down_CheckedChanged), cb_dhrule_flow = Radio("流水单号", cb_down_CheckedChanged)),
                label9 = Caption("网络订单"), TY02 = Row(600, cb_order_hand = Radio("手动接单", cb_order_hand_Click), cb_order_auto = Radio("自动接单", cb_order_hand_Click)),
                label10 = Caption("营业员"), TY03 = Row(600, cb_input_yyy_off = Radio("不录入", cb_input_yyy_off_Click), cb_input_yyy_on = Radio("收银时录入", cb_input_yyy_off_Click)),
                label13 = Caption("商品增量销售"), TY04 = Row(600, cb_xtsp_on = Radio("开启", cb_xtsp_on_click), cb_xtsp_off = Radio("关闭", cb_xtsp_on_click)),
                label5 = Caption("整单自动抹零"), panel2 = Row(600, xPanel4 = Box(cb_OrderAutoML = Combo()), lbl_zdml_tip = Note("")),
                label7 = Caption("单品自动抹零"), panel3 = Row(600, xPanel6 = Box(cb_SpAutoML = Combo()), lbl_dpml_tip = Note("")),
                label14 = Caption("抹零"), TY05 = Row(600, ck_NoCashAutoML = Check("非现金支付不抹零", ck_NoCashAutoML_CheckedChanged), ck_CzSpAutoMLF = Check("称重商品抹零", ck_NoCashAutoML_CheckedChanged)),
                label22 = Caption("二维码单价乘数"), panel4 = Row(600, cb_cl_off = Radio("关闭", cb_cl_off_Click), cb_cl_on = Radio("开启", cb_cl_off_Click), panel_cl = Box(cb_base_cl = Combo(), 160)),
                label24 = Caption("商品排序"), panel17 = Row(600, xPanel5 = Box(cb_sp_orderby = Combo())),
                label26 = Caption("货币符号"), panel25 = Row(600, xPanel8 = Box(cb_money_symbol = Combo())),
                label38 = Caption("促销查找模式"), Row(600, xPanel19 = Box(cb_promotefindmode = Combo())),
                label28 = Caption("最大挂单数"), Row(600, xPanel9 = Box(txt_pos_gd_maxcount = Input(), 120)),
                label25 = Caption("扫码提示音"), panel20 = Row(600, xPanel7 = Box(cb_base_smspok = Combo())),
                label23 = Caption("收款"), panel16 = Row(600, ck_pos_pay_cssptm = Check("扫码支付取消轮询"), ck_base_sk_yhj = Check("收款显示优惠券")),
                label2 = Caption("称重商品"), TY08 = Row(600, ck_base_tj_scale = Check("条码秤TJ商品合并"), ck_zl_zh = Check("重量单位换算")),
                label27 = Caption("挂单与改价"), panel18 = Row(600, ck_Gd_Auto_Print = Check("挂单自动打印"), ck_base_noshow_updateprice = Check("不显示改价")),
                label11 = Caption("支付"), panel19 = Row(600, ck_base_payfail_canhand = Check("支付失败可手工确认"), ck_base_onlinepay_first = Check("线上支付优先")),
                label12 = Caption("会员积分"), panel21 = Row(600, ck_base_jfdx_canjf = Check("积分抵现部分可积分"), ck_base_hy_yh_tx = Check("会员优惠提醒")),
                label15 = Caption("会员查找"), panel22 = Row(600, ck_base_seach_paycode = Check("按付款码查会员"), ck_base_only_seach_cz = Check("只查储值会员")),
                label16 = Caption("菜品"), panel23 = Row(600, ck_base_cp_autosearch = Check("菜品自动查找"), ck_cp_showchiledsp = Check("显示子商品")),
                label17 = Caption("商品"), panel24 = Row(600, ck_base_spgiveinfo = Check("显示赠品信息"), ck_wmsp_nozk = Check("外卖商品不打折")),
                label29 = Caption("储值卡"), panel26 = Row(600, ck_pos_notallow_czfuje = Check("不允许储值负金额"), ck_is_czknoje_auto_cash = Check("储值卡无余额转现金")),
                label31 = Caption("改价与退款"), panel27 = Row(600, ck_handupdateprice_nozdyh = Check("手工改价不参与整单优惠"), cb_not_original_refund = Check("允许非原路退款")),
                label32 = Caption("会员支付"), panel1 = Row(600, cb_pos_nothyzf_ye = Check("会员微信余额支付可退款"), cb_pos_spinput_queryhy = Check("录入商品时查会员")),
                label21 = Caption("促销"), panel11 = Row(600, ck_realtimepromotion = Check("实时促销")),
                panel13 = Row(950, Caption("流水备份"), ck_bak = Check("开启", cb_bak_CheckedChanged)),
                panel_bak = Row(950, Caption("备份路径"), xPanel15 = Box(txt_bak_path = Input(), 300), xLabel1 = Btn("浏览", xLabel1_Click), Note("时间"), xPanel14 = Box(cb_baktime = Combo(), 100)),

                label1 = Title("语音"),
                label8 = Caption("语音播报"),
                panel5 = Row(600, ck_base_skbb = Check("收款播报"), ck_base_yybb = Check("语音播报")),
                label33 = Caption("播报方式"), panel6 = Row(600, xPanel1 = Box(cb_speechType = Combo(), 160), btn_speech_test = Btn("试播报", btn_speech_test_Click), btn_test_xiufu = Btn("修复声音", btn_test_xiufu_Click)),
                label34 = Caption("按键音"), panel7 = Row(600, ck_base_button_voice = Check("按键提示音", ck_base_button_voice_CheckedChanged)),

                label18 = Title("电子秤"),
                label35 = Caption("PLU码格式"), panel8 = Row(600, xPanel10 = Box(cb_scale_plu = Combo())),
                label40 = Caption("PLU码格式2"), panel31 = Row(600, xPanel21 = Box(cb_scale_plu2 = Combo())),
                label36 = Caption("条码标识"), panel9 = Row(600, PNL_02_01_24 = Box(txt_scale_flag = Input(), 120)),
                label37 = Caption("小数位"), panel10 = Row(600, Note("重量"), txt_scale_cz_xs = Digit(), Note("数量"), txt_scale_jj_xs = Digit(), Note("单价"), txt_scale_dj_xs = Digit(), Note("金额"), txt_scale_je_xs = Digit()),
                panel12 = Row(950, Caption("13位条码"), ck_13 = Check("13位条码TJ商品合并")),

                label30 = Title("打印"),
                panel30 = Row(950, Caption("小票小数位"), xPanel18 = Box(cb_print_xs = Combo(), 200)),
                panel_print_sl_xs = Row(950, Caption("数量小数位"), p1 = Box(txt_print_sl_xs = Digit(), 80)),
                panel_print_dj_xs = Row(950, Caption("单价小数位"), p2 = Box(txt_print_dj_xs = Digit(), 80)),
                panel_print_je_xs = Row(950, Caption("金额小数位"), p3 = Box(txt_print_je_xs = Digit(), 80)),
                panel_print_zfyh_title = Row(950, Caption("支付优惠标题"), xPanel35 = Box(txt_print_zfyh_title = Input())),
                label39 = Caption("条码标签打印机"), panel14 = Row(600, xPanel16 = Box(cb_printlable_barcode = Combo(), 300)),
                label42 = Caption("价签打印机"), panel28 = Row(600, xPanel17 = Box(cb_printlable_price = Combo(), 300)),
                label43 = Caption("标签单价小数位"), panel15 = Row(600, xPanel20 = Box(cb_label_dj_xs = Combo())),
                label45 = Caption("标签"), panel32 = Row(600, ck_base_auto_printlable = Check("结账自动打印标签", ck_base_auto_printlable_CheckedChanged), btn_base_auto_printlable_sp = Btn("选择商品", btn_base_auto_printlable_sp_Click)),
                panel29 = Row(950, Caption("价签"), ck_base_lx_auto_printlable = Check("理想打印价签"), ck_printclearlist = Check("打印后清空商品列表")),

                label41 = Title("支付参数"),
                label46 = Caption("商场编号"), panel33 = Row(600, xPanel22 = Box(txt_op_shop_id = Input())),
                label47 = Caption("设备编号"), Row(600, xPanel23 = Box(txt_op_device_id = Input())),
                flp_wxfacepay,
                flp_tsyw
            });
            // 每项（说明 + 取值）占一行
            foreach (Control control in container.Controls)
            {
                container.SetFlowBreak(control, !captions.Contains(control));
            }
            panel_bak.Visible = false;
            panel_print_zfyh_title.Visible = false;
            btn_base_auto_printlable_sp.Visible = false;
            body = new Panel { Dock = DockStyle.Fill };
            body.Controls.Add(container);

            lblTitle.Click += lblTitle_Click;
            btnGoback.Click += btnGoback_Click;
            keyboard.Click += keyboard_Click;
            lblTYSZ.DoubleClick += lblTYSZ_DoubleClick;
            label8.DoubleClick += label8_DoubleClick;
            cb_OrderAutoML.SelectedIndexChanged += cb_OrderAutoML_SelectedIndexChanged;
            cb_SpAutoML.SelectedIndexChanged += cb_SpAutoML_SelectedIndexChanged;
            cb_print_xs.SelectedIndexChanged += cb_print_xs_SelectedIndexChanged;

            Controls.Add(body);
            Controls.Add(footer);
            Controls.Add(header);
            AutoScaleMode = AutoScaleMode.None;
            BackColor = Color.White;
            ClientSize = new Size(1024, 700);
            Font = font;
            FormBorderStyle = FormBorderStyle.None;
            Name = "FrmSettingGeneral";
            Text = "通用设置";
            Load += FrmSettingGeneral_Load;
            ResumeLayout(false);
        }
    }
}
