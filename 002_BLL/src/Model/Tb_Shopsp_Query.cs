/*
 * Carries one product to be labelled. Most fields are strings; dj_ls is a decimal and print_count
 * is an int, so both read as 0 until they are set.
 */
namespace Model
{
    /// <summary>
    /// 要打标签的商品
    /// </summary>
    public class Tb_Shopsp_Query
    {
        public string id { get; set; }
        public string id_sp { get; set; }
        public string bm { get; set; }
        public string barcode { get; set; }
        public string mc { get; set; }
        public string dw { get; set; }
        public string gg { get; set; }
        public string cd { get; set; }
        public decimal dj_ls { get; set; }

        /// <summary>
        /// 打印张数
        /// </summary>
        public int print_count { get; set; }
    }
}
