using System.Collections.Generic;
using System.Linq;

namespace Utility
{
    public static class EntityUtil
    {
        /// <summary>
        /// 按同名属性复制成新类型的列表（类型不同的属性不复制）
        /// </summary>
        public static List<T> Mapper<T, S>(this IEnumerable<S> list) where T : new()
        {
            var pairs = (from s in typeof(S).GetProperties()
                         join t in typeof(T).GetProperties() on s.Name equals t.Name
                         where s.CanRead && t.CanWrite && t.PropertyType.IsAssignableFrom(s.PropertyType)
                         select new { s, t }).ToList();
            return list.Select(item =>
            {
                var target = new T();
                pairs.ForEach(p => p.t.SetValue(target, p.s.GetValue(item)));
                return target;
            }).ToList();
        }
    }
}
