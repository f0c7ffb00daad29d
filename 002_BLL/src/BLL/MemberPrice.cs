using Model;
using System.Collections.Generic;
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
        /// cx 为实时促销一轮：本机没有促销规则，不改价
        /// </summary>
        public void Execute(Member member, ref List<Line> lines, bool cx = false)
        {
            if (lines == null || cx)
            {
                return;
            }
            int yhlx = member?.baseinfo?.flag_yhlx ?? 0;
            foreach (Line line in lines)
            {
                if (line.flag_dj != 1)
                {
                    decimal dj_hy = member == null || yhlx == (int)YHLX.批发 ? 0 : (yhlx == (int)YHLX.批发2 ? line.dj_hy : (yhlx == (int)YHLX.批发3 ? line.dj_hy2 : line.dj_hy3));
                    line.dj = dj_hy > 0 ? dj_hy : line.dj_ls;
                }
                if (line.flag_zk != 1)
                {
                    line.zk = member != null && yhlx == (int)YHLX.批发 ? member.baseinfo.zk : 1;
                }
                line.je = (line.dj * line.sl).Digit(je_digit);
                line.je_zk = ((line.dj * line.zk).Digit(dj_digit) * line.sl).Digit(je_digit);
                line.je_yh_total = line.je_yh + line.je_yh_cx + line.je_yh_cx_zsz + line.je - line.je_zk;
                line.je_ys = line.je - line.je_yh_total;
            }
        }
    }
}
