namespace Model
{
    /// <summary>
    /// 购买的会员等级
    /// </summary>
    public class buy_hyfl
    {
        public string id_hyfl { get; set; }
        public string mc_hyfl { get; set; }

        /// <summary>
        /// 有效期
        /// </summary>
        public string expired_yearhy { get; set; }
    }
}
