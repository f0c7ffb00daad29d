/*
 * Maps goods rows to tables through [Table]. Tb_Shopsp, its column-identical Tmp subclass and the
 * Ext subclass differ only in table name and in Ext's two extra ids. [Model] marks the properties
 * shown as grid columns, with header, width and alignment; unmarked properties still carry data,
 * and ReflectUtil.GetData turns every public property into a column.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Windows.Forms;
using System.Windows.Forms.Model;

namespace JalriMex.CcTool.Model
{
    /// <summary>
    /// 传秤商品（tb_shopsp_cc），也用于商品查询结果
    /// </summary>
    [Table("tb_shopsp_cc")]
    public class Tb_Shopsp
    {
        /// <summary>
        /// FrmMain.Goods sends only rows with check set, or every transfer item when no row is
        /// checked.
        /// </summary>
        [Model(Name = "选择", Width = 60)]
        public bool check { get; set; }

        public int xh { get; set; }

        public string id { get; set; }

        public string id_sp { get; set; }

        [Model(Name = "条码", Width = 120)]
        public string barcode { get; set; }

        [Model(Name = "编码", Width = 100)]
        public string bm { get; set; }

        [Model(Name = "名称", Width = 160)]
        public string mc { get; set; }

        public string zjm { get; set; }

        /// <summary>
        /// The price columns are right-aligned so that figures line up.
        /// </summary>
        [Model(Name = "零售价", Width = 80, Alignment = DataGridViewContentAlignment.MiddleRight)]
        public decimal dj_ls { get; set; }

        /// <summary>
        /// Nullable, unlike the other prices, so an absent value stays null; ReflectUtil.GetData
        /// gives it a decimal column holding DBNull.
        /// </summary>
        public decimal? dj_ls_old { get; set; }

        [Model(Name = "特价", Width = 80, Alignment = DataGridViewContentAlignment.MiddleRight)]
        public decimal dj_tj { get; set; }

        public decimal dj_hy { get; set; }

        public decimal dj_yj { get; set; }

        public decimal dj_cx { get; set; }

        public decimal dj_jh { get; set; }

        public decimal dj_pf { get; set; }

        public decimal dj_hy2 { get; set; }

        public decimal dj_hy3 { get; set; }

        [Model(Name = "单位", Width = 60)]
        public string dw { get; set; }

        /// <summary>
        /// Stored as a byte code, while mc_czfs holds the text shown in the grid.
        /// </summary>
        public byte flag_czfs { get; set; }

        [Model(Name = "称重方式", Width = 80)]
        public string mc_czfs { get; set; }

        /// <summary>
        /// FrmMain.Goods overwrites plu with barcode on each checked row before sending.
        /// </summary>
        [Model(Name = "PLU", Width = 80)]
        public string plu { get; set; }

        /// <summary>
        /// FrmMain.Goods fills rj from the transfer item with the same barcode, or sets null when
        /// none matches.
        /// </summary>
        [Model(Name = "热键", Width = 60)]
        public string rj { get; set; }

        /// <summary>
        /// yxq is an int grid column, while bzq below is a separate string.
        /// </summary>
        [Model(Name = "保质期", Width = 60)]
        public int yxq { get; set; }

        public string bzq { get; set; }

        [Model(Name = "分类", Width = 100)]
        public string mc_spfl { get; set; }

        public string id_spfl { get; set; }

        public string bm_spfl { get; set; }

        public string path_spfl { get; set; }

        public string spzh { get; set; }

        public string tare { get; set; }

        public string gg { get; set; }

        public string cd { get; set; }

        public string bz { get; set; }

        public string brand { get; set; }

        public string color { get; set; }

        public string size { get; set; }

        public string rq_tj_b { get; set; }

        public string rq_tj_e { get; set; }

        public string cx_start { get; set; }

        public string cx_end { get; set; }

        public string cx_time_b { get; set; }

        public string cx_time_e { get; set; }

        public int flag_state { get; set; }

        public int flag_delete { get; set; }

        public string mc_state { get; set; }

        public string id_gys { get; set; }

        public string bm_gys { get; set; }

        public string mc_gys { get; set; }

        public string bm_gz { get; set; }

        public string lablecode { get; set; }

        public string qrcode { get; set; }

        public string name_shop { get; set; }

        public string bm_shop { get; set; }

        public string pic_path { get; set; }

        public string rq_create { get; set; }

        public long nlast { get; set; }
    }

    /// <summary>
    /// 传秤商品临时表（tb_shopsp_cc_tmp，列与 tb_shopsp_cc 相同）
    /// </summary>
    [Table("tb_shopsp_cc_tmp")]
    public class Tb_Shopsp_Tmp : Tb_Shopsp
    {
    }

    /// <summary>
    /// 商品档案（tb_shopsp）
    /// </summary>
    [Table("tb_shopsp")]
    public class Tb_Shopsp_Ext : Tb_Shopsp
    {
        /// <summary>
        /// Only the tb_shopsp mapping has these two fields; Tb_Shopsp_Tmp adds nothing.
        /// </summary>
        public string id_shop { get; set; }

        public string id_kcsp { get; set; }
    }
}
