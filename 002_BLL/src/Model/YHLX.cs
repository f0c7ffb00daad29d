namespace Model
{
    /// <summary>
    /// 会员优惠类型（Baseinfo.flag_yhlx）：批发 取会员折扣，批发2 会员价，批发3 拓展会员价1，其余 拓展会员价2
    /// </summary>
    public enum YHLX
    {
        批发 = 1,
        批发2 = 2,
        批发3 = 3
    }
}
