namespace Model
{
    /// <summary>
    /// 积分抵现结果：剩余积分
    /// </summary>
    public class hyPay_Jf_dx
    {
        public decimal jf_qm { get; set; }
    }
}
