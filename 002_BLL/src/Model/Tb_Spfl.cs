namespace Model
{
    /// <summary>
    /// 商品分类（tb_spfl）
    /// </summary>
    public class Tb_Spfl
    {
        public string id { get; set; }
        public string bm { get; set; }
        public string mc { get; set; }

        /// <summary>
        /// 分类路径
        /// </summary>
        public string path { get; set; }

        /// <summary>
        /// 1：小票上不打印此类称重商品的数量、单价
        /// </summary>
        public int flag_noprintzl { get; set; }
    }
}
