-- 本机库的基础表：新库建立时执行一次；之后的列与表由 DbUpdateBLL 升级补上

-- 单据：td_pos_* 收银保存，转移到 td_ls_*（c 已上传，_tmp 导入）
create table td_pos_1 ( id_shop varchar(40) null, id varchar(40) not null, dh varchar(40) not null, rq varchar(40) not null, id_bill_origin varchar(40) null,
 id_lszd varchar(40) null, id_lsjb varchar(40) null, id_hy varchar(40) null, zk decimal(28, 7) null default 1, je_yhzd decimal(28, 7) null default 0,
 je_yh_mxtotal decimal(28, 7) null default 0, je_yh_total decimal(28, 7) null default 0, je_ys_mxtotal decimal(28, 7) null default 0,
 je_mxtotal decimal(28, 7) null default 0, je_ys decimal(28, 7) null default 0, je_ss decimal(28, 7) null default 0, je_zh decimal(28, 7) null default 0,
 jf_sp_mxtotal decimal(28, 7) null default 0, jf_yd_mxtotal decimal(28, 7) null default 0, id_user varchar(40) null, bz nvarchar(200) null,
 rq_create varchar(40) null, bm_djlx varchar(20) null, bm_djlx_origin varchar(20) null, flag_type int null default 0, paihao varchar(40) null,
 je_cl decimal(28, 7) null default 0, id_jbr varchar(40) null, softversion varchar(40) null,
 flag_channel varchar(40) null, rs_table int null, id_table varchar(40) null,
 constraint PK_TD_POS_1 primary key (id) );
create table td_ls_1 ( id_shop varchar(40) null, id varchar(40) not null, dh varchar(40) not null, rq varchar(40) not null, id_bill_origin varchar(40) null,
 id_lszd varchar(40) null, id_lsjb varchar(40) null, id_hy varchar(40) null, zk decimal(28, 7) null default 1, je_yhzd decimal(28, 7) null default 0,
 je_yh_mxtotal decimal(28, 7) null default 0, je_yh_total decimal(28, 7) null default 0, je_ys_mxtotal decimal(28, 7) null default 0,
 je_mxtotal decimal(28, 7) null default 0, je_ys decimal(28, 7) null default 0, je_ss decimal(28, 7) null default 0, je_zh decimal(28, 7) null default 0,
 jf_sp_mxtotal decimal(28, 7) null default 0, jf_yd_mxtotal decimal(28, 7) null default 0, id_user varchar(40) null, bz nvarchar(200) null,
 rq_create varchar(40) null, bm_djlx varchar(20) null, bm_djlx_origin varchar(20) null, flag_type int null default 0, paihao varchar(40) null,
 je_cl decimal(28, 7) null default 0, id_jbr varchar(40) null, softversion varchar(40) null,
 constraint PK_TD_LS_1 primary key (id) );
create table td_ls_1c ( id_shop varchar(40) null, id varchar(40) not null, dh varchar(40) not null, rq varchar(40) not null, id_bill_origin varchar(40) null,
 id_lszd varchar(40) null, id_lsjb varchar(40) null, id_hy varchar(40) null, zk decimal(28, 7) null default 1, je_yhzd decimal(28, 7) null default 0,
 je_yh_mxtotal decimal(28, 7) null default 0, je_yh_total decimal(28, 7) null default 0, je_ys_mxtotal decimal(28, 7) null default 0,
 je_mxtotal decimal(28, 7) null default 0, je_ys decimal(28, 7) null default 0, je_ss decimal(28, 7) null default 0, je_zh decimal(28, 7) null default 0,
 jf_sp_mxtotal decimal(28, 7) null default 0, jf_yd_mxtotal decimal(28, 7) null default 0, id_user varchar(40) null, bz nvarchar(200) null,
 rq_create varchar(40) null, bm_djlx varchar(20) null, bm_djlx_origin varchar(20) null, flag_type int null default 0, paihao varchar(40) null,
 je_cl decimal(28, 7) null default 0, id_jbr varchar(40) null, softversion varchar(40) null,
 constraint PK_TD_LS_1C primary key (id) );
