/*
 * Holds a takeaway-platform order's identifiers, recipient and timing strings, and notes.
 * discounts starts as an empty list and userNote as an empty string, so neither is null on a new
 * instance.
 */
using System.Collections.Generic;

namespace Model
{
    /// <summary>
    /// 外卖平台订单
    /// </summary>
    public class Td_Ls_Dd_Wm
    {
        public string thirdSn { get; set; }
        public string extOrderNo { get; set; }
        public List<string> discounts { get; set; } = new List<string>();
        public string shr { get; set; }
        public string shr_address { get; set; }
        public string shr_phone { get; set; }
        public string sendTime { get; set; }
        public string userNote { get; set; } = "";
    }
}
