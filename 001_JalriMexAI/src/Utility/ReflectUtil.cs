/*
 * Returns an enum value's Description text, falling back to the member name; a value with no named
 * member yields null.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace JalriMex.AI
{
    /// <summary>
    /// 反射
    /// </summary>
    public class ReflectUtil
    {
        /// <summary>枚举值的描述（无描述时为名称）</summary>
        public static string GetEnumDescription(Type type, object value)
        {
            var name = Enum.GetName(type, value);
            var description = name == null ? null : type.GetField(name).GetCustomAttribute<DescriptionAttribute>();
            return description?.Description ?? name;
        }
    }
}
