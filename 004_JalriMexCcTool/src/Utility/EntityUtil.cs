/*
 * Reflection and conversion helpers. Mapper builds a new TOut and fills each writable public
 * property whose name matches a readable one of TIn and whose type accepts its value; the list
 * form maps element by element. ModelComparer compares Tb_Shopsp items value by value across all
 * readable public properties, read by reflection on every call.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace JalriMex.CcTool.Utility
{
    /// <summary>
    /// 实体复制：同名、类型可赋值的公共属性逐个复制（浅复制）
    /// </summary>
    public class EntityUtil
    {
        public static TOut Mapper<TOut, TIn>(TIn source) where TOut : new()
        {
            if (source == null)
            {
                return default(TOut);
            }
            var target = new TOut();
            // Indexers are skipped because GetValue without index arguments would throw on them;
            // properties come from TIn, so extra ones on a subclass instance passed as TIn are not
            // copied.
            foreach (var prop in typeof(TIn).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
            {
                var to = typeof(TOut).GetProperty(prop.Name, BindingFlags.Public | BindingFlags.Instance);
                // No conversion is done: a string value fits an object property, but an int does
                // not fit a long one and is skipped, leaving whatever TOut's constructor set.
                if (to != null && to.CanWrite && to.PropertyType.IsAssignableFrom(prop.PropertyType))
                {
                    to.SetValue(target, prop.GetValue(source));
                }
            }
            return target;
        }

        public static List<TOut> Mapper<TOut, TIn>(List<TIn> source) where TOut : new()
        {
            // A null list gives an empty list, and a null element maps to default(TOut).
            return source?.Select(t => Mapper<TOut, TIn>(t)).ToList() ?? new List<TOut>();
        }
    }

    /// <summary>
    /// 金额保留小数（四舍五入）
    /// </summary>
    public static class DecimalExtension
    {
        public static decimal Digit(this decimal value, int digits)
        {
            // 2.345 to 2 digits gives 2.35 and -2.345 gives -2.35, where Math.Round's default
            // banker's rounding would give 2.34.
            return System.Math.Round(value, digits, System.MidpointRounding.AwayFromZero);
        }

        public static decimal? Digit(this decimal? value, int digits)
        {
            return value?.Digit(digits);
        }
    }

    /// <summary>
    /// 文本与字节（UTF-8）
    /// </summary>
    public class CodingUtil
    {
        public static byte[] StringToBytes(string text)
        {
            return System.Text.Encoding.UTF8.GetBytes(text ?? "");
        }

        public static string BytesToString(byte[] bytes)
        {
            return bytes == null ? "" : System.Text.Encoding.UTF8.GetString(bytes);
        }
    }

    /// <summary>
    /// 商品比较：所有公共属性值都相等才算重复
    /// </summary>
    public class ModelComparer : IEqualityComparer<JalriMex.CcTool.Model.Tb_Shopsp>
    {
        public bool Equals(JalriMex.CcTool.Model.Tb_Shopsp x, JalriMex.CcTool.Model.Tb_Shopsp y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }
            if (x == null || y == null || x.GetType() != y.GetType())
            {
                return false;
            }
            return Values(x).SequenceEqual(Values(y));
        }

        public int GetHashCode(JalriMex.CcTool.Model.Tb_Shopsp obj)
        {
            // Uses the same values as Equals, so equal items hash alike; overflow wraps in the
            // default unchecked context. Values null and 5 give (17*31+0)*31+5 = 16342.
            return obj == null ? 0 : Values(obj).Aggregate(17, (h, v) => h * 31 + (v?.GetHashCode() ?? 0));
        }

        private static IEnumerable<object> Values(object obj)
        {
            return obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .Select(p => p.GetValue(obj));
        }
    }
}
