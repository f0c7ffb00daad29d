namespace Model.Enums
{
    /// <summary>
    /// 单据的就餐方式（flag_type）
    /// </summary>
    public enum FlagTypes
    {
        堂食 = 1,
        外卖 = 2,
    }
}
