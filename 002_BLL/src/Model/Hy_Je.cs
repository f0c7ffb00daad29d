namespace Model
{
    /// <summary>
    /// 会员储值余额：je_qm 本金，je_qm_zs 赠送
    /// </summary>
    public class Hy_Je
    {
        public decimal? je_qm { get; set; }
        public decimal? je_qm_zs { get; set; }
    }
}
