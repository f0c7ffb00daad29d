namespace UI
{
    /// <summary>
    /// 主界面的标题栏与导航栏构建
    /// </summary>
    public interface IMainBuilde
    {
        void Builder();
    }
}
