namespace Model
{
    /// <summary>
    /// 会员积分余额
    /// </summary>
    public class Hy_Jf
    {
        public decimal? jf_qm { get; set; }
    }
}
