namespace Utility
{
    public static class VersionUtil
    {
        /// <summary>
        /// 单据记录的接口版本（softversion）
        /// </summary>
        public const string APIVERSION = "C2025060101";
    }
}