create table td_ls_1_tmp ( id_shop varchar(40) null, id varchar(40) not null, dh varchar(40) not null, rq varchar(40) not null, id_bill_origin varchar(40) null,
 id_lszd varchar(40) null, id_lsjb varchar(40) null, id_hy varchar(40) null, zk decimal(28, 7) null default 1, je_yhzd decimal(28, 7) null default 0,
 je_yh_mxtotal decimal(28, 7) null default 0, je_yh_total decimal(28, 7) null default 0, je_ys_mxtotal decimal(28, 7) null default 0,
 je_mxtotal decimal(28, 7) null default 0, je_ys decimal(28, 7) null default 0, je_ss decimal(28, 7) null default 0, je_zh decimal(28, 7) null default 0,
 jf_sp_mxtotal decimal(28, 7) null default 0, jf_yd_mxtotal decimal(28, 7) null default 0, id_user varchar(40) null, bz nvarchar(200) null,
 rq_create varchar(40) null, bm_djlx varchar(20) null, bm_djlx_origin varchar(20) null, flag_type int null default 0, paihao varchar(40) null,
 je_cl decimal(28, 7) null default 0, id_jbr varchar(40) null, softversion varchar(40) null,
 constraint PK_TD_LS_1_TMP primary key (id) );
create table td_pos_2 ( id_shop varchar(40) null, id varchar(40) not null, id_bill varchar(40) not null, xh int not null, id_shopsp varchar(40) not null, id_sp varchar(40) null,
 sl decimal(28, 7) null default 0, dj decimal(28, 7) null default 0, dj_ls decimal(28, 7) null default 0, dj_hy decimal(28, 7) null default 0,
 zk decimal(28, 7) null default 1, je decimal(28, 7) null default 0, je_zk decimal(28, 7) null default 0, je_yh decimal(28, 7) null default 0,
 je_yh_total decimal(28, 7) null default 0, je_yh_fp decimal(28, 7) null default 0, je_ys decimal(28, 7) null default 0,
 jf_sp decimal(28, 7) null default 0, jf_yd decimal(28, 7) null default 0, bz nvarchar(200) null, dw nvarchar(20) null,
 sl_cx decimal(28, 7) null default 0, id_billcx varchar(40) null, rulename_cx nvarchar(100) null, je_yh_cx decimal(28, 7) null default 0,
 sl_cx_zsz decimal(28, 7) null default 0, id_billcx_zsz varchar(40) null, je_yh_cx_zsz decimal(28, 7) null default 0, rulename_cx_zsz nvarchar(100) null,
 dj_tj decimal(28, 7) null default 0, id_timecard varchar(40) null, rq_create varchar(40) null,
 constraint PK_TD_POS_2 primary key (id) );
create table td_ls_2 ( id_shop varchar(40) null, id varchar(40) not null, id_bill varchar(40) not null, xh int not null, id_shopsp varchar(40) not null, id_sp varchar(40) null,
 sl decimal(28, 7) null default 0, dj decimal(28, 7) null default 0, dj_ls decimal(28, 7) null default 0, dj_hy decimal(28, 7) null default 0,
 zk decimal(28, 7) null default 1, je decimal(28, 7) null default 0, je_zk decimal(28, 7) null default 0, je_yh decimal(28, 7) null default 0,
 je_yh_total decimal(28, 7) null default 0, je_yh_fp decimal(28, 7) null default 0, je_ys decimal(28, 7) null default 0,
 jf_sp decimal(28, 7) null default 0, jf_yd decimal(28, 7) null default 0, bz nvarchar(200) null, dw nvarchar(20) null,
 sl_cx decimal(28, 7) null default 0, id_billcx varchar(40) null, rulename_cx nvarchar(100) null, je_yh_cx decimal(28, 7) null default 0,
 sl_cx_zsz decimal(28, 7) null default 0, id_billcx_zsz varchar(40) null, je_yh_cx_zsz decimal(28, 7) null default 0, rulename_cx_zsz nvarchar(100) null,
 dj_tj decimal(28, 7) null default 0, id_timecard varchar(40) null, rq_create varchar(40) null,
 constraint PK_TD_LS_2 primary key (id) );
