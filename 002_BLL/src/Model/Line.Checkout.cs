/*
 * One part of the partial Line class; the C# compiler merges it with the parts in Line.Print.cs
 * and Tables.cs into a single type, so a property name must not repeat across those files. Holds
 * the pricing, promotion and cost-item fields a cart line carries at checkout and contains no
 * logic.
 */
namespace Model
{
    /// <summary>
    /// 收银行：价格、促销与结账用到的商品信息
    /// </summary>
    public partial class Line
    {
        /// <summary>
        /// 拓展会员价1、拓展会员价2
        /// </summary>
        public decimal dj_hy2 { get; set; }
        public decimal dj_hy3 { get; set; }

        /// <summary>
        /// 最低售价（0 为不限）
        /// </summary>
        public decimal dj_ls_min { get; set; }

        /// <summary>
        /// 折后金额：单价 × 折扣 × 数量
        /// </summary>
        public decimal je_zk { get; set; }

        /// <summary>
        /// 1：赠品
        /// </summary>
        public int isgiving { get; set; }

        #region 促销
        public decimal sl_cx { get; set; }
        /// <summary>
        /// A fresh line has an empty string here rather than null, and the same holds for
        /// id_billcx_zsz.
        /// </summary>
        public string id_billcx { get; set; } = "";
        public decimal sl_cx_zsz { get; set; }
        public string id_billcx_zsz { get; set; } = "";
        public string cx_examine { get; set; }
        public string cx_style_name { get; set; }
        public string cx_zh_group { get; set; }
        public string preferential { get; set; }
        public string style { get; set; }
        public bool exec_zs_cx { get; set; }
        #endregion

        #region 工价商品（成本行）
        /// <summary>
        /// Fields in this region have no initializers, so strings start null and numbers start at
        /// 0.
        /// </summary>
        public string id_gj { get; set; }
        public string id_yyyh { get; set; }
        public string bm_ys { get; set; }
        public string mc_ys { get; set; }
        public string pagent_bm_ys { get; set; }
        public string pagent_mc_ys { get; set; }
        public int pagent_px { get; set; }
        public decimal gg_price { get; set; }
        public decimal spec_price_yj { get; set; }
        public int isbasegx { get; set; }
        public int isgg { get; set; }
        public int isnew { get; set; }
        public int ispack { get; set; }
        public int iszs { get; set; }
        public string spgg_id_ggcap { get; set; }
        public string spgg_id_unit { get; set; }
        public string spgg_xs_unit { get; set; }
        public string spgg_xs_unittop { get; set; }
        public decimal spxx_cap { get; set; }
        public decimal spxx_cash { get; set; }
        #endregion
    }
}
