/*
 * Another part of Line, holding the item identity, prices, discounts, promotion amounts and flags
 * that receipts print. Only zk and id_timecard have initializers; everything else starts at null
 * or zero. flag_zs here and isgiving in Line.Checkout.cs are independent properties, so setting
 * one leaves the other unchanged.
 */
namespace Model
{
    /// <summary>
    /// 收银行：打印用到的商品与价格信息
    /// </summary>
    public partial class Line
    {
        public int xh { get; set; }
        public string id_shopsp { get; set; }
        public string bm { get; set; }
        public string mc { get; set; }
        public string gg { get; set; }
        public string dw { get; set; }
        public string color { get; set; }
        public string size { get; set; }
        public string bz { get; set; }

        /// <summary>
        /// 套餐内容（MealItem 列表的 JSON）
        /// </summary>
        public string taocan { get; set; }

        /// <summary>
        /// dj, dj_ls and dj_hy are separate values; none is derived from another inside Line.
        /// </summary>
        public decimal dj { get; set; }
        public decimal dj_ls { get; set; }
        public decimal dj_hy { get; set; }

        /// <summary>
        /// 特价，0 为无
        /// </summary>
        public decimal dj_tj { get; set; }

        /// <summary>
        /// Starts at 1, so a new line is undiscounted: with dj 10 and sl 2 the je_zk rule gives 20,
        /// not 0.
        /// </summary>
        public decimal zk { get; set; } = 1;
        public decimal je { get; set; }
        public decimal je_yh { get; set; }
        public decimal je_yh_cx { get; set; }
        public decimal je_yh_cx_zsz { get; set; }
        public decimal je_yh_total { get; set; }
        public decimal je_yh_fp { get; set; }
        public string rulename_cx { get; set; }
        public string rulename_cx_zsz { get; set; }
        /// <summary>
        /// Empty string rather than null on a new line.
        /// </summary>
        public string id_timecard { get; set; } = "";

        /// <summary>
        /// 赠品
        /// </summary>
        public bool flag_zs { get; set; }

        /// <summary>
        /// 0 计件，1 称重，2 计价
        /// </summary>
        public int flag_czfs { get; set; }

        /// <summary>
        /// 1：手工改价
        /// </summary>
        public int flag_dj { get; set; }

        /// <summary>
        /// 1：手工折扣
        /// </summary>
        public int flag_zk { get; set; }

        /// <summary>
        /// 电子秤条码类型（zl_je、je_zl …）
        /// </summary>
        public string dzc_type { get; set; }
    }
}