create table td_ls_2c ( id_shop varchar(40) null, id varchar(40) not null, id_bill varchar(40) not null, xh int not null, id_shopsp varchar(40) not null, id_sp varchar(40) null,
 sl decimal(28, 7) null default 0, dj decimal(28, 7) null default 0, dj_ls decimal(28, 7) null default 0, dj_hy decimal(28, 7) null default 0,
 zk decimal(28, 7) null default 1, je decimal(28, 7) null default 0, je_zk decimal(28, 7) null default 0, je_yh decimal(28, 7) null default 0,
 je_yh_total decimal(28, 7) null default 0, je_yh_fp decimal(28, 7) null default 0, je_ys decimal(28, 7) null default 0,
 jf_sp decimal(28, 7) null default 0, jf_yd decimal(28, 7) null default 0, bz nvarchar(200) null, dw nvarchar(20) null,
 sl_cx decimal(28, 7) null default 0, id_billcx varchar(40) null, rulename_cx nvarchar(100) null, je_yh_cx decimal(28, 7) null default 0,
 sl_cx_zsz decimal(28, 7) null default 0, id_billcx_zsz varchar(40) null, je_yh_cx_zsz decimal(28, 7) null default 0, rulename_cx_zsz nvarchar(100) null,
 dj_tj decimal(28, 7) null default 0, id_timecard varchar(40) null, rq_create varchar(40) null,
 constraint PK_TD_LS_2C primary key (id) );
create table td_ls_2_tmp ( id_shop varchar(40) null, id varchar(40) not null, id_bill varchar(40) not null, xh int not null, id_shopsp varchar(40) not null, id_sp varchar(40) null,
 sl decimal(28, 7) null default 0, dj decimal(28, 7) null default 0, dj_ls decimal(28, 7) null default 0, dj_hy decimal(28, 7) null default 0,
 zk decimal(28, 7) null default 1, je decimal(28, 7) null default 0, je_zk decimal(28, 7) null default 0, je_yh decimal(28, 7) null default 0,
 je_yh_total decimal(28, 7) null default 0, je_yh_fp decimal(28, 7) null default 0, je_ys decimal(28, 7) null default 0,
 jf_sp decimal(28, 7) null default 0, jf_yd decimal(28, 7) null default 0, bz nvarchar(200) null, dw nvarchar(20) null,
 sl_cx decimal(28, 7) null default 0, id_billcx varchar(40) null, rulename_cx nvarchar(100) null, je_yh_cx decimal(28, 7) null default 0,
 sl_cx_zsz decimal(28, 7) null default 0, id_billcx_zsz varchar(40) null, je_yh_cx_zsz decimal(28, 7) null default 0, rulename_cx_zsz nvarchar(100) null,
 dj_tj decimal(28, 7) null default 0, id_timecard varchar(40) null, rq_create varchar(40) null,
 constraint PK_TD_LS_2_TMP primary key (id) );
create table td_pos_sk ( id_shop varchar(40) null, id varchar(40) not null, id_bill varchar(40) not null, xh int not null, id_pay varchar(40) not null,
 je decimal(28, 7) null default 0, flag_sk tinyint null, id_hy varchar(40) null, membercard varchar(40) null, je_ye decimal(28, 7) null default 0,
 dh_pay varchar(60) null, id_yhq varchar(40) null, bm_yhq varchar(40) null, rq_create varchar(40) null,
 constraint PK_TD_POS_SK primary key (id) );
create table td_ls_sk ( id_shop varchar(40) null, id varchar(40) not null, id_bill varchar(40) not null, xh int not null, id_pay varchar(40) not null,
 je decimal(28, 7) null default 0, flag_sk tinyint null, id_hy varchar(40) null, membercard varchar(40) null, je_ye decimal(28, 7) null default 0,
 dh_pay varchar(60) null, id_yhq varchar(40) null, bm_yhq varchar(40) null, rq_create varchar(40) null,
 constraint PK_TD_LS_SK primary key (id) );
create table td_ls_skc ( id_shop varchar(40) null, id varchar(40) not null, id_bill varchar(40) not null, xh int not null, id_pay varchar(40) not null,
 je decimal(28, 7) null default 0, flag_sk tinyint null, id_hy varchar(40) null, membercard varchar(40) null, je_ye decimal(28, 7) null default 0,
 dh_pay varchar(60) null, id_yhq varchar(40) null, bm_yhq varchar(40) null, rq_create varchar(40) null,
 constraint PK_TD_LS_SKC primary key (id) );
-- 挂单明细
create table td_ls_gd_2 ( id varchar(40) not null, id_bill varchar(40) not null, xh int not null, id_shopsp varchar(40) not null, id_sp varchar(40) null,
 sl decimal(28, 7) null default 0, dj decimal(28, 7) null default 0, je decimal(28, 7) null default 0, bz nvarchar(200) null, rq_create varchar(40) null,
 constraint PK_TD_LS_GD_2 primary key (id) );
