namespace Model.Enums
{
    /// <summary>
    /// 失败的级别：Error 不可继续；Warning 可经主管授权继续；批明细 记入失败请求表待重试
    /// </summary>
    public enum ErrorLevel
    {
        Error,
        Warning,
        批明细
    }
}
