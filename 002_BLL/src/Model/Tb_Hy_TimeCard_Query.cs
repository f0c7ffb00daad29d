namespace Model
{
    /// <summary>
    /// 购买的次卡：mc 名称，times 次数，sl 数量，dj_xs 售价
    /// </summary>
    public class Tb_Hy_TimeCard_Query
    {
        public string id { get; set; }
        public string mc { get; set; }
        public string times { get; set; }
        public decimal sl { get; set; }
        public decimal dj_xs { get; set; }
    }
}
