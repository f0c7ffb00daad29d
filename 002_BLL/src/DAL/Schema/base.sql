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
create table ts_print_template ( id varchar(40) not null, name nvarchar(60) null,
 constraint PK_TS_PRINT_TEMPLATE primary key (id) );

-- 资料（总部下载到 _tmp 后导入）
create table tb_pay ( id varchar(40) not null, mc nvarchar(40) null, flag_type int null, sort_id int null,
 constraint PK_TB_PAY primary key (id) );
create table tb_pay_tmp ( id varchar(40) not null, mc nvarchar(40) null, flag_type int null, sort_id int null,
 constraint PK_TB_PAY_TMP primary key (id) );
create table tb_pay_config ( id varchar(40) not null, flag_type int null, parmcode varchar(60) null, parmvalue nvarchar(200) null,
 constraint PK_TB_PAY_CONFIG primary key (id) );
create table tb_shop ( id varchar(40) not null, mc nvarchar(60) null,
 constraint PK_TB_SHOP primary key (id) );
create table tb_shop_tmp ( id varchar(40) not null, mc nvarchar(60) null,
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
 constraint PK_TB_SHOPSP primary key (id) );
create table tb_shopsp_tmp ( id varchar(40) not null, id_shop varchar(40) null, id_sp varchar(40) null, id_spfl varchar(40) null, bm varchar(40) null,
 barcode varchar(40) null, mc nvarchar(100) null, zjm varchar(40) null, dw nvarchar(20) null, gg nvarchar(40) null, cd nvarchar(40) null,
 dj_ls decimal(28, 7) null default 0, flag_czfs int null default 0, sl_kc decimal(28, 7) null default 0,
 constraint PK_TB_SHOPSP_TMP primary key (id) );
create table tb_promote ( id varchar(40) not null, style varchar(30) null, id_object varchar(40) null,
 constraint PK_TB_PROMOTE primary key (id) );
create table tb_promote_tmp ( id varchar(40) not null, style varchar(30) null, id_object varchar(40) null,
 constraint PK_TB_PROMOTE_TMP primary key (id) );
create table tb_hyfl ( id varchar(40) not null, mc nvarchar(40) null,
 constraint PK_TB_HYFL primary key (id) );
create table tb_hyfl_tmp ( id varchar(40) not null, mc nvarchar(40) null,
 constraint PK_TB_HYFL_TMP primary key (id) );
create table tb_hy ( id varchar(40) not null, id_shop varchar(40) null, id_hyfl varchar(40) null, membercard varchar(40) null, name nvarchar(40) null, phone varchar(20) null,
 constraint PK_TB_HY primary key (id) );
create table tb_hy_tmp ( id varchar(40) not null, id_shop varchar(40) null, id_hyfl varchar(40) null, membercard varchar(40) null, name nvarchar(40) null, phone varchar(20) null,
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
