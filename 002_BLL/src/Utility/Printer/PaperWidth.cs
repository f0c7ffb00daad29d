namespace Utility
{
    /// <summary>
    /// 纸宽（毫米）。各处写法不同，同宽的名称值相同
    /// </summary>
    public enum PaperWidth
    {
        /// <summary>
        /// Aliases share values, so ToString may return any alias of that width; compare values,
        /// never names.
        /// </summary>
        宽58mm = 58, _58 = 58, W58 = 58, w58 = 58, mm58 = 58, Width58 = 58, PaperWidth58 = 58,
        宽76mm = 76, _76 = 76, W76 = 76, w76 = 76, mm76 = 76, Width76 = 76, PaperWidth76 = 76,
        宽80mm = 80, _80 = 80, W80 = 80, w80 = 80, mm80 = 80, Width80 = 80, PaperWidth80 = 80,
    }
}
