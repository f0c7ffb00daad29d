/*
 * One stored-value card used to pay a bill, with its owner, password, amount and points. Both
 * flags at the end are strings, not bools.
 */
namespace Model
{
    /// <summary>
    /// 结账时付款的一张会员储值卡：卡主、密码、本卡付款金额与积分
    /// </summary>
    public class Member_More
    {
        public string id_hy { get; set; }
        public string pwd { get; set; }
        public decimal je { get; set; }
        public decimal jf { get; set; }
        /// <summary>
        /// "1"：当前会员的默认卡
        /// </summary>
        public string isdefault { get; set; }
        public string xfhyk_havedefault { get; set; }
    }
}
