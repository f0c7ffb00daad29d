namespace BLL
{
    /// <summary>
    /// 权限（issue 8 补全）
    /// </summary>
    public class GrantBLL : BaseBLL
    {
    }
}
