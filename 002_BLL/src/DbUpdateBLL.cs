/*
 * Brings the local SQLite databases up to the table layout and seed rows the rest of the program
 * reads, using a long run of guarded DDL and insert statements. Update runs four Transaction
 * blocks in a fixed order, each aimed at a different target: FlagDbType.S first, then
 * BaseBLL.dbType, then FlagDbType.Y, and last FlagDbType.A, all with ReadCommitted isolation.
 * Inside a block, most steps first query sqlite_master or a configuration table and change
 * something only when that query finds nothing, so a second call on an upgraded database changes
 * very little. Any exception that leaves a block is caught once at the bottom, logged and not
 * rethrown, so the blocks after it do not run during that call.
 */
using DAL;
using System;
using System.Data;
using System.Linq;
using Utility;
namespace BLL
{
    /// <summary>
    /// Declares no fields of its own. All connection and transaction handling comes from the
    /// inherited Transaction method, which takes a callback receiving (conn, tran), a database
    /// selector and an isolation level. Every step below runs inside one of those callbacks.
    /// </summary>
    public class DbUpdateBLL:BaseBLL
    {
        /// <summary>
        /// 备份表不一样
        /// </summary>
        public void Update()
        {
            // One try wraps all four blocks, so their order matters. If the S block throws, the
            // shared, Y and A blocks never run during this call, and their steps wait for the next
            // call to Update. Because nearly every step checks before it changes anything, a later
            // call skips the steps whose result is already in place and carries on from there.
            try
            {
                #region 同步专用升级函数
                // The S block works on the database picked by FlagDbType.S. The callback only uses
                // conn for Execute and ExecuteScalar and never passes tran on. Its steps add sales
                // and shift tables, widen existing sales tables with new columns, and add one
                // index.
                Transaction((conn, tran) =>
               {

                   // create table if not exists leaves an existing td_ls_jb_1 untouched, even when
                   // its columns differ from this text. That is why later columns are added one at
                   // a time by the ALTER steps below rather than only listed here. When an insert
                   // omits rq_create, the column takes SQLite's datetime('now','localtime'), a
                   // local-time text stamp in YYYY-MM-DD HH:MM:SS form.
                   conn.Execute(@"create table if not exists td_ls_jb_1 ( id_shop varchar(40) not null, id varchar(40) not null, rq varchar(40) not null, id_lszd varchar(40) not null, id_user varchar(40) not null, rq_firstbill varchar(40) null, rq_lastbill varchar(40) null, je_xs decimal(28, 7) null default 0, je_xsth decimal(28, 7) null default 0, bs_xs int null default 0, bs_xsth int null default 0, je_backup decimal(28, 7) null default 0, flag_jb int null, je_cz decimal(28, 7) null default 0, bs_cz int null default 0, rq_create varchar(40) null default (datetime('now', 'localtime')), je_tiemcard decimal(28, 7) null default 0, bs_timecard int null default 0, constraint PK_TD_LS_JB_1 primary key (id) )");
                   // td_ls_jb_2 keys on id alone. xh and id_pay are required but are not part of
                   // the key, so two rows may share the same id_bill and xh as long as their id
                   // values differ.
                   conn.Execute(@"create table if not exists td_ls_jb_2 ( id_shop varchar(40) null, id varchar(40) not null, id_bill varchar(40) null, xh int not null, bs int null, je decimal(28, 7) null, id_pay varchar(40) not null, flag_type int null, rq_create varchar(40) null default (datetime('now', 'localtime')), constraint PK_TD_LS_JB_2 primary key (id) )");
                   // This test is used all through Update. sqlite_master keeps the CREATE TABLE
                   // text of each table, and SQLite rewrites that text when ALTER TABLE ADD COLUMN
                   // succeeds. So a LIKE on '%je_hyuplevel%' returns 0 before the column exists
                   // and 1 after. The match is a substring match on the whole statement,
                   // case-insensitive for ASCII letters, so any other text in the definition that
                   // holds the same letters also counts as a hit.
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='td_ls_jb_1' and sql like '%je_hyuplevel%';", commandType: CommandType.Text)) == 0)
                   {
                       // The column is added without a default. Rows that existed before the ALTER
                       // read NULL in je_hyuplevel, unlike the money columns in the CREATE above,
                       // which default to 0.
                       conn.Execute("alter table td_ls_jb_1 add  je_hyuplevel decimal(28, 7);");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='td_ls_jb_1' and sql like '%je_yhtotal%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table td_ls_jb_1 add  je_yhtotal decimal(28, 7);");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='td_ls_jb_1' and sql like '%bs_hyuplevel%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table td_ls_jb_1 add  bs_hyuplevel int;");
                   }
                   // je_hx and bs_hx are checked and added separately, so a table that already has
                   // one of them only gets the other.
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='td_ls_jb_1' and sql like '%je_hx%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table td_ls_jb_1 add  je_hx decimal(28, 7);");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='td_ls_jb_1' and sql like '%bs_hx%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table td_ls_jb_1 add  bs_hx int;");
                   }
                   // je_tk and bs_tk follow the same pattern: decimal(28, 7) for the amount and
                   // int for the count, both with no default.
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='td_ls_jb_1' and sql like '%je_tk%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table td_ls_jb_1 add  je_tk decimal(28, 7);");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='td_ls_jb_1' and sql like '%bs_tk%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table td_ls_jb_1 add  bs_tk int;");
                   }
                   // td_ls_gd_2 is only altered here and is never created in this method. If the
                   // table does not exist, the count is also 0 and the ALTER raises an error.
                   // Control then jumps to the catch at the end of Update, and every later step
                   // and block is skipped.
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='td_ls_gd_2' and sql like '%json_str%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table td_ls_gd_2 add json_str nvarchar(2000);");
                   }

                   // td_ls_dd_update and td_ls_dd_updatec share one layout: an id key, a required
                   // id_bill, and the local-time rq_create default. This method only creates them
                   // and writes no rows into them.
                   conn.Execute(@"create table  if not exists td_ls_dd_update ( id varchar(40) not null, id_bill varchar(40) not null, rq_create varchar(40) null default (datetime('now', 'localtime')), constraint PK_TD_LS_DD_UPDATE primary key (id) );");
                   conn.Execute(@"create table  if not exists td_ls_dd_updatec ( id varchar(40) not null, id_bill varchar(40) not null, rq_create varchar(40) null default (datetime('now', 'localtime')), constraint PK_TD_LS_DD_UPDATEC primary key (id) );");
                   // The same column goes into td_ls_1 and td_ls_1c under separate checks, so each
                   // table is upgraded on its own. One may already hold flag_channel while the
                   // other gets it now.
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='td_ls_1' and sql like '%flag_channel%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table td_ls_1 add flag_channel varchar(40);");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='td_ls_1c' and sql like '%flag_channel%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table td_ls_1c add flag_channel varchar(40);");
                   }
                   // id_table follows the same two-table pattern as flag_channel above, each test
                   // and ALTER made independently.
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='td_ls_1' and sql like '%id_table%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table td_ls_1 add id_table varchar(40);");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='td_ls_1c' and sql like '%id_table%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table td_ls_1c add id_table varchar(40);");
                   }
                   // Writing <= 0 or == 0 gives the same result here, because a count is never
                   // negative.
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='td_ls_jb_1' and sql like '%je_cl%';", commandType: CommandType.Text)) <= 0)
                   {
                       // The statement text spans several lines, and SQLite ignores the
                       // surrounding whitespace. je_cl is declared as plain decimal with no
                       // precision and no default, so existing rows read NULL.
                       conn.Execute(@"
                                  alter table td_ls_jb_1 add je_cl  decimal;
                             ");
                   }
                   // sl_sum is added the same way as je_cl, with plain decimal and no default.
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='td_ls_jb_1' and sql like '%sl_sum%';", commandType: CommandType.Text)) <= 0)
                   {
                       conn.Execute(@"
                                  alter table td_ls_jb_1 add sl_sum  decimal;
                             ");
                   }
                   //波斯支付优惠券
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='td_pos_2' and sql like '%je_payyh_fp%';", commandType: CommandType.Text)) <= 0)
                   {
                       // je_payyh_fp goes into four tables, td_pos_2, td_ls_2, td_ls_2_tmp and
                       // td_ls_2c, each with its own test. A database where only some of them
                       // already have the column gets only the missing ones.
                       conn.Execute(" alter table td_pos_2 add je_payyh_fp decimal(28, 7) ; ");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='td_ls_2' and sql like '%je_payyh_fp%';", commandType: CommandType.Text)) <= 0)
                   {
                       conn.Execute(" alter table td_ls_2 add je_payyh_fp decimal(28, 7) ; ");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='td_ls_2_tmp' and sql like '%je_payyh_fp%';", commandType: CommandType.Text)) <= 0)
                   {
                       conn.Execute(" alter table td_ls_2_tmp add je_payyh_fp decimal(28, 7) ; ");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='td_ls_2c' and sql like '%je_payyh_fp%';", commandType: CommandType.Text)) <= 0)
                   {
                       conn.Execute(" alter table td_ls_2c add je_payyh_fp decimal(28, 7) ; ");
                   }
                   //加速
                   conn.Execute(@"CREATE INDEX  if not exists td_ls_skc_id_bill ON td_ls_skc('id_bill' ASC);");
                   //运费开发
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='td_pos_1' and sql like '%je_fy_ps%';", commandType: CommandType.Text)) <= 0)
                   {
                       // DEFAULT 0 on an added column makes every existing row read 0, and later
                       // inserts that omit the column get 0 too. So readers of je_fy_ps see 0
                       // rather than NULL on old rows.
                       conn.Execute(@" alter table td_pos_1 add  je_fy_ps decimal(28, 7) DEFAULT 0; ");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='td_ls_1' and sql like '%je_fy_ps%';", commandType: CommandType.Text)) <= 0)
                   {
                       // The same je_fy_ps column is added to td_ls_1 here and to td_ls_1c and
                       // td_ls_1_tmp next, so all three end up with a matching definition.
                       conn.Execute(@" alter table td_ls_1 add  je_fy_ps decimal(28, 7) DEFAULT 0; ");
                   }

                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='td_ls_1c' and sql like '%je_fy_ps%';", commandType: CommandType.Text)) <= 0)
                   {
                       conn.Execute(@" alter table td_ls_1c add  je_fy_ps decimal(28, 7) DEFAULT 0; ");
                   }
                   // This pattern has a space before je_fy_ps. It matches only where the stored
                   // definition has a space directly in front of the name.
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='td_ls_1_tmp' and sql like '% je_fy_ps%';", commandType: CommandType.Text)) <= 0)
                   {
                       conn.Execute(@" alter table td_ls_1_tmp add  je_fy_ps decimal(28, 7) DEFAULT 0; ");
                   }
                   // ts_exception gets is_new_version with default 0, so rows already in the table
                   // read 0 after the upgrade.
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='ts_exception' and sql like '%is_new_version%';", commandType: CommandType.Text)) <= 0)
                   {
                       conn.Execute(@" alter table ts_exception add is_new_version int DEFAULT 0; ");
                   }
                   


                   // This statement uses \r\n and \t escapes in a regular string instead of a
                   // verbatim one, and SQLite treats them as whitespace. In SQLite a primary key
                   // that is not INTEGER and is declared without NOT NULL still accepts NULL. So
                   // id here must be unique but is not required.
                   conn.Execute(" create table if not exists td_hx\r\n                                    (\r\n                                     id varchar(40),\r\n                                     dh varchar(40), \r\n                                     rq varchar(20),\r\n                                     je_sm decimal(28, 7),\r\n                                     je_hx decimal(28, 7), \r\n                                     id_lsjb varchar(40),\r\n                                     rq_create varchar(20), \r\n                                     id_user varchar(40),\r\n                                     flag_statue int,\r\n                                     id_pay varchar(40),\r\n                                     dh_pay varchar(40),\r\n                                     constraint PK_td_hx primary key(id)\r\n                                    ) ; ");
                   // td_noload_ls is the last step of the S block. Reaching it means every earlier
                   // step in this block ran without throwing.
                   conn.Execute(" create table if not exists td_noload_ls\r\n                                    (\r\n                                     id varchar(40),\r\n                                     dh varchar(40), \r\n                                     rq varchar(20),\r\n\t\t\t\t\t\t\t\t\t bz varchar(100),\r\n                                     constraint PK_td_noload_ls primary key(id)\r\n                                    ) ; ");
               }, Model.Enums.FlagDbType.S, IsolationLevel.ReadCommitted);
                #endregion
                #region 协同数据升级语句
                // The second block runs with BaseBLL.dbType instead of a fixed enum value, so that
                // static member decides at call time which database it changes. Most additions
                // here go to both a table and its _tmp twin, each with its own check. That keeps
                // the pairs in step even when one of them was upgraded earlier than the other.
                Transaction((conn, tran) =>
               {
                   //分销单支付方式是否不可退
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_pay' and sql like '%flag_notk%';", commandType: CommandType.Text)) == 0)
                   {
                       // tb_pay and tb_pay_tmp get the same five int flag columns, flag_notk,
                       // flag_cz, flag_system, flag_nojf and flag_tqx. None of them has a default,
                       // so existing rows read NULL until something writes them.
                       conn.Execute("alter table tb_pay add flag_notk int;");
                   }
                   //分销单支付方式是否抵券
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_pay' and sql like '%flag_cz%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_pay add flag_cz int;");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_pay' and sql like '%flag_system%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_pay add flag_system int;");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_pay' and sql like '%flag_nojf%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_pay add flag_nojf int;");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_pay' and sql like '%flag_tqx%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_pay add flag_tqx int;");
                   }
                   //分销单支付方式是否不可退
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_pay_tmp' and sql like '%flag_notk%';", commandType: CommandType.Text)) == 0)
                   {
                       // The _tmp twin gets the same five flags under separate checks from those
                       // on tb_pay, so the two tables are compared column by column, not as a
                       // pair.
                       conn.Execute("alter table tb_pay_tmp add flag_notk int;");
                   }
                   //分销单支付方式是否抵券
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_pay_tmp' and sql like '%flag_cz%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_pay_tmp add flag_cz int;");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_pay_tmp' and sql like '%flag_system%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_pay_tmp add flag_system int;");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_pay_tmp' and sql like '%flag_nojf%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_pay_tmp add flag_nojf int;");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_pay_tmp' and sql like '%flag_tqx%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_pay_tmp add flag_tqx int;");
                   }