-- 已保存未转入零售表的单据
create table ts_exception ( id varchar(40) not null, id_bill varchar(40) not null, dh varchar(40) null, dh_trade_no varchar(60) null, bz nvarchar(200) null,
 flag_solved int null default 0, flag_type int null default 0, rq_create datetime null,
 constraint PK_TS_EXCEPTION primary key (id) );

-- 本机参数、快捷键、下载表登记、打印模板
create table ts_local ( bm varchar(60) not null, value nvarchar(2000) null, constraint PK_TS_LOCAL primary key (bm) );
create table ts_key ( id varchar(40) not null, mc nvarchar(40) null, funcname varchar(40) null, key_name varchar(40) null, sort_id int null,
 constraint PK_TS_KEY primary key (id) );
create table ts_project_receive ( table_name varchar(60) not null, table_mc nvarchar(60) null, ex_sql nvarchar(2000) null, im_column nvarchar(2000) null,
 im_from varchar(60) null, im_filter nvarchar(500) null, link_table varchar(60) null, update_table varchar(60) null, sort_id int null,
 constraint PK_TS_PROJECT_RECEIVE primary key (table_name) );
create table ts_print_template ( id varchar(40) not null, name nvarchar(60) null, printtype varchar(40) null, id_kind int null default 0,
 Style varchar(10) null, PrintName nvarchar(200) null, Size int null default 58, Count int null default 1, Sleep int null default 0, Blank int null default 0,
 Attribute text null, Param nvarchar(100) null, flag_online int null default 0, id_online varchar(40) null,
 constraint PK_TS_PRINT_TEMPLATE primary key (id) );
-- 打印配置（100 结账单，400 标签；DbUpdateBLL 同样建此表并补 100、500）与标签格式（尺寸以 1/100 英寸计）
create table ts_print_config( id varchar(40) NOT NULL, name nvarchar(40), printername nvarchar(40), printtype int, printstyle int,
 templatetype int, id_spfl nvarchar(400), id_template varchar(40), sort_id int, flag_delete tinyint, rq_create datetime,flag_stop int ,print_count int ,size int ,style varchar(40),port varchar(40),Param varchar(40),nalst bigint );
create table ts_labelformat ( id varchar(40) not null, name nvarchar(60) null, Width varchar(20) null, Height varchar(20) null,
 Left_margin varchar(20) null, Right_margin varchar(20) null, Top_margin varchar(20) null, Bottom_margin varchar(20) null,
 Column_num varchar(20) null, Row_num varchar(20) null, Column_spacing varchar(20) null, Row_spacing varchar(20) null, UnitConvert varchar(20) null,
 Designfile text null, constraint PK_TS_LABELFORMAT primary key (id) );
