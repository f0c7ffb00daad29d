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
    }
}
