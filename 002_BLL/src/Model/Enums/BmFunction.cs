namespace Model.Enums
{
    /// <summary>
    /// 受权限控制的功能（tb_user_grant.bm_function 存枚举名）；GNNONE 为不控制
    /// </summary>
    public enum BmFunction
    {
        GNNONE,
        /// <summary>商品零售汇总</summary>
        BBLSHZ,
        /// <summary>商品零售明细</summary>
        BBLSMX,
        /// <summary>收银报表</summary>
        BBSYBB,
        /// <summary>零售单查询</summary>
        BBLSD,
        /// <summary>零售日报表</summary>
        YSRB,
        /// <summary>商品库存查询</summary>
        BBSPKCCX,
        /// <summary>当前促销查询</summary>
        BBDQCXXX,
        /// <summary>交班查询</summary>
        BBJBBB,
        /// <summary>会员充值查询</summary>
        BBHYCZCX,
        /// <summary>毛利报表</summary>
        GNYK_BBGL_BBLSHZ
    }
}