-- 模板：PrintName 为驱动打印的打印机（空为未设置），Style "0" 不打印、"1" 驱动打印、"2" 无驱打印（端口在 Param）
insert into ts_print_template (id, name, printtype, id_kind, Style, PrintName, Attribute) values
 ('100', '结账单', '100', 1, '1', '', '[{"Text":"前台售货系统","Field":"head_title","FontSize":16,"Bold":false,"textalign":"1","Visible":true,"Data":"head"},{"Text":"单号: 10002502136199","Field":"head_dh","FontSize":9,"Bold":false,"textalign":"0","Visible":true,"Data":"head"},{"Text":"收银员: 张三","Field":"head_mc_jbr","FontSize":9,"Bold":false,"textalign":"0","Visible":true,"Data":"head"},{"Text":"时间: 2020-10-31 13:35:21","Field":"head_rq","FontSize":9,"Bold":false,"textalign":"0","Visible":true,"Data":"head"},{"Text":"会员姓名: 李三四","Field":"head_hy_mc","FontSize":9,"Bold":false,"textalign":"0","Visible":true,"Data":"head"},{"Text":"会员手机: 15688888888","Field":"head_hy_phone","FontSize":9,"Bold":false,"textalign":"0","Visible":true,"Data":"head"},{"Text":"整单备注:无","Field":"head_bz","FontSize":9,"Bold":false,"textalign":"0","Visible":true,"Data":"head"},{"Text":"------","Field":"","FontSize":9,"Bold":false,"textalign":"0","Visible":true,"Data":"head"},{"Text":"品名","Field":"detail_mc","FontSize":9,"Bold":false,"textalign":"0","Visible":true,"Data":"detail"},{"Text":"数量","Field":"detail_sl","FontSize":9,"Bold":false,"textalign":"0","Visible":true,"Data":"detail"},{"Text":"单价","Field":"detail_dj","FontSize":9,"Bold":false,"textalign":"0","Visible":true,"Data":"detail"},{"Text":"金额","Field":"detail_je","FontSize":9,"Bold":false,"textalign":"0","Visible":true,"Data":"detail"},{"Text":"------","Field":"","FontSize":9,"Bold":false,"textalign":"0","Visible":true,"Data":"detail"},{"Text":"臻浓牛奶","Field":"detail_mc1","FontSize":9,"Bold":false,"textalign":"0","Visible":true,"Data":"detail"},{"Text":"1","Field":"detail_sl1","FontSize":9,"Bold":false,"textalign":"0","Visible":true,"Data":"detail"},{"Text":"49.9","Field":"detail_dj1","FontSize":9,"Bold":false,"textalign":"0","Visible":true,"Data":"detail"},{"Text":"49.9","Field":"detail_je1","FontSize":9,"Bold":false,"textalign":"0","Visible":true,"Data":"detail"},{"Text":"------","Field":"","FontSize":9,"Bold":false,"textalign":"0","Visible":true,"Data":"detail"},{"Text":"您已享受(品类满减)促销","Field":"total_cx","FontSize":9,"Bold":false,"textalign":"0","Visible":true,"Data":"total"},{"Text":"优惠金额: 2.00","Field":"total_cx","FontSize":9,"Bold":false,"textalign":"0","Visible":true,"Data":"total"},{"Text":"------","Field":"","FontSize":9,"Bold":false,"textalign":"0","Visible":true,"Data":"total"},{"Text":"整单优惠: 2.00","Field":"total_yh","FontSize":9,"Bold":false,"textalign":"0","Visible":true,"Data":"total"},{"Text":"原零售价总额: 58.90","Field":"total_old_je","FontSize":9,"Bold":false,"textalign":"0","Visible":true,"Data":"total"},{"Text":"件数: 2","Field":"total_sl","FontSize":9,"Bold":false,"textalign":"0","Visible":true,"Data":"total"},{"Text":"应收: 56.90","Field":"total_ys","FontSize":9,"Bold":false,"textalign":"0","Visible":true,"Data":"total"},{"Text":"现金: 100.00","Field":"total_pay","FontSize":9,"Bold":false,"textalign":"0","Visible":true,"Data":"total"},{"Text":"找零: 43.10","Field":"total_pay","FontSize":9,"Bold":false,"textalign":"0","Visible":true,"Data":"total"},{"Text":"储值卡余额: 100.00","Field":"total_czkye","FontSize":9,"Bold":false,"textalign":"0","Visible":true,"Data":"total"},{"Text":"------","Field":"","FontSize":9,"Bold":false,"textalign":"0","Visible":true,"Data":"total"},{"Text":"本单积分: 128.00","Field":"foot_jf","FontSize":9,"Bold":false,"textalign":"0","Visible":true,"Data":"foot"},{"Text":"总积分: 821.39","Field":"foot_jf_total","FontSize":9,"Bold":false,"textalign":"0","Visible":true,"Data":"foot"},{"Text":"谢谢惠顾!","Field":"foot_title","FontSize":9,"Bold":false,"textalign":"0","Visible":true,"Data":"foot"}]'),
 ('300', '外卖单', '300', 0, '1', '', '[{"Field":"head","Text":"外卖单","FontSize":16,"textalign":"1"},{"Field":"head1","Text":"门店","FontSize":12,"textalign":"1"},{"Field":"paihao"},{"Field":"flag_type"},{"Field":"dh"},{"Field":"mc_jbr"},{"Field":"rq"},{"Field":"hy"},{"Field":"head_bz"},{"Field":"body_bz"},{"Field":"hy_czkye"},{"Field":"foot1","Text":"谢谢惠顾","FontSize":9,"textalign":"1"}]');
