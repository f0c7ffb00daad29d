using System;

namespace Utility
{
    public static class DecimalExtension
    {
        /// <summary>
        /// 四舍五入到 digit 位小数
        /// </summary>
        public static decimal Digit(this decimal value, int digit = 2)
        {
            return Math.Round(value, digit, MidpointRounding.AwayFromZero);
        }

        public static decimal? Digit(this decimal? value, int digit = 2)
        {
            return value?.Digit(digit);
        }
    }
}
