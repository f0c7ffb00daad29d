namespace JalriMex.AI
{
    /// <summary>
    /// 实体
    /// </summary>
    public class EntityUtil
    {
        /// <summary>按同名属性复制为新实体（浅复制）</summary>
        public static TOut Mapper<TOut, TIn>(TIn model) where TOut : new()
        {
            var result = new TOut();
            foreach (var to in typeof(TOut).GetProperties())
            {
                var from = typeof(TIn).GetProperty(to.Name);
                if (to.CanWrite && from != null && from.CanRead && to.PropertyType.IsAssignableFrom(from.PropertyType))
                {
                    to.SetValue(result, from.GetValue(model));
                }
            }
            return result;
        }
    }
}
