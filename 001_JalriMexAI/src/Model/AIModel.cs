using System.Collections.Generic;

namespace JalriMex.AI
{
    /// <summary>
    /// AI识别返回：ctg 商品名称，top5 每项为 [置信度, 名称]
    /// </summary>
    public class AIModel
    {
        public List<string> ctg { get; set; }

        public List<List<string>> top5 { get; set; }

        /// <summary>图片特征</summary>
        public string feature { get; set; }
    }

    /// <summary>
    /// 识别结果（传给宿主，销售后传回学习）
    /// </summary>
    public class AIResult
    {
        /// <summary>识别到的商品</summary>
        public List<AIItem> items { get; set; } = new List<AIItem>();

        /// <summary>图片特征</summary>
        public string feature { get; set; }

        /// <summary>销售的商品名称</summary>
        public string sales_name { get; set; }

        /// <summary>销售的商品置信度</summary>
        public decimal sales_sim { get; set; }
    }

    /// <summary>
    /// 识别到的商品
    /// </summary>
    public class AIItem
    {
        public string name { get; set; }

        /// <summary>置信度</summary>
        public decimal sim { get; set; }
    }
}