insert into ts_print_template (id, name, printtype, Style, PrintName) values
 ('201', '会员开卡', '201', '1', ''), ('202', '会员储值小票', '202', '1', ''), ('203', '会员储值补打', '203', '1', ''), ('204', '会员赠送', '204', '1', ''),
 ('205', '会员次卡续费', '205', '1', ''), ('206', '会员退次卡凭证', '206', '1', ''), ('207', '会员积分调整单', '207', '1', ''), ('208', '寄存单', '208', '1', '');
insert into ts_labelformat values ('1', '40x30', '157', '118', '0', '0', '0', '0', '1', '1', '0', '0', '1', '[{"LabelField":"mc","LabelName":"品名","X":4,"Y":2,"Width":150,"Height":30,"FontFamily":"宋体","FontSize":12,"FontStyle":"1","TextAlign":1},{"LabelField":"","LabelName":"售价","X":4,"Y":28,"Width":40,"Height":30,"FontFamily":"宋体","FontSize":12,"TextAlign":1},{"LabelField":"dj_ls","LabelName":"售价","X":40,"Y":28,"Width":114,"Height":30,"FontFamily":"宋体","FontSize":14,"FontStyle":"1","TextAlign":1},{"LabelField":"barcode","LabelName":"条码","X":4,"Y":62,"Width":150,"Height":50,"BarcodeFormat":0}]');
insert into ts_print_config (id, name, printername, id_template, print_count, style) values ('400', '标签', '', '1', 1, '1');

-- 资料（总部下载到 _tmp 后导入）
create table tb_pay ( id varchar(40) not null, bm varchar(40) null, mc nvarchar(40) null, flag_type int null, sort_id int null,
 constraint PK_TB_PAY primary key (id) );
create table tb_pay_tmp ( id varchar(40) not null, bm varchar(40) null, mc nvarchar(40) null, flag_type int null, sort_id int null,
 constraint PK_TB_PAY_TMP primary key (id) );
create table tb_pay_config ( id varchar(40) not null, flag_type int null, parmcode varchar(60) null, parmvalue nvarchar(200) null,
 constraint PK_TB_PAY_CONFIG primary key (id) );
create table tb_shop ( id varchar(40) not null, mc nvarchar(60) null, bm varchar(40) null, address nvarchar(200) null, bz nvarchar(200) null,
 constraint PK_TB_SHOP primary key (id) );
create table tb_shop_tmp ( id varchar(40) not null, mc nvarchar(60) null, bm varchar(40) null, address nvarchar(200) null, bz nvarchar(200) null,
 constraint PK_TB_SHOP_TMP primary key (id) );
create table ts_lszd ( id varchar(40) not null, mc nvarchar(60) null,
 constraint PK_TS_LSZD primary key (id) );
create table ts_lszd_tmp ( id varchar(40) not null, mc nvarchar(60) null,
 constraint PK_TS_LSZD_TMP primary key (id) );
create table tb_user ( id varchar(40) not null, code varchar(40) null, name nvarchar(40) null, pwd varchar(40) null,
 constraint PK_TB_USER primary key (id) );
-- 新库的默认收银员（程序按 appSettings 的 User 登录，见 README）
insert into tb_user (id, code, name, pwd) values ('1', '001', '管理员', '123');
create table tb_user_tmp ( id varchar(40) not null, code varchar(40) null, name nvarchar(40) null, pwd varchar(40) null,
 constraint PK_TB_USER_TMP primary key (id) );
create table tb_spfl ( id varchar(40) not null, bm varchar(40) null, mc nvarchar(60) null,
 constraint PK_TB_SPFL primary key (id) );
create table tb_spfl_tmp ( id varchar(40) not null, bm varchar(40) null, mc nvarchar(60) null,
 constraint PK_TB_SPFL_TMP primary key (id) );
create table tb_shopsp ( id varchar(40) not null, id_shop varchar(40) null, id_sp varchar(40) null, id_spfl varchar(40) null, bm varchar(40) null,
 barcode varchar(40) null, mc nvarchar(100) null, zjm varchar(40) null, dw nvarchar(20) null, gg nvarchar(40) null, cd nvarchar(40) null,
 dj_ls decimal(28, 7) null default 0, flag_czfs int null default 0, sl_kc decimal(28, 7) null default 0,
 dj_hy decimal(28, 7) null default 0, dj_hy2 decimal(28, 7) null default 0, dj_hy3 decimal(28, 7) null default 0,
 constraint PK_TB_SHOPSP primary key (id) );
