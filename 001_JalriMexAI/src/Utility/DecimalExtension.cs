using System;

namespace JalriMex.AI
{
    /// <summary>
    /// 数值
    /// </summary>
    public static class DecimalExtension
    {
        /// <summary>保留小数位（四舍五入）</summary>
        public static decimal Digit(this decimal value, int digit)
        {
            return Math.Round(value, digit, MidpointRounding.AwayFromZero);
        }
    }
}
