/*
 * Parameter row of code and value strings. flag_allowedit is a string, so it is compared as text
 * such as "0".
 */
namespace Model
{
    /// <summary>
    /// 总部下发的收银参数（ts_parm_pos）：flag_allowedit 为 "0" 时本机不可改
    /// </summary>
    public class Ts_Parm_Pos
    {
        public string id { get; set; }
        public string parmcode { get; set; }
        public string parmvalue { get; set; }
        public string flag_allowedit { get; set; }
    }
}
