/*
 * Builds retail reports from shared SQL fragments. Each retail table is read as the union of its
 * unsent copy and its uploaded "c" copy. Line-level reports join lines to their bill heads and to
 * the product table. The date filter compares the first ten characters of the head date with the
 * begin and end parameters. Every report opens its own connection through Table or List, which
 * return a DataTable or typed objects. PrintJb reads a shift record and prints it, then prints the
 * shift's product sales grouped two ways. It stops if the first print fails.
 */
using DAL;
using Model;
using Model.Enums;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace BLL
{
    /// <summary>
    /// 报表查询：每张报表一条查询，日期 begin、end 为 yyyy-MM-dd（含两端）。
    /// 单据取零售表，未上传的 td_ls_* 与已上传的 td_ls_*c 合在一起。
    /// </summary>
    public class ReportBLL : BaseBLL
    {
        /// <summary>
        /// Ls1, Ls2 and LsSk each become a derived table of the listed columns from a table and its
        /// "c" copy. Reports therefore cover bills before and after upload. Every listed column
        /// must exist in both tables.
        /// </summary>
        private static readonly string Ls1 = Union("td_ls_1", "id, dh, rq, id_user, id_hy, id_lsjb, je_mxtotal, je_yh_total, je_ys");
        private static readonly string Ls2 = Union("td_ls_2", "id_bill, xh, id_shopsp, sl, dj, je_ys");
        private static readonly string LsSk = Union("td_ls_sk", "id_bill, id_pay, je");
        /// <summary>
        /// Shared by the line-level reports, with l for lines, h for heads and sp for products. The
        /// left join keeps lines whose product is missing from tb_shopsp; their sp columns are
        /// null, which is why callers wrap sp.mc in ifnull.
        /// </summary>
        private static readonly string Lines = " from " + Ls2 + " l join " + Ls1 + " h on h.id = l.id_bill left join tb_shopsp sp on sp.id = l.id_shopsp ";
        /// <summary>
        /// Only the yyyy-MM-dd prefix of h.rq is compared, so both ends include their whole day.
        /// The fragment ends with a space so callers can append "and", "group by" or "order by"
        /// directly. The filtered table must be aliased h.
        /// </summary>
        private const string InRange = " where substr(h.rq, 1, 10) between @begin and @end ";

        /// <summary>
        /// For example, Union("t", "a, b") gives "(select a, b from t union all select a, b from
        /// tc)".
        /// </summary>
        private static string Union(string table, string columns)
        {
            return "(select " + columns + " from " + table + " union all select " + columns + " from " + table + "c)";
        }

        /// <summary>
        /// Opens a fresh connection for each query and disposes it once the rows are read. param
        /// may be null for queries that take no parameters.
        /// </summary>
        private DataTable Table(string sql, object param = null)
        {
            using (var conn = DbHelper.Open(dbType))
            {
                return conn.QueryTable(sql, param);
            }
        }

        /// <summary>
        /// The typed form of Table. Result columns map to properties of T by name, so each select
        /// alias must match a property of T.
        /// </summary>
        private List<T> List<T>(string sql, object param) where T : new()
        {
            using (var conn = DbHelper.Open(dbType))
            {
                return conn.Query<T>(sql, param);
            }
        }

        /// <summary>
        /// 商品零售汇总：每个商品的数量与金额
        /// </summary>
        public List<CpxshzModel> SpSaleTotal(string begin, string end)
        {
            // Rows are grouped by l.id_shopsp, so lines whose product is not in tb_shopsp still
            // form their own group under the fixed unnamed-product label. je_ss is the sum of the
            // lines' je_ys.
            return List<CpxshzModel>("select ifnull(sp.mc, '无码商品') mc, sum(l.sl) sl, sum(l.je_ys) je_ss" + Lines + InRange
                + "group by l.id_shopsp order by sp.bm", new { begin, end });
        }

        /// <summary>
        /// 商品零售明细：每张单的每行商品
        /// </summary>
        public DataTable SpSaleDetail(string begin, string end)
        {
            // One row per bill line, ordered by time, then bill number, then line sequence xh.
            return Table("select h.dh, h.rq, sp.bm, ifnull(sp.mc, '无码商品') mc, l.sl, l.dj, l.je_ys" + Lines + InRange
                + "order by h.rq, h.dh, l.xh", new { begin, end });
        }

        /// <summary>
        /// 收银报表：每个收银员按支付方式类型（1 现金、3 储值卡、4 支付宝、5 微信）的收款
        /// </summary>
        public List<SybbModel> Sy(string begin, string end)
        {
            // Builds one conditional sum per payment type. For a type value n it yields "sum(case
            // when p.flag_type = n then k.je else 0 end)", so each column totals only that type.
            string sum(int flag_type) => "sum(case when p.flag_type = " + flag_type + " then k.je else 0 end)";
            // je_total sums every payment. Payments of any other type, or whose tb_pay row is
            // missing so that p.flag_type is null, therefore show only in the total. A cashier
            // missing from tb_user is shown by id_user. Payments are dated through their bill
            // head.
            return List<SybbModel>("select ifnull(u.name, h.id_user) mc_user, " + sum((int)PayType.Cash) + " je_xj, " + sum((int)PayType.Coupon) + " je_czk, " + sum((int)PayType.AliPay) + " je_zfb, "
                + sum((int)PayType.WxPay) + " je_wx, sum(k.je) je_total from " + LsSk + " k join " + Ls1 + " h on h.id = k.id_bill left join tb_pay p on p.id = k.id_pay"
                + " left join tb_user u on u.id = h.id_user" + InRange + "group by h.id_user order by h.id_user", new { begin, end });
        }

        /// <summary>
        /// 毛利报表：每个商品的销售额、成本（数量×进价）与毛利
        /// </summary>
        public DataTable ML(string begin, string end)
        {
            // Cost uses the product's current dj_jh from tb_shopsp, with null treated as 0. For
            // example, 3 units sold for 30 at a dj_jh of 6 give je_cb 18 and je_ml 12.
            return Table("select sp.bm, ifnull(sp.mc, '无码商品') mc, sum(l.sl) sl, sum(l.je_ys) je, sum(l.sl * ifnull(sp.dj_jh, 0)) je_cb,"
                + " sum(l.je_ys - l.sl * ifnull(sp.dj_jh, 0)) je_ml" + Lines + InRange + "group by l.id_shopsp order by sp.bm", new { begin, end });
        }

        /// <summary>
        /// 零售单
        /// </summary>
        public DataTable SaleBill(string begin, string end)
        {
            // The left joins keep bills whose user or member is missing; mc_hy is null for bills
            // without a member. Results are newest first.
            return Table("select h.id, h.dh, h.rq, u.name mc_user, hy.name mc_hy, h.je_mxtotal, h.je_yh_total, h.je_ys from " + Ls1 + " h"
                + " left join tb_user u on u.id = h.id_user left join tb_hy hy on hy.id = h.id_hy" + InRange + "order by h.rq desc", new { begin, end });
        }

        /// <summary>
        /// 零售日报：每天的单数与金额
        /// </summary>
        public DataTable SaleBillDay(string begin, string end)
        {
            // Rows are grouped by the date part of rq, and bs counts the bills of each day. "order
            // by 1" sorts by the first column, the day.
            return Table("select substr(h.rq, 1, 10) rq, count(1) bs, sum(h.je_mxtotal) je_mxtotal, sum(h.je_yh_total) je_yh_total, sum(h.je_ys) je_ys from "
                + Ls1 + " h" + InRange + "group by substr(h.rq, 1, 10) order by 1", new { begin, end });
        }

        /// <summary>
        /// 商品库存
        /// </summary>
        public DataTable SpKc()
        {
            return Table("select bm, barcode, mc, dw, dj_ls, sl_kc from tb_shopsp order by bm");
        }

        /// <summary>
        /// 当前促销：今天在期内、未删除的促销（tb_promote_zkm）
        /// </summary>
        public DataTable Cx()
        {
            // Compares the date prefixes of day_b and day_e with today's local date, so a
            // promotion stays current through its whole end day. A null flag_delete counts as not
            // deleted.
            return Table("select dh, rule_name, zkm, result_1, day_b, day_e from tb_promote_zkm where ifnull(flag_delete, 0) = 0"
                + " and substr(day_b, 1, 10) <= date('now', 'localtime') and substr(day_e, 1, 10) >= date('now', 'localtime') order by dh, sort_id");
        }

        /// <summary>
        /// 交班记录（按当班日期）
        /// </summary>
        public DataTable Jb(string begin, string end)
        {
            // The date filter applies to the shift record's own rq, not to the bills of that
            // shift.
            return Table("select h.id, h.rq, h.rq_create, u.name mc_user, h.je_xs, h.bs_xs, h.je_xsth, h.bs_xsth, h.je_backup from td_ls_jb_1 h"
                + " left join tb_user u on u.id = h.id_user" + InRange + "order by h.rq desc", new { begin, end });
        }

        /// <summary>
        /// 换现记录
        /// </summary>
        public DataTable HxTotal(string begin, string end)
        {
            return Table("select h.dh, h.rq, p.mc mc_pay, h.dh_pay, h.je_sm, h.je_hx, u.name mc_user from td_hx h left join tb_pay p on p.id = h.id_pay"
                + " left join tb_user u on u.id = h.id_user" + InRange + "order by h.rq desc", new { begin, end });
        }

        /// <summary>
        /// 会员充值记录；id_hy 为空时是全部会员
        /// </summary>
        public DataTable HyCz(string begin, string end, string id_hy)
        {
            // A null id_hy is sent as SQL NULL, which makes "@id_hy is null" true and returns
            // every member. Otherwise only that member's top-ups are returned.
            return Table("select h.dh, h.rq, hy.membercard, hy.name, h.je, h.je_zs, p.mc mc_pay from tz_hy_czflow h left join tb_hy hy on hy.id = h.id_hy"
                + " left join tb_pay p on p.id = h.id_pay" + InRange + "and (@id_hy is null or h.id_hy = @id_hy) order by h.rq desc", new { begin, end, id_hy });
        }

        /// <summary>
        /// 补打交班单及该班的商品销售（按商品、按分类）
        /// </summary>
        public BaseResult PrintJb(string id)
        {
            // Reads the shift head by id. An unknown id returns a new BaseResult carrying only a
            // message.
            var head = List<Td_Ls_Jb_1>("select * from td_ls_jb_1 where id=@id", new { id }).FirstOrDefault();
            if (head == null)
            {
                BaseResult result = new BaseResult();
                result.Message.Add("没有此交班记录");
                return result;
            }
            var printer = new PrinterBLL();
            // The first print receives the shift head and its lines, ordered by xh, under the keys
            // "_head" and "_body".
            BaseResult br = printer.Print_Jb(new Hashtable
            {
                { "_head", head }, { "_body", List<Td_Ls_Jb_2>("select * from td_ls_jb_2 where id_bill=@id order by xh", new { id }) }
            });
            // A failed shift print returns at once, so the sales print is never attempted.
            if (!br.Success)
            {
                return br;
            }
            // A shared prefix that ends in "group by ". The two calls below complete it with
            // product grouping or category grouping. It selects bills whose id_lsjb is this shift
            // id, from both unsent and uploaded tables. tb_spfl is joined after the product join
            // because it needs sp.id_spfl.
            string sale = "select sp.mc, sp.dw, fl.mc mc_spfl, sum(l.sl) sl, sum(l.je_ys) je" + Lines + "left join tb_spfl fl on fl.id = sp.id_spfl where h.id_lsjb = @id group by ";
            // Rows[0][0] exists because the head was found with the same id. A null user name
            // arrives as DBNull, whose ToString gives an empty string.
            return printer.Print_JbSpSale(new Hashtable
            {
                { "_user", Table("select u.name from td_ls_jb_1 h left join tb_user u on u.id = h.id_user where h.id=@id", new { id }).Rows[0][0].ToString() },
                { "_rq", head.rq },
                { "_sps", List<Nextshift_SpSale>(sale + "l.id_shopsp order by sp.bm", new { id }) },
                { "_sps_fl", List<Nextshift_SpSale>(sale + "sp.id_spfl order by fl.bm", new { id }) }
            });
        }
    }
}
