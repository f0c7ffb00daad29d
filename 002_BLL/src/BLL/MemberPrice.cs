/*
 * Prices bill lines for a member. The normal pass sets each line's price and discount from the
 * member's type, then derives amount, discounted amount, total discount and receivable. The
 * promotion pass matches active single-item special prices and recomputes discount and receivable
 * from them.
 */
using DAL;
using Model;
using System.Collections.Generic;
using System.Linq;
using Utility;

namespace BLL
{
    /// <summary>
    /// 按会员计价：会员的优惠类型（YHLX）决定取会员折扣还是哪一档会员价，再算各行金额
    /// </summary>
    public class MemberPrice : BaseBLL
    {
        /// <summary>
        /// 改过价（flag_dj 1）的行保留单价，手工折扣（flag_zk 1）的行保留折扣；
        /// cx 为促销一轮（实时促销与结账时）：按会员计价之后按单品特价计价（Promote）
        /// </summary>
        public void Execute(Member member, ref List<Line> lines, bool cx = false)
        {
            if (lines == null)
            {
                return;
            }
            // The promotion pass does not reprice; it relies on je and je_zk set by an earlier
            // normal pass.
            if (cx)
            {
                Promote(lines);
                return;
            }
            int yhlx = member?.baseinfo?.flag_yhlx ?? 0;
            foreach (Line line in lines)
            {
                if (line.flag_dj != 1)
                {
                    // 批发 or no member gives no member price; 批发2 takes dj_hy, 批发3 takes dj_hy2,
                    // and any other type takes dj_hy3.
                    decimal dj_hy = member == null || yhlx == (int)YHLX.批发 ? 0 : (yhlx == (int)YHLX.批发2 ? line.dj_hy : (yhlx == (int)YHLX.批发3 ? line.dj_hy2 : line.dj_hy3));
                    // A zero or negative member price falls back to the retail price dj_ls.
                    line.dj = dj_hy > 0 ? dj_hy : line.dj_ls;
                }
                if (line.flag_zk != 1)
                {
                    // Only 批发 members get their member discount; everyone else gets 1, which
                    // leaves the price unchanged.
                    line.zk = member != null && yhlx == (int)YHLX.批发 ? member.baseinfo.zk : 1;
                }
                line.je = (line.dj * line.sl).Digit(je_digit);
                // The discounted unit price is rounded before multiplying; for example, dj 9.99,
                // zk 0.88, sl 3 gives 8.7912→8.79, ×3 = 26.37.
                line.je_zk = ((line.dj * line.zk).Digit(dj_digit) * line.sl).Digit(je_digit);
                // The gap je − je_zk counts as discount, added to the stored promotion and other
                // discounts.
                line.je_yh_total = line.je_yh + line.je_yh_cx + line.je_yh_cx_zsz + line.je - line.je_zk;
                line.je_ys = line.je - line.je_yh_total;
            }
        }

        /// <summary>
        /// 单品特价（与 004 的 Tb_ShopspBLL.GetSql 同一规则）：本店（tb_promote_shop 的 id_shop 为 '0' 或本店）在期内、未停用未删除、
        /// 商品 id_sp 的 dp/tj 促销；特价 result_1 × 数量低于折后金额时，行记下促销单与规则，差额为促销优惠 je_yh_cx
        /// </summary>
        private void Promote(List<Line> lines)
        {
            List<Tb_Promote> promotes;
            using (var conn = DbHelper.Open(dbType))
            {
                promotes = conn.Query<Tb_Promote>("select p.id_bill, p.rule_name, p.style, p.preferential, p.id_object, p.result_1 from tb_promote p where p.style = 'dp' and p.preferential = 'tj'"
                    + " and p.day_b <= datetime('now') and datetime('now') <= p.day_e and p.flag_stop = 0 and p.flag_delete = 0"
                    + " and exists (select id_bill from tb_promote_shop where id_bill = p.id_bill and (id_shop = '0' or id_shop = @id_shop))", new { id_shop });
            }
            foreach (Line line in lines)
            {
                // Uses the first active promotion for the item that beats the current discounted
                // amount; for example, a special price of 5, sl 2 and je_zk 12 qualifies with
                // je_yh_cx 2.
                Tb_Promote promote = promotes.FirstOrDefault(t => t.id_object == line.id_sp && (t.result_1 * line.sl).Digit(je_digit) < line.je_zk);
                line.id_billcx = promote?.id_bill ?? "";
                line.rulename_cx = promote?.rule_name;
                line.style = promote?.style;
                line.preferential = promote?.preferential;
                line.sl_cx = promote == null ? 0 : line.sl;
                line.je_yh_cx = promote == null ? 0 : line.je_zk - (promote.result_1 * line.sl).Digit(je_digit);
                line.je_yh_total = line.je_yh + line.je_yh_cx + line.je_yh_cx_zsz + line.je - line.je_zk;
                line.je_ys = line.je - line.je_yh_total;
            }
        }
    }
}
