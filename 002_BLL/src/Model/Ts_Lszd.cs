/*
 * Terminal row with three string fields: id, mc and computer_alias.
 */
namespace Model
{
    /// <summary>
    /// 收银终端（ts_lszd）：computer_alias 为设备别名
    /// </summary>
    public class Ts_Lszd
    {
        public string id { get; set; }
        public string mc { get; set; }
        public string computer_alias { get; set; }
    }
}
