/*
 * Printer setup row linking a printer name to a template id, with an int copy count and a string
 * style.
 */
namespace Model
{
    /// <summary>
    /// 打印配置（ts_print_config）：100 结账单，400 标签
    /// </summary>
    public class Ts_Print_Config
    {
        public string id { get; set; }
        public string name { get; set; }
        public string printername { get; set; }
        public string id_template { get; set; }
        public int print_count { get; set; }
        public string style { get; set; }
    }
}
