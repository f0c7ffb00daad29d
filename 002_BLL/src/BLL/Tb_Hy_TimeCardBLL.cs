using Model;
using System.Collections.Generic;

namespace BLL
{
    /// <summary>
    /// 会员次卡消费（总部接口；本机未连接总部，一律拒绝）
    /// </summary>
    public class Tb_Hy_TimeCardBLL : BaseBLL
    {
        public BaseResult ckxf(Member member, Td_Pos_1 head, List<Td_Pos_2> body, ref List<Timescard_Query> timescard) => new BaseResult { Message = { "未连接总部" } };
    }
}
