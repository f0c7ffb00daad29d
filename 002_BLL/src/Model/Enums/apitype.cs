namespace Model.Enums
{
    /// <summary>
    /// 失败请求的类型：CCC 会员消费送券
    /// </summary>
    public enum apitype
    {
        CCC
    }
}
