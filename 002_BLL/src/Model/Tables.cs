/*
 * Row types for the local tables, the Line part holding identity, quantity and points, and the
 * goods sent with a payment. They are plain data with no checks. Tb_Pay.flag_type values 1, 3, 4
 * and 5 are the PayType values, and money is decimal everywhere except PayGoods.price, an int in
 * fen.
 */
namespace Model
{
    /// <summary>
    /// 支付方式（tb_pay）
    /// </summary>
    public class Tb_Pay
    {
        public string id { get; set; }
        /// <summary>
        /// 编码（99 积分抵现，97 会员券，94 团购券 …）
        /// </summary>
        public string bm { get; set; }
        public string mc { get; set; }
        /// <summary>
        /// 1 现金，3 储值卡，88 线上支付 …
        /// </summary>
        public int flag_type { get; set; }
        /// <summary>
        /// 1：此支付方式不积分
        /// </summary>
        public int flag_nojf { get; set; }
    }

    /// <summary>
    /// 本机参数（ts_local）
    /// </summary>
    public class Ts_Local
    {
        public string bm { get; set; }
        /// <summary>
        /// Always a string; callers convert numbers or flags themselves.
        /// </summary>
        public string value { get; set; }
    }

    /// <summary>
    /// 用户（tb_user）
    /// </summary>
    public class Tb_User
    {
        public string id { get; set; }
        public string name { get; set; }
        public string pwd { get; set; }
        /// <summary>
        /// bm below reads and writes this same field, so setting either changes both, and data
        /// keyed by bm or by code fills the one value.
        /// </summary>
        public string code { get; set; }
        /// <summary>
        /// 编码，即 code
        /// </summary>
        public string bm { get { return code; } set { code = value; } }
        public string username { get; set; }
    }

    /// <summary>
    /// 门店（tb_shop）
    /// </summary>
    public class Tb_Shop
    {
        public string id { get; set; }
        public string mc { get; set; }
        public string bm { get; set; }
        public string address { get; set; }
        public string bz { get; set; }
    }

    /// <summary>
    /// 门店商品（tb_shopsp）
    /// </summary>
    public class Tb_Shopsp
    {
        public string id { get; set; }
        public string id_sp { get; set; }
        public string id_spfl { get; set; }
        public string bm { get; set; }
        public string barcode { get; set; }
        public string mc { get; set; }
        public string gg { get; set; }
        public string dw { get; set; }
        public decimal dj_ls { get; set; }
        public decimal sl_kc { get; set; }
        /// <summary>
        /// 会员价、拓展会员价1、拓展会员价2（0 为未设）
        /// </summary>
        public decimal dj_hy { get; set; }
        public decimal dj_hy2 { get; set; }
        public decimal dj_hy3 { get; set; }
        /// <summary>
        /// 最低售价（0 为不限）
        /// </summary>
        public decimal dj_ls_min { get; set; }
        public int flag_czfs { get; set; }
    }

    /// <summary>
    /// 促销（tb_promote）：单品特价为 style dp、preferential tj，id_object 为商品 id_sp，result_1 为特价
    /// </summary>
    public class Tb_Promote
    {
        public string id_bill { get; set; }
        public string rule_name { get; set; }
        public string style { get; set; }
        public string preferential { get; set; }
        public string id_object { get; set; }
        /// <summary>
        /// For a dp/tj row this is the price itself, so result_1 8.5 means the item sells at 8.5.
        /// </summary>
        public decimal result_1 { get; set; }
    }

    /// <summary>
    /// 不上传的零售单（td_noload_ls）
    /// </summary>
    public class Td_Noload_Ls
    {
        public string id { get; set; }
        public string dh { get; set; }
        /// <summary>
        /// Stored as text, not as a DateTime.
        /// </summary>
        public string rq { get; set; }
        public string bz { get; set; }
    }

    /// <summary>
    /// 收银行（购物车中的商品）
    /// </summary>
    public partial class Line
    {
        /// <summary>
        /// The other Line parts are in Line.Checkout.cs and Line.Print.cs; this part adds identity,
        /// quantity, payable amount and points.
        /// </summary>
        public string id { get; set; }
        public string id_sp { get; set; }
        public string id_spfl { get; set; }
        public string barcode { get; set; }
        /// <summary>
        /// A decimal, so weighed quantities such as 0.35 fit.
        /// </summary>
        public decimal sl { get; set; }
        public decimal je_ys { get; set; }
        public decimal jf_sp { get; set; }
        public decimal jf_yd { get; set; }
    }

    /// <summary>
    /// 支付时上送的商品
    /// </summary>
    public class PayGoods
    {
        public string goods_id { get; set; }
        /// <summary>
        /// quantity is a whole number, and price below is in fen, so 12.50 yuan is sent as 1250.
        /// </summary>
        public int quantity { get; set; }
        /// <summary>
        /// 分
        /// </summary>
        public int price { get; set; }
    }
}
