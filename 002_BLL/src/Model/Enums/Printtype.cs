/*
 * Several names share a value, so ToString on 201 may give either name, while parsing either name
 * yields 201.
 */
namespace Model.Enums
{
    /// <summary>
    /// 打印类别，值即该类小票模板的 id。同一类的不同名称值相同
    /// </summary>
    public enum Printtype
    {
        结账单 = 100,
        外卖单 = 300,
        会员开卡 = 201, CZK = 201,
        会员储值小票 = 202, Hycz_收银机 = 202,
        CZK_buda = 203,
        会员赠送 = 204,
        会员次卡续费 = 205, Timescard = 205,
        会员退次卡凭证 = 206, Timescard_tk = 206,
        HYJFTZD = 207, Jf = 207,
        JC = 208,
    }
}
