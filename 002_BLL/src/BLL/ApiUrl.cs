namespace BLL
{
    /// <summary>
    /// 总部接口名（相对 ApiUrl 设置的地址）
    /// </summary>
    public static class ApiUrl
    {
        public const string ConsumeById = "coupon/ConsumeById";
    }
}
