namespace Model
{
    /// <summary>
    /// 结账时自动打印标签的商品（ts_autoprintlable_sp）：id 为门店商品 id
    /// </summary>
    public class Ts_AutoPrintLable_Sp
    {
        public string id { get; set; }
        public string id_sp { get; set; }
    }
}
