/*
 * Promotion name with its decimal amount, as shown on receipts.
 */
namespace Model
{
    /// <summary>
    /// 小票上的促销：活动名与优惠金额
    /// </summary>
    public class cx_info
    {
        public string cx_name { get; set; }
        public decimal cx_je { get; set; }
    }
}
