namespace Model.Enums
{
    /// <summary>
    /// 失败的级别（BaseResult.Level；0 为未分级）：批明细 的失败记入失败请求表等待重试
    /// </summary>
    public enum ErrorLevel
    {
        批明细 = 1
    }
}
