/*
 * Consumes time-card uses by posting a bill's time-card lines to headquarters. On success it
 * replaces the caller's list with the card results that come back.
 */
using Model;
using System.Collections.Generic;
using System.Linq;
using Utility;

namespace BLL
{
    /// <summary>
    /// 会员次卡
    /// </summary>
    public class Tb_Hy_TimeCardBLL : BaseBLL
    {
        /// <summary>
        /// 次卡消费：单据中记了次卡（id_timecard）的各行按数量在总部扣会员的次数；成功时 timescard 为所用各卡的本次次数与余次
        /// </summary>
        public BaseResult ckxf(Member member, Td_Pos_1 head, List<Td_Pos_2> body, ref List<Timescard_Query> timescard)
        {
            // Only lines with an id_timecard are sent, as id_timecard and sl pairs. The pairs go
            // as a JSON string inside the request.
            var items = body.Where(t => !string.IsNullOrEmpty(t.id_timecard)).Select(t => new { t.id_timecard, t.sl });
            BaseResult br = Post(BLL.ApiUrl.TimeCardConsume, new { id_hy = member.baseinfo.id, head.dh, id_bill = head.id, items = JsonConvert.SerializeObject(items) });
            if (br.Success)
            {
                // timescard is reassigned only on success; after a failure the caller keeps the
                // list it passed in.
                timescard = JsonConvert.DeserializeObject<List<Timescard_Query>>(br.Data.ToString());
            }
            return br;
        }
    }
}
