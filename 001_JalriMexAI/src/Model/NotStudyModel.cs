namespace JalriMex.AI
{
    /// <summary>
    /// 不学习（不展示）的商品
    /// </summary>
    public class NotStudyModel
    {
        /// <summary>商品id（tb_shopsp.id）</summary>
        public string id { get; set; }

        /// <summary>名称</summary>
        public string mc { get; set; }
    }
}
