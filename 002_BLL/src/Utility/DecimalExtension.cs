using System;

namespace Utility
{
    public static class DecimalExtension
    {
        /// <summary>
        /// 四舍五入到 digit 位小数
        /// </summary>
        public static decimal Digit(this decimal value, int digit)
        {
            return Math.Round(value, digit, MidpointRounding.AwayFromZero);
        }
    }
}
