/*
 * Object tree that an online template's attribute JSON maps onto: modules hold rows, rows hold
 * components, and a grid component holds thead and tbody tables made of rows and columns, each
 * column with its own style. Every list property starts empty, so a freshly built node has no null
 * lists.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Model.Other
{
    /// <summary>
    /// 在线打印模板的一个模块（tb_print_template.attribute 为其列表的 JSON）
    /// </summary>
    public class PrintTemplateOnlineAttr
    {
        public int moduleId { get; set; }

        /// <summary>
        /// 明细下是否打印商品备注
        /// </summary>
        public bool ishowbz { get; set; }

        public List<PrintTemplateRow> rows { get; set; } = new List<PrintTemplateRow>();
    }

    /// <summary>
    /// 模块中的一行
    /// </summary>
    public class PrintTemplateRow
    {
        /// <summary>
        /// 行前空行数（n 为 n-1 行）
        /// </summary>
        public int blankNumber { get; set; }

        /// <summary>
        /// 行后打印虚线
        /// </summary>
        public bool showLine { get; set; }

        public List<Component> components { get; set; } = new List<Component>();
    }

    /// <summary>
    /// 行中的组件：text（文字，按 placeholder 取值）、gridShowChildren（明细表）、logo/img（图片）
    /// </summary>
    public class Component
    {
        public string type { get; set; }
        public string label { get; set; }
        public string user_label { get; set; }
        public string value { get; set; }
        public string user_value { get; set; }
        public string placeholder { get; set; }
        public bool isShow { get; set; }
        public bool ischeck { get; set; }
        /// <summary>
        /// An int here, but a string in TableColumn, where it holds a percentage.
        /// </summary>
        public int width { get; set; }
        /// <summary>
        /// No initializer, so this can be null, unlike TableColumn.valueStyle, which starts as a
        /// new ValueStyle.
        /// </summary>
        public ValueStyle valueStyle { get; set; }
        public TableSet thead { get; set; }
        public TableSet tbody { get; set; }
    }

    /// <summary>
    /// 文字样式：fontSize 为字号级别（1 为基本字号），align 为 left/center/right
    /// </summary>
    public class ValueStyle
    {
        /// <summary>
        /// Defaults to "1", the base size level, and align starts empty rather than null.
        /// </summary>
        public string fontSize { get; set; } = "1";
        public string align { get; set; } = "";
        public string fontWeight { get; set; }
        /// <summary>
        /// StringAlignment from System.Drawing: Near, Center or Far.
        /// </summary>
        public StringAlignment offset { get; set; }
        public int imgWidth { get; set; }
        public int imgHeight { get; set; }
    }

    /// <summary>
    /// 明细表的表头或表体
    /// </summary>
    public class TableSet
    {
        public List<TableRow> tableRowSet { get; set; } = new List<TableRow>();
    }

    public class TableRow
    {
        public List<TableColumn> columnSet { get; set; } = new List<TableColumn>();
    }

    /// <summary>
    /// 明细表的一列：width 为所占百分比
    /// </summary>
    public class TableColumn
    {
        public string placeholder { get; set; }
        public string value { get; set; }
        public string alias { get; set; }
        /// <summary>
        /// Held as a string, so the percentage must be parsed before any arithmetic.
        /// </summary>
        public string width { get; set; }
        public bool isShow { get; set; }
        public bool editState { get; set; }
        public ValueStyle valueStyle { get; set; } = new ValueStyle();
    }
}
