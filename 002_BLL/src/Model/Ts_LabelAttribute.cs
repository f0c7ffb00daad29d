namespace Model
{
    /// <summary>
    /// 标签上的一项：LabelField 为商品字段（空为固定文字 LabelName，含 barcode 为条码）
    /// </summary>
    public class Ts_LabelAttribute
    {
        public string LabelField { get; set; }
        public string LabelName { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int Angle { get; set; }

        /// <summary>
        /// 条码类型（Model.Enums.NType）
        /// </summary>
        public int BarcodeFormat { get; set; }

        public string FontFamily { get; set; }

        /// <summary>
        /// 字号（像素）
        /// </summary>
        public float FontSize { get; set; }

        /// <summary>
        /// "1" 粗体
        /// </summary>
        public string FontStyle { get; set; }

        /// <summary>
        /// 1 左，2 右，其他居中
        /// </summary>
        public int TextAlign { get; set; }
    }
}
