namespace Model
{
    /// <summary>
    /// 支付方式的参数（tb_pay_config）：按支付类型 flag_type 的 参数编码/值
    /// </summary>
    public class Tb_Pay_Config
    {
        public string id { get; set; }
        public int flag_type { get; set; }
        public string parmcode { get; set; }
        public string parmvalue { get; set; }
    }
}
