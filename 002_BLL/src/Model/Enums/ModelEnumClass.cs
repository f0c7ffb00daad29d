namespace Model.Enums
{
    /// <summary>
    /// 按 id 查询的条件
    /// </summary>
    public class ModelEnumClass<T>
    {
        public ModelEnumClass(T id)
        {
            this.id = id;
        }

        public T id { get; }
    }
}