create table tb_shopsp_tmp ( id varchar(40) not null, id_shop varchar(40) null, id_sp varchar(40) null, id_spfl varchar(40) null, bm varchar(40) null,
 barcode varchar(40) null, mc nvarchar(100) null, zjm varchar(40) null, dw nvarchar(20) null, gg nvarchar(40) null, cd nvarchar(40) null,
 dj_ls decimal(28, 7) null default 0, flag_czfs int null default 0, sl_kc decimal(28, 7) null default 0,
 dj_hy decimal(28, 7) null default 0, dj_hy2 decimal(28, 7) null default 0, dj_hy3 decimal(28, 7) null default 0,
 constraint PK_TB_SHOPSP_TMP primary key (id) );
create table tb_promote ( id varchar(40) not null, id_bill varchar(40) null, dh varchar(40) null, rule_name varchar(100) null, style varchar(30) null,
 preferential varchar(20) null, id_object varchar(40) null, result_1 decimal(18, 4) null, day_b varchar(30) null, day_e varchar(30) null,
 flag_stop int null default 0, flag_delete int null default 0, id_create varchar(40) null, rq_create varchar(30) null,
 constraint PK_TB_PROMOTE primary key (id) );
create table tb_promote_tmp ( id varchar(40) not null, id_bill varchar(40) null, dh varchar(40) null, rule_name varchar(100) null, style varchar(30) null,
 preferential varchar(20) null, id_object varchar(40) null, result_1 decimal(18, 4) null, day_b varchar(30) null, day_e varchar(30) null,
 flag_stop int null default 0, flag_delete int null default 0, id_create varchar(40) null, rq_create varchar(30) null,
 constraint PK_TB_PROMOTE_TMP primary key (id) );
create table tb_promote_shop ( id_bill varchar(40) null, id_shop varchar(40) null );
create table tb_hyfl ( id varchar(40) not null, mc nvarchar(40) null,
 constraint PK_TB_HYFL primary key (id) );
create table tb_hyfl_tmp ( id varchar(40) not null, mc nvarchar(40) null,
 constraint PK_TB_HYFL_TMP primary key (id) );
create table tb_hy ( id varchar(40) not null, id_shop varchar(40) null, id_hyfl varchar(40) null, membercard varchar(40) null, name nvarchar(40) null, phone varchar(20) null,
 zk decimal(28, 7) null default 1, flag_yhlx int null default 0,
 constraint PK_TB_HY primary key (id) );
create table tb_hy_tmp ( id varchar(40) not null, id_shop varchar(40) null, id_hyfl varchar(40) null, membercard varchar(40) null, name nvarchar(40) null, phone varchar(20) null,
 zk decimal(28, 7) null default 1, flag_yhlx int null default 0,
 constraint PK_TB_HY_TMP primary key (id) );
create table tb_hy_jfrule ( id varchar(40) not null, id_hyfl varchar(40) null, je decimal(28, 7) null default 0,
 constraint PK_TB_HY_JFRULE primary key (id) );
create table tb_hy_jfrule_tmp ( id varchar(40) not null, id_hyfl varchar(40) null, je decimal(28, 7) null default 0,
 constraint PK_TB_HY_JFRULE_TMP primary key (id) );
create table tb_hy_timecard ( id varchar(40) not null, mc varchar(40) null, sort_id int null, id_sp varchar(40) null, dj_xs decimal(28, 7), times int null,
 flag_use tinyint null, use_ts int null, day_b varchar(30) null, day_e varchar(30) null, rq_create varchar(30) null, flag_delete tinyint null, nlast bigint,
 constraint PK_TB_HY_TIMECARD primary key (id) );
create table tb_hy_timecard_tmp ( id varchar(40) not null, mc varchar(40) null, sort_id int null, id_sp varchar(40) null, dj_xs decimal(28, 7), times int null,
 flag_use tinyint null, use_ts int null, day_b varchar(30) null, day_e varchar(30) null, rq_create varchar(30) null, flag_delete tinyint null, nlast bigint,
 constraint PK_TB_HY_TIMECARD_TMP primary key (id) );

