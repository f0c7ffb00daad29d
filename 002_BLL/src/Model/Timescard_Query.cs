/*
 * Member times-card row: card identity, the usable product, a decimal price and int counters for
 * times in, out and remaining.
 */
namespace Model
{
    /// <summary>
    /// 会员次卡（余次、本次使用）
    /// </summary>
    public class Timescard_Query
    {
        public string id { get; set; }
        public string timecard_name { get; set; }
        /// <summary>
        /// 可用此卡的商品
        /// </summary>
        public string id_sp { get; set; }
        public decimal dj_xs { get; set; }
        public int times_in { get; set; }
        public int times_out { get; set; }
        public int times_qm { get; set; }

        /// <summary>
        /// 本次次数
        /// </summary>
        public int num { get; set; }

        /// <summary>
        /// num_total and times_qm_total are set independently of num and times_qm. Nothing in this
        /// class derives one from the other.
        /// </summary>
        public int num_total { get; set; }
        public int times_qm_total { get; set; }
    }
}
