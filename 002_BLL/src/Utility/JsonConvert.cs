/*
 * Static facade with the same call shape as the shared JsonConvert. It forwards every argument
 * unchanged, including notNull and the empty default date format.
 */
namespace Utility
{
    /// <summary>
    /// 交给 004 的 JalriMex.CcTool.Utility.JsonConvert
    /// </summary>
    public static class JsonConvert
    {
        public static T DeserializeObject<T>(string value, bool notNull = false)
        {
            return JalriMex.CcTool.Utility.JsonConvert.DeserializeObject<T>(value, notNull);
        }

        public static string SerializeObject(object obj, string dateFormatString = "")
        {
            return JalriMex.CcTool.Utility.JsonConvert.SerializeObject(obj, dateFormatString);
        }
    }
}
