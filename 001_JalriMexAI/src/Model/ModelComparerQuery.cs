/*
 * Treats two recognized items as equal when their names match, so set operations such as Distinct
 * keep one per name.
 */
using System.Collections.Generic;

namespace JalriMex.AI
{
    /// <summary>
    /// 识别到的商品比较：名称相同即为同一商品
    /// </summary>
    public class ModelComparerQuery : IEqualityComparer<AIItem>
    {
        public bool Equals(AIItem x, AIItem y) => x?.name == y?.name;

        public int GetHashCode(AIItem obj) => obj?.name?.GetHashCode() ?? 0;
    }
}
