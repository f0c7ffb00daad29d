/*
 * Collects conditions and applies them together to rows already in memory; nothing is turned into
 * SQL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace DAL
{
    /// <summary>
    /// 查询条件：各条件相与，读出后在内存中筛选
    /// </summary>
    public class Where<T>
    {
        private readonly List<Func<T, bool>> predicates = new List<Func<T, bool>>();

        public Where<T> And(Expression<Func<T, bool>> predicate)
        {
            // Compiled once here, not once per row; returning this lets calls chain.
            predicates.Add(predicate.Compile());
            return this;
        }

        public List<T> Filter(IEnumerable<T> list)
        {
            // With no conditions All is true, so every item is kept.
            return list.Where(t => predicates.All(p => p(t))).ToList();
        }
    }
}
