/*
 * Reads local member records and spreads earned points across bill lines in proportion to each
 * line's receivable amount.
 */
using DAL;
using Model;
using System.Collections.Generic;
using System.Linq;
using Utility;

namespace BLL
{
    public partial class MemberBLL : BaseBLL
    {
        public Tb_Hy GetItem(string id)
        {
            return new Tb_HyDAL(dbType).GetItem(new { id });
        }

        public List<Tb_Hy> GetList()
        {
            return new Tb_HyDAL(dbType).Get();
        }

        /// <summary>
        /// 计算会员应得积分：按会员类别的积分规则（每 je 元积 1 分），
        /// 只算可积分的收款（sks_exclusive；为空时为整单应收），按各行应收金额分到各行的 jf_yd，合计加到 jf_yd
        /// </summary>
        /// <param name="sks_jiesuan">不积分的收款（已从可积分收款中除去）</param>
        public void CalculationIntegral(Member member, List<Td_Pos_Sk> sks_exclusive, List<Td_Pos_Sk> sks_jiesuan, ref List<Line> lines, ref decimal jf_yd)
        {
            var rule = new Tb_Hy_JfruleDAL(dbType).GetItem(new { member.baseinfo.id_hyfl });
            decimal je_ys = lines.Sum(t => t.je_ys);
            // A missing rule, a non-positive amount per point, or a zero total skips the
            // calculation and avoids dividing by zero.
            if (rule == null || rule.je <= 0 || je_ys == 0)
            {
                return;
            }
            decimal je_jf = sks_exclusive?.Sum(t => t.je) ?? je_ys;
            foreach (var line in lines)
            {
                // For example, lines of 60 and 40 with eligible payments of 80 and a rule of 10
                // per point: 60/100×80/10 = 4.8 and 3.2 points.
                line.jf_yd = (line.je_ys / je_ys * je_jf / rule.je).Digit(2);
                jf_yd += line.jf_yd;
            }
        }
    }
}
