/*
 * Maps goods category, shop and bill-header rows. Tb_Spfl and Tb_Shop carry [Table] names, while
 * Td_Bill_Head and its promotion subclass carry no table mapping.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace JalriMex.CcTool.Model
{
    /// <summary>
    /// 商品分类（tb_spfl）；id_parent、fl_path 为接口传入的名称
    /// </summary>
    [Table("tb_spfl")]
    public class Tb_Spfl
    {
        /// <summary>
        /// FrmMain adds a first category with id "-1" for all goods, and binds id as the combo
        /// value it sends as id_spfl.
        /// </summary>
        public string id { get; set; }

        public string bm { get; set; }

        public string mc { get; set; }

        public string id_father { get; set; }

        public string path { get; set; }

        public string id_parent { get; set; }

        public string fl_path { get; set; }
    }

    /// <summary>
    /// 门店（tb_shop）
    /// </summary>
    [Table("tb_shop")]
    public class Tb_Shop
    {
        public string id { get; set; }

        public string bm { get; set; }

        public string mc { get; set; }
    }

    /// <summary>
    /// 单据抬头
    /// </summary>
    public class Td_Bill_Head
    {
        public string id { get; set; }

        public string dh { get; set; }

        public string rq { get; set; }

        public string bz { get; set; }

        public string mc_zdr { get; set; }

        public string name_create { get; set; }

        public string mc_shop { get; set; }
    }

    /// <summary>
    /// 促销单抬头
    /// </summary>
    public class Td_Bill_Head_Cxd : Td_Bill_Head
    {
        /// <summary>
        /// The promotion header adds only state to the common bill fields.
        /// </summary>
        public string state { get; set; }
    }
}
