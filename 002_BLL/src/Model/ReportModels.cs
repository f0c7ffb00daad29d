/*
 * Row shapes for the cashier report, the product sales summary and shift product sales; only
 * SybbModel carries Property headers.
 */
namespace Model
{
    /// <summary>
    /// 收银报表的一行，各列的表头在 Property 上（"名称:支付方式类型" 取该支付方式的名称）；最后一行为合计
    /// </summary>
    public class SybbModel
    {
        [Property("序号")]
        public string xh { get; set; }

        [Property("收银员")]
        public string mc_user { get; set; }

        /// <summary>
        /// The number after the colon matches PayType: Cash 1, Coupon 3, AliPay 4, WxPay 5, here
        /// and in the columns below.
        /// </summary>
        [Property("现金:1")]
        public decimal je_xj { get; set; }

        [Property("储值卡:3")]
        public decimal je_czk { get; set; }

        [Property("支付宝:4")]
        public decimal je_zfb { get; set; }

        [Property("微信:5")]
        public decimal je_wx { get; set; }

        [Property("合计")]
        public decimal je_total { get; set; }
    }

    /// <summary>
    /// 商品销售汇总的一行；最后一行为合计
    /// </summary>
    public class CpxshzModel
    {
        /// <summary>
        /// sl is a decimal, so fractional quantities are kept.
        /// </summary>
        public string mc { get; set; }
        public decimal sl { get; set; }
        public decimal je_ss { get; set; }
    }

    /// <summary>
    /// 交班商品销售：按商品（mc、dw）或按分类（mc_spfl）
    /// </summary>
    public class Nextshift_SpSale
    {
        public string mc { get; set; }
        public string dw { get; set; }
        public string mc_spfl { get; set; }
        public decimal sl { get; set; }
        public decimal je { get; set; }
    }
}
