/*
 * Remaining points plus the per-card hyPayResult list, which stays null until assigned.
 */
using System.Collections.Generic;

namespace Model
{
    /// <summary>
    /// 储值卡扣款加积分抵现的结果：剩余积分与各卡扣款结果
    /// </summary>
    public class hyPay_Jf_Result
    {
        public decimal jf_qm { get; set; }
        public List<hyPayResult> BatchConsume { get; set; }
    }
}
