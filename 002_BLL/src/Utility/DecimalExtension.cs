/*
 * Extension methods for decimal and decimal? that pass the value and digit count unchanged to the
 * shared rounding routine.
 */
namespace Utility
{
    /// <summary>
    /// 四舍五入到 digit 位小数（缺省 2 位）：交给 004 的 JalriMex.CcTool.Utility.DecimalExtension
    /// </summary>
    public static class DecimalExtension
    {
        public static decimal Digit(this decimal value, int digit = 2)
        {
            return JalriMex.CcTool.Utility.DecimalExtension.Digit(value, digit);
        }

        /// <summary>
        /// The nullable overload lets decimal? amounts call Digit directly. Its result for null is
        /// decided by the routine it calls.
        /// </summary>
        public static decimal? Digit(this decimal? value, int digit = 2)
        {
            return JalriMex.CcTool.Utility.DecimalExtension.Digit(value, digit);
        }
    }
}