                   #region 特殊权限通用表同步  

                   // tb_special_log is created with its seven original columns. The nine columns
                   // after it are added by ALTER, so a table made by an older run ends up with the
                   // same shape as a freshly created one.
                   conn.Execute(@"  create table if not exists  tb_special_log(
                                        id varchar(40) primary key not null,
	                                    id_shop varchar(40)  not null,
	                                    id_masteruser varchar(40)  not null,
	                                    id_user varchar(40)  not null,
	                                    flag_operate tinyint not null,
	                                    id_lszd varchar(40)  not null,
	                                    rq_create datetime not null
                                    )");

                   // id_bill, dh, je_ys, id_sp, sp_info, before_operation_info,
                   // after_operation_info, version_pos and source_pos are each tested and added on
                   // their own. A partly upgraded tb_special_log therefore only gets the columns
                   // it lacks.
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_special_log' and sql like '%id_bill%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_special_log add id_bill varchar(40) ;");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_special_log' and sql like '%dh%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_special_log add dh varchar(40) ;");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_special_log' and sql like '%je_ys%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_special_log add je_ys decimal(28, 7) ;");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_special_log' and sql like '%id_sp%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_special_log add id_sp varchar(40) ;");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_special_log' and sql like '%sp_info%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_special_log add sp_info varchar(200) ;");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_special_log' and sql like '%before_operation_info%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_special_log add before_operation_info varchar(200) ;");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_special_log' and sql like '%after_operation_info%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_special_log add after_operation_info varchar(200) ;");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_special_log' and sql like '%version_pos%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_special_log add version_pos varchar(40) ;");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_special_log' and sql like '%source_pos%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_special_log add source_pos varchar(40) ;");
                   }
                   // ts_parm_pos keys on id. id_masteruser and id are its only required columns,
                   // and every other column accepts NULL.
                   conn.Execute(@"create table if not exists ts_parm_pos(id_masteruser VARCHAR(40) NOT NULL, id VARCHAR(40) NOT NULL, id_shop VARCHAR(40) ,version VARCHAR(60) ,parmcode VARCHAR(30) ,parmname NVARCHAR(60) ,parmvalue VARCHAR(200) ,
	                    parmdescribe VARCHAR(50) ,flag_editstyle TINYINT, flag_type TINYINT ,flag_allowedit TINYINT, sort_id INT ,regex VARCHAR(200) ,isvisible TINYINT, flag_updatetype TINYINT ,
	                    flag_control_edit TINYINT, nlast bigint , constraint pk_ts_parm_pos primary key(id) );");
                   #endregion

                   #region 打印机配置
                   //id不填写的话默认为ts_print.id, name为ts_print.printname
                   conn.Execute(@"create table if not exists ts_print_config( id varchar(40) NOT NULL, name nvarchar(40), printername nvarchar(40), printtype int, printstyle int,
		templatetype int, id_spfl nvarchar(400), id_template varchar(40), sort_id int, flag_delete tinyint, rq_create datetime,flag_stop int ,print_count int ,size int ,style varchar(40),port varchar(40),Param varchar(40),nalst bigint ); ");

                   #endregion

                   #region 一联打印模板新增
                   // tb_pay_tmp.flag_system was already checked and, if needed, added earlier in
                   // this block. By this point the test finds the column and does nothing.
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_pay_tmp' and sql like '%flag_system%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_pay_tmp add flag_system int;");
                   }
                   // ts_print_config has no primary key, so this count check is what stops the
                   // seed row with id '100' from being inserted twice. The row gets only id, a
                   // NULL rq_create and id_template 100. Because the check looks only at id, later
                   // edits to the row are kept.
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from ts_print_config where id='100';", commandType: CommandType.Text)) <= 0)
                   {
                       conn.Execute(@"insert into ts_print_config (id,rq_create,id_template) VALUES('100',null,100);");
                   }
                   // The same rule applies to the row with id '500', whose id_template is 500.
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from ts_print_config where id='500';", commandType: CommandType.Text)) <= 0)
                   {
                       conn.Execute(@"insert into ts_print_config (id,rq_create,id_template) VALUES('500',null,500);");
                   }
                   #endregion

                   #region
                   //充值流水表
                   conn.Execute(@"create table if not exists tz_hy_czflow ( rq varchar(40) not null, id_shop varchar(40) not null, id_lsjb varchar(40) not null, id_pay varchar(40) not null, flag_pay_type tinyint null, id_hy varchar(40) not null, je decimal(28, 7) null default 0, je_zs decimal(28, 7) null default 0, bz nvarchar(200) null, id_create varchar(40) not null, rq_create varchar(40) null, constraint PK_TZ_HY_CZFLOW primary key (rq) );");
                   // tz_hy_czflow uses rq as its primary key, so two flow rows with the same rq
                   // text collide. dh and id_jbr are appended here for tables created before those
                   // columns were in the definition.
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tz_hy_czflow' and sql like '%dh%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tz_hy_czflow add dh varchar(40);");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tz_hy_czflow' and sql like '%id_jbr%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tz_hy_czflow add id_jbr varchar(40);");
                   }
                   #endregion
                   #region
                   //新增打印模板表
                   conn.Execute(@"create table if not exists [tb_print_template](
                         [id] [VARCHAR](40) NOT NULL,
                         [id_masteruser] [VARCHAR](40)  NULL,
                         [name] [NVARCHAR](40) NULL,
                         [size] [NVARCHAR](40) NULL,
                         [attribute] text NULL,
                         [design_component] text NULL,
                         [ref_id] [VARCHAR](40) NULL,
                         [style] [NVARCHAR](100) NULL,
                         [port] [NVARCHAR](100) NULL,
                         [param] [NVARCHAR](100) NULL,
                         [printname] [NVARCHAR](100) NULL,
                         [count] [INT] NULL,
                         [blank] [INT] NULL,
                         [sleep] [INT] NULL,
                         [width] [INT] NULL,
                         [height] [INT] NULL,
                         [type] [INT] NULL,
                         [rq_create] [DATETIME] NOT NULL DEFAULT (GETDATE()),
                         [flag_delete] [TINYINT] NULL DEFAULT ((0)),
                         [nlast] [bigint] NOT NULL,
                         [custom_component] [NVARCHAR](100) NULL,
                         CONSTRAINT [pk_tb_print_template] PRIMARY KEY (id));");
                   // tb_print_template_tmp mirrors tb_print_template column for column, including
                   // the NOT NULL nlast and rq_create, under its own constraint name.
                   conn.Execute(@"create table if not exists [tb_print_template_tmp](
                         [id] [VARCHAR](40) NOT NULL,
                         [id_masteruser] [VARCHAR](40)  NULL,
                         [name] [NVARCHAR](40) NULL,
                         [size] [NVARCHAR](40) NULL,
                         [attribute] text NULL,
                         [design_component] text NULL,
                         [ref_id] [VARCHAR](40) NULL,
                         [style] [NVARCHAR](100) NULL,
                         [port] [NVARCHAR](100) NULL,
                         [param] [NVARCHAR](100) NULL,
                         [printname] [NVARCHAR](100) NULL,
                         [count] [INT] NULL,
                         [blank] [INT] NULL,
                         [sleep] [INT] NULL,
                         [width] [INT] NULL,
                         [height] [INT] NULL,
                         [type] [INT] NULL,
                         [rq_create] [DATETIME] NOT NULL DEFAULT (GETDATE()),
                         [flag_delete] [TINYINT] NULL DEFAULT ((0)),
                         [nlast] [bigint] NOT NULL,
                         [custom_component] [NVARCHAR](100) NULL,
                         CONSTRAINT [pk_tb_print_template_tmp] PRIMARY KEY (id));");
                   // Adds tb_print_template to ts_project_receive once, keyed by table_name. The
                   // row names the _tmp twin in im_from and joins the two tables on id in
                   // im_filter. ex_sql keeps @table, @DataBase and @n_last as literal text and
                   // selects rows whose nlast is above @n_last. sort_id is stored as the text
                   // '400'.
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from ts_project_receive where table_name='tb_print_template';", commandType: CommandType.Text)) <= 0)
                   {
                       conn.Execute(@"INSERT INTO ts_project_receive ( table_name, table_mc, ex_sql, im_column, im_from, im_filter, link_table, update_table, sort_id ) 
                    VALUES ( 'tb_print_template', '打印模板',
                     'select @table.* from @DataBase..tb_print_template as tb_print_template where @table.nlast>@n_last', 
                     '*', 'tb_print_template_tmp', 'tb_print_template.id=tb_print_template_tmp.id', 'tb_print_template', 'tb_print_template', '400' );");
                   }
                   #endregion



                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_promote' and sql like '%bm_djlx%';", commandType: CommandType.Text)) == 0)
                   {
                       // Only tb_promote is tested, but one Execute call sends two ALTER
                       // statements, adding bm_djlx to tb_promote and tb_promote_tmp together. If
                       // tb_promote_tmp already had the column while tb_promote did not, the
                       // second ALTER would raise an error.
                       conn.Execute("alter table tb_promote add bm_djlx varchar(20);alter table tb_promote_tmp add bm_djlx varchar(20);");
                   }
                   // tb_hotshopsp keys on id, and all six of its columns are NOT NULL, so an
                   // insert must supply id_shop, id_shopsp, rq, id_user and xh as well.
                   conn.Execute(@"   create table if not exists  tb_hotshopsp (id_shop varchar(40) not null, id_shopsp varchar(40) not null, id varchar(40) not null,rq varchar(40) not null, id_user varchar(40) not null,  xh int  not null,constraint PK_TB_HOTSHOPSP primary key (id));");

                   // tb_logupload keys on id and requires id_masteruser. Its date columns are held
                   // as text, and nlast is a bigint, as in the other tables that carry it.
                   conn.Execute(@"create table if not exists tb_logupload(id	varchar(40) NOT NULL,id_masteruser  varchar(40) NOT NULL,username varchar(20), id_shop varchar(40),shop_name varchar(40),computer varchar(40)	,id_computer varchar(40),rq_begin vachar(30),rq_end	varchar(30),flag_state int,rz_lx varchar(20),flag_delete int ,rq_upload  varchar(30),rq_create varchar(30),nlast bigint,file_path varchar(200),os varchar(30),mac varchar(30),constraint pk_tb_logupload primary key(id))");

                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from ts_local where  bm='apiywservice_appkey';", commandType: CommandType.Text)) <= 0)
                   {
                       // The apiywservice_appkey entry goes into ts_local only when no row with
                       // that bm exists. A value already stored under that key is never replaced
                       // by this step.
                       conn.Execute(@"INSERT into ts_local ('bm','value') VALUES('apiywservice_appkey','YOUR_APP_KEY');");
                   }

                   // tb_dzc has no primary key and no NOT NULL column, so it accepts duplicate and
                   // empty rows. SQLite ignores the (18) in decimal(18), so the price columns
                   // still keep fractional values.
                   conn.Execute(@"create table if not exists tb_dzc (
                id nvarchar(50),
                zh nvarchar(50),
                rj nvarchar(50),
                plu nvarchar(50),
                pz nvarchar(50),
                dw nvarchar(50),
                mc nvarchar(100),
                gg nvarchar(50),
                ccj decimal(18),
                dj_ls decimal(18),
                dj_tj decimal(18),
                mc_spfl nvarchar(50),
                bm_spfl nvarchar(50),
                yxq nvarchar(50),
                cd nvarchar(50),
                bz nvarchar(200),
                flag_czfs nvarchar(50)
                )    ");

                   // tb_dzc_address stores every column as nvarchar(200) text, including ip and
                   // port. select_c and pp are added to it further down by the usual column test.
                   conn.Execute(@"create table if not exists tb_dzc_address (
                                id	nvarchar(50),
                                ch	nvarchar(200),
                                zh	nvarchar(200),
                                xingh	nvarchar(200),
                                cm	nvarchar(200),
                                ip	nvarchar(200),
                                port nvarchar(200),
                                xcrj nvarchar(200),
                                bz nvarchar(200),
                                flag_dj	nvarchar(200)
                                )");

                   // tb_hy_feature and its _tmp twin reuse the constraint name PK_TB_HOTSHOPSP
                   // from tb_hotshopsp. SQLite scopes constraint names to their own table, so the
                   // names do not clash.
                   conn.Execute(@"   
                 create table if not exists  tb_hy_feature (id_masteruser varchar(40) NOT NULL,
                 	id varchar(40)  NULL,
                 	id_hy varchar(40)  NULL,
                 	feature text  NULL,
                 	pic_path text NULL,
                 	flag_delete tinyint  NULL,
                 	rq_create datetime  NULL,
                 	id_create varchar(40) NOT NULL,
                 	rq_edit datetime NULL,
                 	id_edit varchar(40) NULL,
                 	nlast bigint  NULL,constraint PK_TB_HOTSHOPSP primary key (id))");
                   conn.Execute(@"   
                 create table if not exists  tb_hy_feature_tmp (id_masteruser varchar(40) NOT NULL,
                 	id varchar(40)  NULL,
                 	id_hy varchar(40)  NULL,
                 	feature text  NULL,
                 	pic_path text NULL,
                 	flag_delete tinyint  NULL,
                 	rq_create datetime  NULL,
                 	id_create varchar(40) NOT NULL,
                 	rq_edit datetime NULL,
                 	id_edit varchar(40) NULL,
                 	nlast bigint  NULL,constraint PK_TB_HOTSHOPSP primary key (id))");

                   // Unlike the other registrations, this row joins tb_hy_feature to its _tmp twin
                   // on id_hy rather than id. Rows are therefore matched per id_hy value. Its
                   // sort_id is the text '300'.
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from ts_project_receive where table_name='tb_hy_feature';", commandType: CommandType.Text)) <= 0)
                   {

                       conn.Execute(@" INSERT INTO ts_project_receive(table_name, table_mc, ex_sql, im_column, im_from, im_filter, link_table, update_table, sort_id)
VALUES('tb_hy_feature', '人脸库', 'select @table.* from @DataBase..tb_hy_feature as tb_hy_feature where @table.nlast>@n_last', '*', 'tb_hy_feature_tmp', 'tb_hy_feature.id_hy=tb_hy_feature_tmp.id_hy', 'tb_hy_feature', 'tb_hy_feature', '300');");
                   }

                   // flag_nosale and id_shop go into tb_hy_timecard and tb_hy_timecard_tmp, four
                   // checks in all. Neither table is created in this block, so both must already
                   // exist.
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_hy_timecard' and sql like '%flag_nosale%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_hy_timecard add flag_nosale int;");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_hy_timecard_tmp' and sql like '%flag_nosale%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_hy_timecard_tmp add flag_nosale int;");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_hy_timecard' and sql like '%id_shop%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_hy_timecard add id_shop varchar(40);");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_hy_timecard_tmp' and sql like '%id_shop%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_hy_timecard_tmp add id_shop varchar(40);");
                   }
                   // tz_hy_timecardflow has no key and every column allows NULL, so repeated
                   // inserts of the same data all stay as separate rows.
                   conn.Execute(@" create table if not exists  tz_hy_timecardflow
                        (
                        id_hy varchar (40)  NULL,
                        dh varchar (30) NULL,
                        id_lsjb  varchar (40)  NULL,
                        id_pay  varchar (40)  NULL,
                        flag_pay_type varchar (40)  NULL,
                        je  decimal (28,7)  NULL,
                        bz varchar (100)  NULL,
                        bm_djlx varchar (20)  NULL, 
                        id_timecard varchar (40)  NULL,
                        times int  NULL,
                        id_create varchar (40)  NULL,
                        rq_create datetime NULL
                        )
                         ");
                   #region key表
                   // Each ts_key check looks at funcname, but each insert uses a fixed id. The ids
                   // run from 43 to 53 with 46 not used, and sort_id steps by 10 from '400' to
                   // '500'. A funcname that is already present is left as it is, whatever id or
                   // sort_id it holds.
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from ts_key where funcname='scanpay';", commandType: CommandType.Text)) <= 0)
                   {
                       conn.Execute(@"insert into ts_key (id,	mc,	funcname,	key_name,	sort_id) VALUES('43','扫码支付','scanpay','无','400');");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from ts_key where funcname='sk_ysfpay';", commandType: CommandType.Text)) <= 0)
                   {
                       conn.Execute(@"insert into ts_key (id,	mc,	funcname,	key_name,	sort_id) VALUES('44','云闪付支付','sk_ysfpay','无','410');");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from ts_key where funcname='sk_yhqpay';", commandType: CommandType.Text)) <= 0)
                   {
                       conn.Execute(@"insert into ts_key (id,	mc,	funcname,	key_name,	sort_id) VALUES('45','优惠券','sk_yhqpay','无','420');");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from ts_key where funcname='sk_jdpay';", commandType: CommandType.Text)) <= 0)
                   {
                       conn.Execute(@"insert into ts_key (id,	mc,	funcname,	key_name,	sort_id) VALUES('47','京东支付','sk_jdpay','无','440');");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from ts_key where funcname='sk_szrmbpay';", commandType: CommandType.Text)) <= 0)
                   {
                       conn.Execute(@"insert into ts_key (id,	mc,	funcname,	key_name,	sort_id) VALUES('48','数字人民币支付','sk_szrmbpay','无','450');");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from ts_key where funcname='sk_dypay';", commandType: CommandType.Text)) <= 0)
                   {
                       conn.Execute(@"insert into ts_key (id,	mc,	funcname,	key_name,	sort_id) VALUES('49','抖音券支付','sk_dypay','无','460');");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from ts_key where funcname='sk_bestpay';", commandType: CommandType.Text)) <= 0)
                   {
                       conn.Execute(@"insert into ts_key (id,	mc,	funcname,	key_name,	sort_id) VALUES('50','翼支付','sk_bestpay','无','470');");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from ts_key where funcname='hbz';", commandType: CommandType.Text)) <= 0)
                   {
                       conn.Execute(@"insert into ts_key (id,	mc,	funcname,	key_name,	sort_id) VALUES('51','换包装','hbz','无','480');");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from ts_key where funcname='return_ls';", commandType: CommandType.Text)) <= 0)
                   {
                       conn.Execute(@"insert into ts_key (id,	mc,	funcname,	key_name,	sort_id) VALUES('52','返回收银界面','return_ls','无','490');");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from ts_key where funcname='quick_cc';", commandType: CommandType.Text)) <= 0)
                   {
                       conn.Execute(@"insert into ts_key (id,	mc,	funcname,	key_name,	sort_id) VALUES('53','快速传秤','quick_cc','无','500');");
                   }
                   #endregion
                   #region tb_shopsp增加最低零售价
                   // dj_ls_min is added to tb_shopsp and tb_shopsp_tmp with no default, so
                   // existing rows read NULL rather than 0.
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name = 'tb_shopsp' and sql like '%dj_ls_min%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_shopsp add dj_ls_min decimal(28, 7);");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name = 'tb_shopsp_tmp' and sql like '%dj_ls_min%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_shopsp_tmp add dj_ls_min decimal(28, 7);");
                   }
                   #endregion
                   #region tb_spfl增加门店调价标识符

                   // flag_shop_notupdatedj goes into tb_spfl and its _tmp twin as int with no
                   // default.
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name = 'tb_spfl' and sql like '%flag_shop_notupdatedj%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_spfl add flag_shop_notupdatedj int;");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name = 'tb_spfl_tmp' and sql like '%flag_shop_notupdatedj%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_spfl_tmp add flag_shop_notupdatedj int;");
                   }
                   #endregion
                   #region 单品操作
                   // flag_noprintzl and flag_noczkpay are added to tb_spfl and tb_spfl_tmp under
                   // four separate checks.
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name = 'tb_spfl' and sql like '%flag_noprintzl%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_spfl add flag_noprintzl int;");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name = 'tb_spfl_tmp' and sql like '%flag_noprintzl%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_spfl_tmp add flag_noprintzl int;");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name = 'tb_spfl' and sql like '%flag_noczkpay%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_spfl add flag_noczkpay  int;");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name = 'tb_spfl_tmp' and sql like '%flag_noczkpay%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_spfl_tmp add flag_noczkpay  int;");
                   }
                   #endregion

                   #region 商品销售时间
                   // saleshopspai holds one rq_sale text value per id, which is its primary key.
                   conn.Execute(@"create table if not exists saleshopspai (
                        id varchar(40) not null,  
                        rq_sale varchar(40) null, constraint PK_saleshopspai primary key (id) );");
                   #endregion

                   #region 储值+积分的返回结果
                   // In tz_hy_cz_ck_info, hyinfo and payinfo are NOT NULL while ckinfo may be
                   // NULL. The three amounts default to 0, and rq_create defaults to local time.
                   conn.Execute(@"create table if not exists tz_hy_cz_ck_info ( 
                        id varchar(40) not null, id_bill varchar(40) not null,   
                        hyinfo varchar(2000) not null, 
                        payinfo varchar(2000) not null,
                        ckinfo varchar(2000)  null,  
                        je_pay decimal(28, 7) null default 0,  
                        cz_je decimal(28, 7) null default 0,  
                        zs_je decimal(28, 7) null default 0,  
                        rq_create varchar(40) null default (datetime('now', 'localtime')),
                        constraint PK_TZ_HY_CZ_CK_INFO primary key (id) )");
                   #endregion

                   #region  调用失败的请求
                   // tz_fail_request starts trycount at 0 when an insert omits it, and jsonparm is
                   // unbounded text.
                   conn.Execute(@"create table if not exists tz_fail_request ( 
                        id varchar(40) not null, 
						dh varchar(40)  null, 
						type varchar(40)  null, 
						apiname  varchar(40) null, 
                        jsonparm text  null,  
						id_hy   varchar(40)  null, 
						trycount int default 0, 
						id_user  varchar(40) null, 
                        rq_create varchar(40) null default (datetime('now', 'localtime')),
                        constraint PK_tz_fail_request primary key (id))");
                   #endregion

                   // id_lsjb is added after the CREATE above. A tz_hy_cz_ck_info table made fresh
                   // by that CREATE still gets it here, because the definition there does not
                   // contain it.
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name = 'tz_hy_cz_ck_info' and sql like '%id_lsjb%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("ALTER TABLE tz_hy_cz_ck_info ADD id_lsjb varchar(40) NULL ;");
                   }

                   // je_cx is added with Default 0 to tb_hy_jfrule and its _tmp twin, so existing
                   // rows read 0.
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name = 'tb_hy_jfrule' and sql like '%je_cx%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("ALTER TABLE tb_hy_jfrule ADD je_cx DECIMAL(28,7) NULL Default 0;");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name = 'tb_hy_jfrule_tmp' and sql like '%je_cx%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("ALTER TABLE tb_hy_jfrule_tmp ADD je_cx DECIMAL(28,7) NULL Default 0;");
                   }
                   // openid and nickname go into tb_hy and tb_hy_tmp, four separate tests.
                   // nickname is varchar(60) and openid is varchar(40).
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_hy_tmp' and sql like '%openid%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_hy_tmp add openid varchar(40);");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_hy' and sql like '%openid%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_hy add openid varchar(40);");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_hy_tmp' and sql like '%nickname%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_hy_tmp add nickname varchar(60);");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_hy' and sql like '%nickname%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_hy add nickname varchar(60);");
                   }

                   // This branch runs only when the current process name is exactly shyjpos.
                   // Process.ProcessName carries no .exe extension, and the == comparison is
                   // case-sensitive. dh_tj, the last of the nine columns below, is the marker for
                   // the whole group: when it is missing, all nine are added to tb_shopsp and then
                   // to tb_shopsp_tmp. A table that already holds some of the nine but not dh_tj
                   // makes the first duplicate ALTER throw.
                   if (System.Diagnostics.Process.GetCurrentProcess().ProcessName == "shyjpos"){
                       if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_shopsp' and sql like '%dh_tj%';", commandType: CommandType.Text)) == 0)
                       {
                           conn.Execute("alter table tb_shopsp add dj_hy1 decimal(28 , 7) DEFAULT 0;");
                           conn.Execute("alter table tb_shopsp add dj_tj decimal(28 , 7) DEFAULT 0;");
                           conn.Execute("alter table tb_shopsp add rq_tj_b varchar(30);");
                           conn.Execute("alter table tb_shopsp add rq_tj_e varchar(30);");
                           conn.Execute("alter table tb_shopsp add dj_tj_hy decimal(28 , 7) DEFAULT 0;");
                           conn.Execute("alter table tb_shopsp add rq_tj_hy_b varchar(30);");
                           conn.Execute("alter table tb_shopsp add rq_tj_hy_e varchar(30);");
                           conn.Execute("alter table tb_shopsp add flag_tj int DEFAULT 0;");
                           conn.Execute("alter table tb_shopsp add dh_tj varchar(30) DEFAULT '';");

                           conn.Execute("alter table tb_shopsp_tmp add dj_hy1 decimal(28 , 7) DEFAULT 0;");
                           conn.Execute("alter table tb_shopsp_tmp add dj_tj decimal(28 , 7) DEFAULT 0;");
                           conn.Execute("alter table tb_shopsp_tmp add rq_tj_b varchar(30);");
                           conn.Execute("alter table tb_shopsp_tmp add rq_tj_e varchar(30);");
                           conn.Execute("alter table tb_shopsp_tmp add dj_tj_hy decimal(28 , 7) DEFAULT 0;");
                           conn.Execute("alter table tb_shopsp_tmp add rq_tj_hy_b varchar(30);");
                           conn.Execute("alter table tb_shopsp_tmp add rq_tj_hy_e varchar(30);");
                           conn.Execute("alter table tb_shopsp_tmp add flag_tj int DEFAULT 0;");
                           conn.Execute("alter table tb_shopsp_tmp add dh_tj varchar(30) DEFAULT '';");

                       }
                       // The index on tb_promote(style, id_object) is created only inside the
                       // shyjpos branch. Processes with any other name never get it from this
                       // method.
                       conn.Execute(@"CREATE INDEX if not exists tb_promote_id_object ON tb_promote ('style'	ASC,'id_object'	ASC)");

                   }
                   // flag_jezf and year_jezf go into tb_hyfl and tb_hyfl_tmp, both with DEFAULT 0,
                   // so old rows read 0.
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_hyfl' and sql like '%flag_jezf%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_hyfl add flag_jezf int DEFAULT 0;");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_hyfl_tmp' and sql like '%flag_jezf%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_hyfl_tmp add flag_jezf int DEFAULT 0;");
                   }

                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_hyfl' and sql like '%year_jezf%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_hyfl add year_jezf decimal(28, 7) DEFAULT 0;");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_hyfl_tmp' and sql like '%year_jezf%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_hyfl_tmp add year_jezf decimal(28, 7) DEFAULT 0;");
                   }

                   // qxm is added to tb_user_tmp and tb_user as varchar(40) with no default.
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_user_tmp' and sql like '%qxm%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_user_tmp add qxm varchar(40);");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_user' and sql like '%qxm%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_user add qxm varchar(40);");
                   }


                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_dzc_address' and sql like '%select_c%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_dzc_address add select_c varchar(10);");
                   }

                   // dj_ls_zd defaults to 0 in both tb_shopsp_tmp and tb_shopsp. Rows that existed
                   // before the ALTER read 0.
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_shopsp_tmp' and sql like '%dj_ls_zd%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_shopsp_tmp add dj_ls_zd  decimal(28, 7) DEFAULT 0;");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_shopsp' and sql like '%dj_ls_zd%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_shopsp add dj_ls_zd  decimal(28, 7) DEFAULT 0;");
                   }


                   // Changes the tb_hy import filter to match on id alone, dropping the id_shop
                   // condition. The test wants exactly one row carrying the old filter text. It
                   // does nothing when there are none, for example after a first run has already
                   // rewritten it, or when there is more than one. When it fires, the UPDATE
                   // touches every tb_hy row in ts_project_receive.
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from  ts_project_receive where table_name ='tb_hy' and  im_filter ='tb_hy.id=tb_hy_tmp.id and tb_hy.id_shop=tb_hy_tmp.id_shop';", commandType: CommandType.Text)) == 1)
                   {
                       conn.Execute("update ts_project_receive set im_filter ='tb_hy.id=tb_hy_tmp.id'  where table_name ='tb_hy';");
                   }

                   // flag_nogj is added as TINYINT DEFAULT 0 to both tb_shopsp_tmp and tb_shopsp.
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_shopsp_tmp' and sql like '%flag_nogj%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_shopsp_tmp add flag_nogj  TINYINT DEFAULT 0;");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_shopsp' and sql like '%flag_nogj%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_shopsp add flag_nogj  TINYINT DEFAULT 0;");
                   }

                   //打印模板备份

                   conn.Execute(@"create table if not exists tb_print_template_bak (
                            id varchar(40) not null,
                            attribute text ,
                            constraint PK_TD_LS_JB_2 primary key (id) 
                            )");
                   // tb_sp_pic_name keys on id and requires picname. tb_sp_pic_init, created next,
                   // has no key at all.
                   conn.Execute(@"create table if not exists tb_sp_pic_name (
                            id varchar(40) not null,
                            picname varchar(40) not null,
                            constraint PK_tb_sp_pic_name_id primary key (id) 
                            )");

                   conn.Execute(@"create table if not exists tb_sp_pic_init ( 
                            picname varchar(40) not null
                            )");

                   // The check looks for the table itself rather than a column. With if not exists
                   // in the CREATE as well, both guards lead to the same single creation of
                   // tb_sp_pic_bak, keyed on id_sp.
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_sp_pic_bak';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute(@"create table if not exists tb_sp_pic_bak ( 
						   id_sp varchar(40) not null,
                            pic_path varchar(500),
                            nlast bigint  ,
                            constraint PK_tb_sp_pic_bak_id primary key (id_sp) 
                            )");
                   }

                   // pp is added to tb_dzc_address, the table created earlier in this block
                   // without it.
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_dzc_address' and sql like '%pp%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_dzc_address add pp  varchar(100);");
                   }



                   // exec_delete_fordays works as a run-once marker. On the first run where it is
                   // missing, the marker is stored as '1' and delete_fordays is set to 7, inserted
                   // if absent or overwritten if present. On later runs the marker exists, so a
                   // delete_fordays value changed afterwards is left alone.
                   if (Convert.ToInt32(conn.ExecuteScalar("SELECT count(1) FROM ts_local where bm ='exec_delete_fordays' ;", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute(@"insert into ts_local (bm,value) values('exec_delete_fordays','1')");
                       if (Convert.ToInt32(conn.ExecuteScalar("SELECT count(1) FROM ts_local where bm ='delete_fordays' ;", commandType: CommandType.Text)) == 0)
                       {
                           conn.Execute(@"insert into ts_local (bm,value) values('delete_fordays','7')");
                       }
                       else
                       {
                           conn.Execute(@"update ts_local set value = 7 where bm ='delete_fordays'");
                       }
                   }

                   // id_jbr is added to tb_hy and tb_hy_tmp with an explicit DEFAULT null, which
                   // reads the same as having no default.
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_hy' and sql like '%id_jbr%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_hy add id_jbr varchar(40) DEFAULT null;");
                   }

                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_hy_tmp' and sql like '%id_jbr%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_hy_tmp add id_jbr varchar(40) DEFAULT null;");
                   }

                   /*品牌优化成本*/
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_shopsp' and sql like '%id_pp%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute(@"
                        alter table tb_shopsp add id_pp varchar(40);");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_shopsp_tmp' and sql like '%id_pp%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute(@" 
                        alter table tb_shopsp_tmp add id_pp varchar(40);");
                   }

                   /*skc_编号备份*/
                   conn.Execute(@" create table if not exists ts_sp_key( 
                                	 id varchar(40) not null,
                                	 sort_id int not null,
                                	 id_sp varchar(40) not null,
                                	 barcode varchar(40)  null,
                                	 key_name varchar(30)  null,
                                     dw varchar(30)  null, 
                                	 rq_create varchar(30)  null,
                                     edit_create varchar(30)  null, 
                                	 constraint PK_TS_SP_KEY primary key(id)  
                                	 )");
                   // sl_shopxl goes into tb_promote and tb_promote_tmp as decimal(28,7) with no
                   // default.
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_promote' and sql like '%sl_shopxl%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute(@" 
                        alter table tb_promote add sl_shopxl decimal (28,7) ;");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_promote_tmp' and sql like '%sl_shopxl%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute(@" 
                        alter table tb_promote_tmp add sl_shopxl decimal (28,7) ;");
                   }
                   // computer_alias is added to ts_lszd and ts_lszd_tmp under two separate tests.
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='ts_lszd' and sql like '%computer_alias%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table ts_lszd add computer_alias varchar(40) ;");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='ts_lszd_tmp' and sql like '%computer_alias%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table ts_lszd_tmp add computer_alias varchar(40) ;");
                   }

                   // Both indexes on tb_shopsp use if not exists, so they are built once and
                   // skipped on later calls.
                   conn.Execute(@"CREATE INDEX  if not exists tb_shopsp_barcode ON tb_shopsp('barcode' ASC);");
                   conn.Execute(@"CREATE INDEX  if not exists tb_shopsp_flag_czfs ON tb_shopsp('flag_czfs' ASC);");
                   // bz is added to tb_shop and tb_shop_tmp as varchar(40).
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_shop' and sql like '%bz%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_shop add bz varchar(40) ;");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_shop_tmp' and sql like '%bz%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_shop_tmp add bz varchar(40) ;");
                   }

                   /*2023-10-11*/
                   #region  2023-10-11
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='ts_print_template' and sql like '%FontFamily%';", commandType: CommandType.Text)) == 0)
                       {
                       // FontFamily and id_lang are added to ts_print_template, a table this
                       // method alters but never creates.
                       conn.Execute("alter table ts_print_template add FontFamily varchar(40) ;");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='ts_print_template' and sql like '%id_lang%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table ts_print_template add id_lang varchar(40) ;");
                   }
                   // This definition of tb_promote_zkm includes six columns, rq_lock through
                   // id_lszd, that the Y block's version leaves out. Both CREATEs use if not
                   // exists, so the table's shape in a given database is fixed by whichever of
                   // them reaches it first.
                   conn.Execute(@"create table if not exists tb_promote_zkm
( 
id varchar(40) not null primary key,
id_bill varchar(40) null,
id_billmx varchar(40)   null,
zkm varchar(20) null,
sort_id int  null,
day_b datetime null, 
day_e datetime null , 
time_b varchar(8) null, 
time_e varchar(8) null, 
weeks varchar(30)  null, 
days varchar(100) null, 
rule_name nvarchar(200) null,
dh varchar(30) null ,
bm_djlx varchar(20) null,
id_object varchar(40) null, 
style varchar(30) null, 
strategy varchar(30) null, 
result_1 decimal(28, 7) null, 
flag_zsz int null, 
flag_reuse int null, 
id_create varchar(40) null, 
rq_create datetime null , 
flag_delete int null, 
flag_state int null,
rq_lock  varchar(40) null,
id_shop_use varchar(40) null,
rq_use  varchar(40) null,
id_user_use varchar(40) null,
dh_ls varchar(30) null,
id_lszd varchar(40) null, 
nlast bigint null,
printcount int null
)
 ");

                   // tb_promote_zkm_tmp repeats the column list of tb_promote_zkm above, so the
                   // two tables match column for column.
                   conn.Execute(@"create table if not exists tb_promote_zkm_tmp
( 
id varchar(40) not null primary key,
id_bill varchar(40) null,
id_billmx varchar(40)   null,
zkm varchar(20) null,
sort_id int  null,
day_b datetime null, 
day_e datetime null , 
time_b varchar(8) null, 
time_e varchar(8) null, 
weeks varchar(30)  null, 
days varchar(100) null, 
rule_name nvarchar(200) null,
dh varchar(30) null ,
bm_djlx varchar(20) null,
id_object varchar(40) null, 
style varchar(30) null, 
strategy varchar(30) null, 
result_1 decimal(28, 7) null, 
flag_zsz int null, 
flag_reuse int null, 
id_create varchar(40) null, 
rq_create datetime null , 
flag_delete int null, 
flag_state int null,
rq_lock  varchar(40) null,
id_shop_use varchar(40) null,
rq_use  varchar(40) null,
id_user_use varchar(40) null,
dh_ls varchar(30) null,
id_lszd varchar(40) null, 
nlast bigint null,
printcount int null
)
 ");
                   // Adds tb_promote_zkm to ts_project_receive once, keyed by table_name, with a
                   // join on id. It shares sort_id '400' with the tb_print_template row.
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from ts_project_receive where table_name='tb_promote_zkm';", commandType: CommandType.Text)) <= 0)
                   {
                       conn.Execute(@"INSERT INTO ts_project_receive ( table_name, table_mc, ex_sql, im_column, im_from, im_filter, link_table, update_table, sort_id ) 
                    VALUES ( 'tb_promote_zkm', '折扣码',
                     'select @table.* from @DataBase..tb_promote_zkm as tb_promote_zkm where @table.nlast>@n_last', 
                     '*', 'tb_promote_zkm_tmp', 'tb_promote_zkm.id=tb_promote_zkm_tmp.id', 'tb_promote_zkm', 'tb_promote_zkm', '400' );");
                   }
                   #endregion


                   /*拆 分 商*/
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_shopsp' and sql like '%flag_cgstate%';", commandType: CommandType.Text)) == 0)
                   {
                       // tb_shopsp gets flag_cgstate with default 0. The _tmp twin in the next
                       // step gets it with no default, so its old rows read NULL while old
                       // tb_shopsp rows read 0.
                       conn.Execute("alter table tb_shopsp add flag_cgstate tinyint default 0;");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_shopsp_tmp' and sql like '%flag_cgstate%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_shopsp_tmp add flag_cgstate tinyint ;");
                   }


                   // tb_pos_pay_config and its _tmp twin share one layout. id_shop, id_lszd,
                   // mch_id, id_create and rq_create are required, and id is the key.
                   conn.Execute(@"create table if not exists tb_pos_pay_config
                    (
                        id varchar(40) not null,
                            id_shop varchar(40) not null,
                            flag_type tinyint,
                            id_lszd varchar(40) not null,
                            mch_id varchar(100) not null,
                            flag_delete tinyint,
                            id_create varchar(40) not null,
                            rq_create datetime not null,
                            id_edit varchar(40),
                            rq_edit datetime,
                            nlast bigint,
                    	    primary key(id))");

                   conn.Execute(@"create table if not exists tb_pos_pay_config_tmp
                    (
                        id varchar(40) not null,
                            id_shop varchar(40) not null,
                            flag_type tinyint,
                            id_lszd varchar(40) not null,
                            mch_id varchar(100) not null,
                            flag_delete tinyint,
                            id_create varchar(40) not null,
                            rq_create datetime not null,
                            id_edit varchar(40),
                            rq_edit datetime,
                            nlast bigint,
                    				 primary key(id))");

                   // Adds tb_pos_pay_config to ts_project_receive with a join on id and sort_id
                   // '500', once per database.
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from ts_project_receive where table_name='tb_pos_pay_config';", commandType: CommandType.Text)) <= 0)
                   {
                       conn.Execute(@" INSERT INTO ts_project_receive ( table_name, table_mc, ex_sql, im_column, im_from, im_filter, link_table, update_table, sort_id ) 
                    VALUES ( 'tb_pos_pay_config', 'POS机支付配置',
                     'select @table.* from @DataBase..tb_pos_pay_config as tb_pos_pay_config where @table.nlast>@n_last', 
                     '*', 'tb_pos_pay_config_tmp', 'tb_pos_pay_config.id=tb_pos_pay_config_tmp.id', 'tb_pos_pay_config', 'tb_pos_pay_config', '500' );");
                   }
                   /*语料配置优化*/

                   conn.Execute(@" create table if not exists ts_langpack( 
                                     id VARCHAR(40) NOT NULL, 
                                    language VARCHAR(40),
                                    name  VARCHAR(40),
                                    filename  VARCHAR(40),
                                    flag_type TINYINT,
                                    flag_state TINYINT, 
                                    flag_delete	TINYINT,
                                    id_create VARCHAR(40),
                                    rq_create VARCHAR(40),
                                    id_edit	 VARCHAR(40),
                                    rq_edit  VARCHAR(40),
                                    nlast bigint , 
                                    constraint pk_ts_langpack primary key(id) );");
                   // This runs on every call with no guard. It resets mc of the lsqh key to the
                   // fixed label each time Update runs, overwriting any other value stored there.
                   // If no such row exists, it changes nothing.
                   conn.Execute(@" update ts_key set mc ='取货' where funcname ='lsqh'");

                   /*20250330会员类型*/
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_promote' and sql like '%hy_xllx%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute(@" alter table tb_promote add hy_xllx int;");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_promote_tmp' and sql like '%hy_xllx%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute(@" alter table tb_promote_tmp add hy_xllx int;");
                   }

                    #region 秤标签自动打印
                    // rq_edit is added as varchar(30) to tb_shopsp and tb_shopsp_tmp, each under
                    // its own test.
                    if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_shopsp' and sql like '%rq_edit%';", commandType: CommandType.Text)) == 0)
                    {
                        conn.Execute(@"alter table tb_shopsp add rq_edit varchar(30) ;");
                    }
                    if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_shopsp_tmp' and sql like '%rq_edit%';", commandType: CommandType.Text)) == 0)
                    {
                        conn.Execute(@"alter table tb_shopsp_tmp add rq_edit varchar(30) ;");
                    }

                    // ts_autoprintlable_sp pairs an id key with an optional id_sp.
                    conn.Execute(@" create table if not exists ts_autoprintlable_sp( 
                                     id VARCHAR(40) NOT NULL, 
                                     id_sp VARCHAR(40), 
                                    constraint pk_ts_autoprintlable_sp primary key(id));");
                    // This also runs with no guard. On every call it deletes the ts_print_template
                    // rows with id '1', '2' or '3' whose name contains the given label text. Rows
                    // with those ids but other names are kept, and once the matching rows are gone
                    // the statement deletes nothing.
                    conn.Execute(@"delete from ts_print_template where id in ('1', '2', '3') and name like '%热敏不干胶标签%'; ");
                    #endregion



                }, BaseBLL.dbType, IsolationLevel.ReadCommitted);
                #endregion

                #region 升级语句
                // The third block works on the database picked by FlagDbType.Y. It repeats many
                // column additions from the previous block, but mostly for the main tables only,
                // not their _tmp twins, and adds a few creates. The same check-then-alter pattern
                // makes each step do nothing where the column is already present.
                Transaction((conn, tran) =>
               {

                   // The tb_pay flag columns here match those in the shared block but are checked
                   // again because this is a different database.
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_pay' and sql like '%flag_notk%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_pay add flag_notk int;");
                   }
                   //分销单支付方式是否抵券
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_pay' and sql like '%flag_cz%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_pay add flag_cz int;");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_pay' and sql like '%flag_system%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_pay add flag_system int;");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_pay' and sql like '%flag_nojf%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_pay add flag_nojf int;");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_pay' and sql like '%flag_tqx%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_pay add flag_tqx int;");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name = 'tb_spfl' and sql like '%flag_noprintzl%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_spfl add flag_noprintzl int;");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name = 'tb_spfl' and sql like '%flag_noczkpay%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_spfl add flag_noczkpay int;");
                   }

                   //备份打印模板
                   conn.Execute(@"create table if not exists [tb_print_template](
                         [id] [VARCHAR](40) NOT NULL,
                         [id_masteruser] [VARCHAR](40) NOT NULL,
                         [name] [NVARCHAR](40) NULL,
                         [size] [NVARCHAR](40) NULL,
                         [attribute] text NULL,
                         [design_component] text NULL,
                         [ref_id] [VARCHAR](40) NULL,
                         [style] [NVARCHAR](100) NULL,
                         [port] [NVARCHAR](100) NULL,
                         [param] [NVARCHAR](100) NULL,
                         [printname] [NVARCHAR](100) NULL,
                         [count] [INT] NULL,
                         [blank] [INT] NULL,
                         [sleep] [INT] NULL,
                         [width] [INT] NULL,
                         [height] [INT] NULL,
                         [type] [INT] NULL,
                         [rq_create] [DATETIME] NOT NULL DEFAULT (GETDATE()),
                         [flag_delete] [TINYINT] NULL DEFAULT ((0)),
                         [nlast] [bigint] NOT NULL,
                         [custom_component] [NVARCHAR](100) NULL,
                         CONSTRAINT [pk_tb_print_template] PRIMARY KEY (id));");


                   //天秤人脸库
                   conn.Execute(@"   
                 create table if not exists  tb_hy_feature (id_masteruser varchar(40) NOT NULL,
                 	id varchar(40) NOT NULL,
                 	id_hy varchar(40)  NULL,
                 	feature text  NULL,
                 	pic_path text NULL,
                 	flag_delete tinyint  NULL,
                 	rq_create datetime  NULL,
                 	id_create varchar(40) NOT NULL,
                 	rq_edit datetime NULL,
                 	id_edit varchar(40) NULL,
                 	nlast bigint  NULL,constraint PK_TB_HOTSHOPSP primary key (id))");
                   // In this block tb_hy_feature and tb_hy_feature_tmp declare id NOT NULL, while
                   // the shared block leaves it nullable. The print template created just above
                   // also differs, requiring id_masteruser. The definition that first creates a
                   // table in a database decides which rules apply.
                   conn.Execute(@"   
                 create table if not exists  tb_hy_feature_tmp (id_masteruser varchar(40) NOT NULL,
                 	id varchar(40) NOT NULL,
                 	id_hy varchar(40)  NULL,
                 	feature text  NULL,
                 	pic_path text NULL,
                 	flag_delete tinyint  NULL,
                 	rq_create datetime  NULL,
                 	id_create varchar(40) NOT NULL,
                 	rq_edit datetime NULL,
                 	id_edit varchar(40) NULL,
                 	nlast bigint  NULL,constraint PK_TB_HOTSHOPSP primary key (id))");



                   #region 计次内容
                   // Only the _tmp twin of tb_hy_timecard is created in this block, and it already
                   // lists flag_nosale. tb_hy_timecard itself must already exist for the ALTER
                   // steps below to succeed.
                   conn.Execute(@"   
                 create table if not exists  tb_hy_timecard_tmp (  
								  id varchar(40) NOT NULL,	
									mc varchar(40)  NULL,
									sort_id	int NULL,
									id_sp	varchar(40)  NULL,
									dj_xs	decimal(28,7),
									times	int NULL,
									flag_use	tinyint NULL,
									use_ts	int NULL,
									day_b	varchar(30)  NULL,
									day_e	varchar(30)  NULL,
									rq_create	varchar(30)  NULL,
									flag_delete	tinyint null,
									nlast	bigint,
									flag_nosale int,
									constraint PK_TB_HOTSHOPSP primary key (id))");
                   // For a tb_hy_timecard_tmp just made by the CREATE above, the flag_nosale test
                   // finds the column and does nothing. For an older table, the ALTER brings it up
                   // to date.
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_hy_timecard' and sql like '%flag_nosale%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_hy_timecard add flag_nosale int;");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_hy_timecard_tmp' and sql like '%flag_nosale%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_hy_timecard_tmp add flag_nosale int;");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_hy_timecard' and sql like '%id_shop%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_hy_timecard add id_shop varchar(40);");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_hy_timecard_tmp' and sql like '%id_shop%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_hy_timecard_tmp add id_shop varchar(40);");
                   }
                   #endregion
                   #region 优惠券获取不及时
                   // dj_ls_min and je_cx are added to the main tables only. In this database
                   // tb_shopsp_tmp and tb_hy_jfrule_tmp are not touched.
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name = 'tb_shopsp' and sql like '%dj_ls_min%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_shopsp add dj_ls_min decimal(28, 7);");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name = 'tb_hy_jfrule' and sql like '%je_cx%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("ALTER TABLE tb_hy_jfrule ADD je_cx DECIMAL(28,7) NULL Default 0;");
                   }
                   #endregion
                   #region 分销单停止不允许打印
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name = 'tb_spfl' and sql like '%flag_shop_notupdatedj%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_spfl add flag_shop_notupdatedj int;");
                   }
                   #endregion
                   #region 微信支持会员填充

                   // openid and nickname go into tb_hy only here, with the same types as in the
                   // shared block.
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_hy' and sql like '%openid%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_hy add openid varchar(40);");
                   }
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_hy' and sql like '%nickname%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_hy add nickname varchar(60);");
                   }
                   #endregion
                   #region 分销单优化
                   // flag_jezf and year_jezf get DEFAULT 0 here as well, so old tb_hyfl rows read
                   // 0 in this database too.
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_hyfl' and sql like '%flag_jezf%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_hyfl add flag_jezf int DEFAULT 0;");
                   }

                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_hyfl' and sql like '%year_jezf%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_hyfl add year_jezf decimal(28, 7) DEFAULT 0;");
                   }

                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_user' and sql like '%qxm%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_user add qxm varchar(40);");
                   }
                   #endregion
                   // Same marker logic as the earlier shyjpos branch: dh_tj stands for the whole
                   // group of nine. In this database only tb_shopsp is altered, and no index is
                   // created.
                   if (System.Diagnostics.Process.GetCurrentProcess().ProcessName == "shyjpos")
                   {
                       if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_shopsp' and sql like '%dh_tj%';", commandType: CommandType.Text)) == 0)
                       {
                           conn.Execute("alter table tb_shopsp add dj_hy1 decimal(28 , 7) DEFAULT 0;");
                           conn.Execute("alter table tb_shopsp add dj_tj decimal(28 , 7) DEFAULT 0;");
                           conn.Execute("alter table tb_shopsp add rq_tj_b varchar(30);");
                           conn.Execute("alter table tb_shopsp add rq_tj_e varchar(30);");
                           conn.Execute("alter table tb_shopsp add dj_tj_hy decimal(28 , 7) DEFAULT 0;");
                           conn.Execute("alter table tb_shopsp add rq_tj_hy_b varchar(30);");
                           conn.Execute("alter table tb_shopsp add rq_tj_hy_e varchar(30);");
                           conn.Execute("alter table tb_shopsp add flag_tj int DEFAULT 0;");
                           conn.Execute("alter table tb_shopsp add dh_tj varchar(30) DEFAULT '';");
                       }
                   }
                   // dj_ls_zd and flag_nogj below are added to tb_shopsp with the same defaults as
                   // in the shared block.
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_shopsp' and sql like '%dj_ls_zd%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_shopsp add dj_ls_zd decimal(28, 7) DEFAULT 0;");
                   }
                   #region 商品获取优化
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_shopsp' and sql like '%flag_nogj%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_shopsp add flag_nogj  TINYINT DEFAULT 0;");
                   }
                   #endregion
                   #region 门店会员资料编辑
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_hy' and sql like '%id_jbr%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_hy add id_jbr varchar(40) DEFAULT null;");
                   }
                   #endregion

                   #region 折扣力度
                   // je_fy_ps is added to td_ls_1 with DEFAULT 0, as in the S block, but here it
                   // goes into the Y database.
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='td_ls_1' and sql like '%je_fy_ps%';", commandType: CommandType.Text)) <= 0)
                   {
                       conn.Execute(@" alter table td_ls_1 add  je_fy_ps decimal(28, 7) DEFAULT 0; ");
                   }
                   #endregion

                   #region 商品模板
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_shopsp' and sql like '%id_pp%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute(@"alter table tb_shopsp add id_pp varchar(40); ");
                   }
                   #endregion
                   #region 促销从属导致 促销无法分享
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_promote' and sql like '%sl_shopxl%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute(@" alter table tb_promote add sl_shopxl decimal (28,7) ;");
                   }
                   #endregion
                   #region 促销活动优化
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_promote' and sql like '%hy_xllx%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute(@" alter table tb_promote add hy_xllx int;");
                   }
                   #endregion
                   #region 客流厅
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='ts_lszd' and sql like '%computer_alias%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table ts_lszd add computer_alias varchar(40) ;");
                   }
                   #endregion
                   #region 店内条码
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_shop' and sql like '%bz%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_shop add bz varchar(40) ;");
                   }
                   #endregion
                   #region 促销折扣码
                   // This tb_promote_zkm definition lacks the six columns from rq_lock to id_lszd.
                   // Unlike the shared block, this block neither creates a _tmp twin nor adds a
                   // ts_project_receive row for it.
                   conn.Execute(@"create table if not exists tb_promote_zkm
( 
id varchar(40) not null primary key,
id_bill varchar(40) null,
id_billmx varchar(40)   null,
zkm varchar(20) null,
sort_id int  null,
day_b datetime null, 
day_e datetime null , 
time_b varchar(8) null, 
time_e varchar(8) null, 
weeks varchar(30)  null, 
days varchar(100) null, 
rule_name nvarchar(200) null,
dh varchar(30) null ,
bm_djlx varchar(20) null,
id_object varchar(40) null, 
style varchar(30) null, 
strategy varchar(30) null, 
result_1 decimal(28, 7) null, 
flag_zsz int null, 
flag_reuse int null, 
id_create varchar(40) null, 
rq_create datetime null , 
flag_delete int null, 
flag_state int null,
nlast bigint null,
printcount int null
)
 ");
                   #endregion

                   #region 生鲜平台
                   // In this database flag_cgstate is added to tb_shopsp with no default, whereas
                   // the shared block gives tb_shopsp a default of 0.
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_shopsp' and sql like '%flag_cgstate%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute("alter table tb_shopsp add flag_cgstate tinyint ;");
                   }
                   #endregion

                   #region POS机比对交易

                   // Only the main tb_pos_pay_config table is created in this block. It has no
                   // _tmp twin and no registration.
                   conn.Execute(@"create table if not exists tb_pos_pay_config
                    (
                        id varchar(40) not null,
                            id_shop varchar(40) not null,
                            flag_type tinyint,
                            id_lszd varchar(40) not null,
                            mch_id varchar(100) not null,
                            flag_delete tinyint,
                            id_create varchar(40) not null,
                            rq_create datetime not null,
                            id_edit varchar(40),
                            rq_edit datetime,
                            nlast bigint,
                    		primary key(id))");
                   #endregion

                   #region 计次终端
                   // rq_edit is the last step of the Y block and goes into tb_shopsp only.
                   if (Convert.ToInt32(conn.ExecuteScalar("select count(0) from sqlite_master where name='tb_shopsp' and sql like '%rq_edit%';", commandType: CommandType.Text)) == 0)
                   {
                       conn.Execute(@"alter table tb_shopsp add rq_edit varchar(30) ;");
                   }
                   #endregion
               }, Model.Enums.FlagDbType.Y, IsolationLevel.ReadCommitted);
                #endregion

                #region 升级顺序
                #region 基础升级语句area
                // The fourth block, aimed at FlagDbType.A, has an empty body. It opens and
                // finishes a transaction without running any statement, and it runs only if the
                // three blocks before it did not throw.
                Transaction((conn, tran) =>
               {

               }, Model.Enums.FlagDbType.A, IsolationLevel.ReadCommitted);
                #endregion
                #endregion

            }
            catch (Exception ex)
            {
                // Only the exception message is logged, after a fixed prefix. The stack trace and
                // exception type are not logged, and the exception is not rethrown, so callers of
                // Update cannot tell that the upgrade stopped partway.
                Log.Error("自动升级脚本出错" + ex.Message);
            }
        }
    }



}
