/*
 * Gives reflection helpers used by forms: find and construct an implementation by class name, map
 * enum descriptions to names, collect ModelAttribute-marked properties, and copy a list into a
 * DataTable.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms.Model;

namespace System.Windows.Forms.Utility
{
    /// <summary>
    /// 反射辅助
    /// </summary>
    public class ReflectUtil
    {
        /// <summary>
        /// 按名称创建实现 T 的类：类名为 prefix + name + suffix（不分大小写），找不到返回 null
        /// </summary>
        public static T Create<T>(string name, string prefix, string suffix) where T : class
        {
            string className = prefix + name + suffix;
            // Only T's own assembly is searched, and the first concrete, assignable match wins.
            // For example, name "dh" with prefix "ScaleModel" and suffix "BLL" would match a class
            // named ScaleModelDHBLL.
            var type = typeof(T).Assembly.GetTypes().FirstOrDefault(t => t.IsClass && !t.IsAbstract && typeof(T).IsAssignableFrom(t)
                && t.Name.Equals(className, StringComparison.OrdinalIgnoreCase));
            // The type needs a public parameterless constructor, or CreateInstance throws.
            return type == null ? null : (T)Activator.CreateInstance(type);
        }

        /// <summary>
        /// 枚举的描述（键）与名称（值）
        /// </summary>
        public static Dictionary<string, string> GetEnumDescription<T>() where T : struct
        {
            var dict = new Dictionary<string, string>();
            foreach (var field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                // The public static fields of an enum are its members, and a member without a
                // Description is keyed by its name. BILLTYPE gives {"特价单": "BTNTJD", "促销单":
                // "BTNCXD"}; if a description repeats, the later member's name is kept.
                var description = field.GetCustomAttribute<DescriptionAttribute>()?.Description ?? field.Name;
                dict[description] = field.Name;
            }
            return dict;
        }

        /// <summary>
        /// 标有 ModelAttribute 的属性及其特性（按声明顺序）
        /// </summary>
        public static Dictionary<PropertyInfo, ModelAttribute> GetModelAttribute<T>()
        {
            var dict = new Dictionary<PropertyInfo, ModelAttribute>();
            // Inherited public properties count too, so subclasses of Tb_Shopsp get its marked
            // columns.
            foreach (var prop in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var att = prop.GetCustomAttribute<ModelAttribute>();
                if (att != null)
                {
                    dict.Add(prop, att);
                }
            }
            return dict;
        }

        /// <summary>
        /// 列表转为表格（每个公共属性一列）
        /// </summary>
        public static DataTable GetData<T>(List<T> list)
        {
            var table = new DataTable();
            var props = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (var prop in props)
            {
                // DataTable columns cannot be Nullable<T>, so decimal? becomes a decimal column.
                table.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
            }
            foreach (var item in list)
            {
                // Null values become DBNull, and an empty list yields the columns with no rows.
                table.Rows.Add(props.Select(p => p.GetValue(item) ?? DBNull.Value).ToArray());
            }
            return table;
        }
    }
}
