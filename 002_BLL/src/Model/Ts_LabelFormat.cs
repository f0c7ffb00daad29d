/*
 * Label layout row whose sizes, margins, grid counts and spacings are all held as strings, so
 * callers must parse them before doing arithmetic. Designfile holds the serialized list of label
 * items.
 */
namespace Model
{
    /// <summary>
    /// 标签格式（ts_labelformat）：尺寸、边距、间距以 1/100 英寸计；Designfile 为 Ts_LabelAttribute 列表的 JSON
    /// </summary>
    public class Ts_LabelFormat
    {
        public string id { get; set; }
        public string name { get; set; }
        public string Width { get; set; }
        public string Height { get; set; }
        public string Left_margin { get; set; }
        public string Right_margin { get; set; }
        public string Top_margin { get; set; }
        public string Bottom_margin { get; set; }
        public string Column_num { get; set; }
        public string Row_num { get; set; }
        public string Column_spacing { get; set; }
        public string Row_spacing { get; set; }
        public string UnitConvert { get; set; }
        public string Designfile { get; set; }
    }
}
