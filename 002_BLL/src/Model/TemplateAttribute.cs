/*
 * Describes one item of a local print template: its fixed text or source field, font, alignment,
 * size, visibility, section and name.
 */
namespace Model
{
    /// <summary>
    /// 本机打印模板的一项（Ts_Print_Template.Attribute 的元素）
    /// </summary>
    public class TemplateAttribute
    {
        public string Text { get; set; }

        /// <summary>
        /// 取值的字段（head_dh、detail_mc、total_ys …）
        /// </summary>
        public string Field { get; set; }

        public string FontFamily { get; set; }
        public int FontSize { get; set; }
        public bool Bold { get; set; }

        /// <summary>
        /// "0" 左，"1" 中，"2" 右
        /// </summary>
        public string textalign { get; set; }

        /// <summary>
        /// Width and Height are ints and read as 0 when the item's JSON omits them.
        /// </summary>
        public int Width { get; set; }
        public int Height { get; set; }
        /// <summary>
        /// Visible defaults to false, so an item whose JSON leaves it out counts as hidden.
        /// </summary>
        public bool Visible { get; set; }

        /// <summary>
        /// 所在部分：head、detail、total、foot
        /// </summary>
        public string Data { get; set; }

        public string Name { get; set; }
    }
}
