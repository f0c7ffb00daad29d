namespace JalriMex.AI
{
    /// <summary>
    /// 商品（tb_shopsp）
    /// </summary>
    public class GoodsModel
    {
        /// <summary>名称</summary>
        public string mc { get; set; }
    }
}