-- 下载登记：标题栏“下载数据”把总部发来的各表资料写入 im_from，再按 im_filter 替换 update_table 的同一行
insert into ts_project_receive (table_name, table_mc, im_column, im_from, im_filter, update_table, sort_id) values
 ('tb_pay', '支付方式', '*', 'tb_pay_tmp', 'tb_pay.id=tb_pay_tmp.id', 'tb_pay', 10),
 ('tb_shop', '门店', '*', 'tb_shop_tmp', 'tb_shop.id=tb_shop_tmp.id', 'tb_shop', 20),
 ('tb_user', '用户', '*', 'tb_user_tmp', 'tb_user.id=tb_user_tmp.id', 'tb_user', 30),
 ('tb_spfl', '商品分类', '*', 'tb_spfl_tmp', 'tb_spfl.id=tb_spfl_tmp.id', 'tb_spfl', 40),
 ('tb_shopsp', '商品', '*', 'tb_shopsp_tmp', 'tb_shopsp.id=tb_shopsp_tmp.id', 'tb_shopsp', 50),
 ('tb_promote', '促销', '*', 'tb_promote_tmp', 'tb_promote.id=tb_promote_tmp.id', 'tb_promote', 60),
 ('tb_hyfl', '会员类别', '*', 'tb_hyfl_tmp', 'tb_hyfl.id=tb_hyfl_tmp.id', 'tb_hyfl', 70),
 ('tb_hy', '会员', '*', 'tb_hy_tmp', 'tb_hy.id=tb_hy_tmp.id', 'tb_hy', 80),
 ('tb_hy_jfrule', '会员积分规则', '*', 'tb_hy_jfrule_tmp', 'tb_hy_jfrule.id=tb_hy_jfrule_tmp.id', 'tb_hy_jfrule', 90),
 ('tb_hy_timecard', '次卡', '*', 'tb_hy_timecard_tmp', 'tb_hy_timecard.id=tb_hy_timecard_tmp.id', 'tb_hy_timecard', 100);

-- 本机收到的线上订单，接单时转成零售单（SaveBillBLL.SaveOnline）
create table td_ls_dd_1 ( id varchar(40) not null, dh varchar(40) not null, rq varchar(40) not null, bm_djlx varchar(20) null, flag_type int null default 0,
 id_hy varchar(40) null, id_jbr varchar(40) null, je_mxtotal decimal(28, 7) null default 0, je_ys decimal(28, 7) null default 0, je_yh decimal(28, 7) null default 0,
 je_pay decimal(28, 7) null default 0, je_fy_ps decimal(28, 7) null default 0, bz nvarchar(500) null default '',
 constraint PK_TD_LS_DD_1 primary key (id) );
create table td_ls_dd_2 ( id varchar(40) not null, id_bill varchar(40) not null, xh int null, id_shopsp varchar(40) null default '', id_sp varchar(40) null, dw nvarchar(20) null,
 sl decimal(28, 7) null default 0, dj decimal(28, 7) null default 0, zk decimal(28, 7) null default 1, je decimal(28, 7) null default 0, je_yh_fp decimal(28, 7) null default 0,
 sl_cx decimal(28, 7) null default 0, id_billcx varchar(40) null, rulename_cx nvarchar(100) null, je_yh_cx decimal(28, 7) null default 0,
 sl_cx_zsz decimal(28, 7) null default 0, id_billcx_zsz varchar(40) null, je_yh_cx_zsz decimal(28, 7) null default 0, rulename_cx_zsz nvarchar(100) null, bz nvarchar(200) null,
 constraint PK_TD_LS_DD_2 primary key (id) );

-- 用户功能权限：bm_function 为 BmFunction 的名称，flag_grant 1 有权、2 需主管授权；无行即无权。新库的管理员有全部报表权限
create table tb_user_grant ( id_user varchar(40) not null, bm_function varchar(40) not null, flag_grant int null default 1,
 constraint PK_TB_USER_GRANT primary key (id_user, bm_function) );
insert into tb_user_grant (id_user, bm_function) values ('1', 'BBLSHZ'), ('1', 'BBLSMX'), ('1', 'BBSYBB'), ('1', 'BBLSD'), ('1', 'YSRB'),
 ('1', 'BBSPKCCX'), ('1', 'BBDQCXXX'), ('1', 'BBJBBB'), ('1', 'BBHYCZCX'), ('1', 'GNYK_BBGL_BBLSHZ');
-- 进价（毛利报表的成本）
alter table tb_shopsp add dj_jh decimal(28, 7) null default 0;
alter table tb_shopsp_tmp add dj_jh decimal(28, 7) null default 0;
