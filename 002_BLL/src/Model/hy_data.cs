/*
 * One card to charge: member id, its password string and the decimal amount.
 */
namespace Model
{
    /// <summary>
    /// 储值卡扣款请求中的一张卡
    /// </summary>
    public class hy_data
    {
        public string id_hy { get; set; }
        public string password { get; set; }
        public decimal je { get; set; }
    }
}
