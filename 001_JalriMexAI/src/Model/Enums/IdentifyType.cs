/*
 * Lists the three recognition triggers, each with a Chinese display description.
 */
using System.ComponentModel;

namespace JalriMex.AI.Enums
{
    /// <summary>
    /// 识别类型
    /// </summary>
    public enum IdentifyType
    {
        [Description("起重识别")]
        Start,

        [Description("稳定识别")]
        Stable,

        [Description("重新识别")]
        Again
    }
}
