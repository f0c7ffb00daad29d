/*
 * Plain data class with two string properties, id and mc.
 */
namespace Model
{
    /// <summary>
    /// 会员等级（tb_hyfl）
    /// </summary>
    public class Tb_Hyfl
    {
        public string id { get; set; }
        public string mc { get; set; }
    }
}
