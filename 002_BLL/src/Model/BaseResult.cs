/*
 * Outcome of a business call with messages, a payload and a failure level; Level is Error unless
 * set.
 */
using Model.Enums;
using System.Collections.Generic;

namespace Model
{
    /// <summary>
    /// 业务调用结果
    /// </summary>
    public class BaseResult
    {
        public bool Success { get; set; }

        /// <summary>
        /// Never null; add messages rather than assigning a list.
        /// </summary>
        public List<string> Message { get; } = new List<string>();

        public object Data { get; set; }

        /// <summary>
        /// 失败的级别
        /// </summary>
        public ErrorLevel Level { get; set; }
    }
}
