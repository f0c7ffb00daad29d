/*
 * Row shape for an exception bill: ids, numbers, a note, int flags and a DateTime creation time.
 * That time is DateTime.MinValue when unset.
 */
using System;

namespace Model
{
    /// <summary>
    /// 异常单据：已保存未转入零售表的单据
    /// </summary>
    public class Ts_Exception
    {
        public string id { get; set; }
        public string id_bill { get; set; }
        public string dh { get; set; }
        public string dh_trade_no { get; set; }
        public string bz { get; set; }
        public int flag_solved { get; set; }
        public int flag_type { get; set; }
        public int is_new_version { get; set; }
        public DateTime rq_create { get; set; }
    }
}
