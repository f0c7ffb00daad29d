using System.Collections.Generic;

namespace JalriMex.AI
{
    /// <summary>
    /// 返回结果
    /// </summary>
    public class BaseResult
    {
        /// <summary>是否成功</summary>
        public bool Success { get; set; }

        /// <summary>提示信息</summary>
        public List<string> Message { get; set; } = new List<string>();

        /// <summary>返回数据</summary>
        public object Data { get; set; }
    }
}
