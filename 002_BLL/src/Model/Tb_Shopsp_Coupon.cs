/*
 * Plain property bag for one goods line of a coupon request. The quantity and amount fields are
 * non-nullable decimals and xh is an int, so unset values read as 0.
 */
namespace Model
{
    /// <summary>
    /// 用券、送券请求中的一行商品
    /// </summary>
    public class Tb_Shopsp_Coupon
    {
        public int xh { get; set; }
        public string sp { get; set; }
        public string bm_sp { get; set; }
        public string mc_sp { get; set; }
        public string barcode { get; set; }
        public string sp_type { get; set; }
        public decimal sl { get; set; }
        public decimal dj { get; set; }
        public decimal je { get; set; }
        public decimal je_pay { get; set; }
    }
}
