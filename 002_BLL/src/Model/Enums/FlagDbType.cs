namespace Model.Enums
{
    /// <summary>
    /// 数据库（DAL.DbHelper 按此选择本机 SQLite 库）
    /// </summary>
    public enum FlagDbType
    {
        Self_SQLite,
        S,
        Y,
        A,
        Zip
    }
}
