namespace UI
{
    /// <summary>
    /// 一卡通：ykt_enable 为 "1" 时储值卡由一卡通收款。本机没有一卡通，不启用
    /// </summary>
    public static class YmYkt
    {
        public static readonly Param param = new Param();

        public class Param
        {
            public string ykt_enable { get; set; } = "0";
        }
    }
}
