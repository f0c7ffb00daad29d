/*
 * Extension that converts a sequence into a list of another type by handing it to the shared
 * mapper.
 */
using System.Collections.Generic;
using System.Linq;

namespace Utility
{
    public static class EntityUtil
    {
        /// <summary>
        /// 按同名属性复制成新类型的列表（类型不同的属性不复制）：交给 004 的 JalriMex.CcTool.Utility.EntityUtil
        /// </summary>
        public static List<T> Mapper<T, S>(this IEnumerable<S> list) where T : new()
        {
            // ToList runs a lazy source exactly once before mapping. A null list throws here.
            return JalriMex.CcTool.Utility.EntityUtil.Mapper<T, S>(list.ToList());
        }
    }
}
