namespace Model.Other
{
    /// <summary>
    /// 收银界面布局模板（JSON）
    /// </summary>
    public class Jsontemplate
    {
    }
}
