/*
 * Carries the identifier of a single group-buy coupon redemption.
 */
namespace Model
{
    /// <summary>
    /// 团购券的一次核销
    /// </summary>
    public class douyinVerify_Result
    {
        public string verify_id { get; set; }
    }
}
