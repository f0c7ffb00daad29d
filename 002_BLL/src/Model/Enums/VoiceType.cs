namespace Model.Enums
{
    /// <summary>
    /// 语音播报的内容
    /// </summary>
    public enum VoiceType
    {
        /// <summary>
        /// 收款
        /// </summary>
        PayMoney,
        /// <summary>
        /// 退货（机械语音）
        /// </summary>
        JxSaleReturn
    }
}
