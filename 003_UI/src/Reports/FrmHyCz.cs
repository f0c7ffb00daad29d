/*
 * Member top-up report whose query can be narrowed to one member and a new date range through
 * bindhy.
 */
using BLL;
using System;
using System.Collections;

namespace UI
{
    /// <summary>
    /// 会员充值查询
    /// </summary>
    public class FrmHyCz : ReportForm
    {
        /// <summary>
        /// Set only by bindhy and kept for every later Query until bindhy runs again.
        /// </summary>
        private string id_hy;

        public FrmHyCz() : base("会员充值查询", true, "dh:单号", "rq:日期", "membercard:卡号", "name:姓名", "je:充值金额:sum", "je_zs:赠送金额:sum", "mc_pay:支付方式")
        {
        }

        protected override object Query()
        {
            return new ReportBLL().HyCz(Begin, End, id_hy);
        }

        /// <summary>
        /// 按 ht 重新查询：id_hy 只查此会员（缺省为全部会员），rq_begin、rq_end 为日期范围（缺省不变）
        /// </summary>
        public void bindhy(Hashtable ht)
        {
            // A missing or non-string entry gives null, clearing a member set by an earlier call.
            id_hy = ht["id_hy"] as string;
            // A missing or unparseable date leaves that picker unchanged.
            if (DateTime.TryParse(ht["rq_begin"] as string, out DateTime begin))
            {
                dtpBegin.Value = begin;
            }
            if (DateTime.TryParse(ht["rq_end"] as string, out DateTime end))
            {
                dtpEnd.Value = end;
            }
            // Requeries after both pickers are set, so one query uses both new bounds.
            RefreshData();
        }
    }
}
