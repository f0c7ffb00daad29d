using System.Collections.Generic;

namespace Model
{
    /// <summary>
    /// 会员
    /// </summary>
    public class Member
    {
        public Baseinfo baseinfo { get; set; }

        /// <summary>
        /// 储值余额
        /// </summary>
        public Hy_Je je { get; set; }

        /// <summary>
        /// 积分
        /// </summary>
        public Hy_Jf jf { get; set; }

        public List<Timescard_Query> timescard { get; set; }
    }

    /// <summary>
    /// 会员资料（tb_hy）
    /// </summary>
    public class Tb_Hy : Baseinfo
    {
    }

    /// <summary>
    /// 会员积分规则（tb_hy_jfrule）
    /// </summary>
    public class Tb_Hy_Jfrule
    {
        public string id_hyfl { get; set; }
        /// <summary>
        /// 每积 1 分所需消费金额
        /// </summary>
        public decimal je { get; set; }
    }

    /// <summary>
    /// 第三方会员（支付时带给支付平台）
    /// </summary>
    public class ThirdPartyHy
    {
        public string id { get; set; }
        public string alipayUid { get; set; }
    }
}
