/*
 * Supplies the member-based pricer used to price bill lines.
 */
namespace BLL
{
    /// <summary>
    /// 收银行的计价
    /// </summary>
    public class PriceFactory
    {
        public MemberPrice Create()
        {
            return new MemberPrice();
        }
    }
}
