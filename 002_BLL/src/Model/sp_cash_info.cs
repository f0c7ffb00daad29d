/*
 * Flat row for one cost line of a product, sent with the bill. It holds product codes and names,
 * item codes and names, the pagent_* code, name and order fields, decimal quantity, amount and
 * price fields, and spec unit strings. Unset numbers read as 0 and unset strings as null.
 */
namespace Model
{
    /// <summary>
    /// 工价商品的成本行（随单上传）
    /// </summary>
    public class sp_cash_info
    {
        public int xh { get; set; }
        public string id_sp { get; set; }
        public string bm_sp { get; set; }
        public string mc_sp { get; set; }
        public string id_gj { get; set; }
        public string bm_ys { get; set; }
        public string mc_ys { get; set; }
        public string pagent_bm_ys { get; set; }
        public string pagent_mc_ys { get; set; }
        public int pagent_px { get; set; }
        public string bz { get; set; }
        public decimal gg_price { get; set; }
        public decimal spec_price_yj { get; set; }
        /// <summary>
        /// isbasegx, isgg, isnew, ispack and iszs are ints, not bools, so they are compared with
        /// numbers; an unset flag reads as 0.
        /// </summary>
        public int isbasegx { get; set; }
        public int isgg { get; set; }
        public int isnew { get; set; }
        public int ispack { get; set; }
        public int iszs { get; set; }
        public decimal sl { get; set; }
        public decimal je { get; set; }
        public decimal je_ys { get; set; }
        public string spgg_id_ggcap { get; set; }
        public string spgg_id_unit { get; set; }
        public string spgg_xs_unit { get; set; }
        public string spgg_xs_unittop { get; set; }
        public decimal spxx_cap { get; set; }
        public decimal spxx_cash { get; set; }
    }
}
