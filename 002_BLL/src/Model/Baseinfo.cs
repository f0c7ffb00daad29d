namespace Model
{
    /// <summary>
    /// 会员资料（tb_hy 的列）
    /// </summary>
    public class Baseinfo
    {
        public string id { get; set; }
        public string id_hyfl { get; set; }
        public string membercard { get; set; }
        public string name { get; set; }
        public string phone { get; set; }

        /// <summary>
        /// 会员折扣，1 为不打折
        /// </summary>
        public decimal zk { get; set; } = 1;

        /// <summary>
        /// 会员优惠类型（YHLX）：1 会员折扣，2 会员价，3 拓展会员价1，其余 拓展会员价2
        /// </summary>
        public int flag_yhlx { get; set; }
    }
}
