/*
 * Defines the result and paging wrappers passed between business code and forms, plus small key
 * types. BaseResult carries a success flag, a message list and untyped Data; FrmMain reads the
 * first message of a goods query as its total row count.
 */
using System.Collections.Generic;
using JalriMex.CcTool.Model.Enums;

namespace JalriMex.CcTool.Model
{
    /// <summary>
    /// 业务返回结果
    /// </summary>
    public class BaseResult
    {
        public bool Success { get; set; }

        /// <summary>
        /// Starts as an empty list, so callers can Add to it or join it without a null check.
        /// </summary>
        public List<string> Message { get; set; } = new List<string>();

        public object Data { get; set; }

        public ErrorLevel Level { get; set; }
    }

    /// <summary>
    /// 服务端返回结果
    /// </summary>
    public class ServiceResult
    {
        /// <summary>
        /// An unset State is Fail, because Fail is the enum's zero value.
        /// </summary>
        public ServiceState State { get; set; }

        public string Message { get; set; }

        public object Data { get; set; }

        public ErrorLevel Level { get; set; }
    }

    /// <summary>
    /// 分页数据
    /// </summary>
    public class PageData
    {
        public int TotalCount { get; set; }

        public object Data { get; set; }
    }

    public class PageData<T>
    {
        public int TotalCount { get; set; }

        public List<T> Data { get; set; } = new List<T>();
    }

    /// <summary>
    /// 分页查询参数
    /// </summary>
    public class PageParameters
    {
        public string ShowField { get; set; }

        public string Sql { get; set; }

        public string OrderBy { get; set; }

        public int PageIndex { get; set; }

        public int PageSize { get; set; }
    }

    /// <summary>
    /// 名称与编码
    /// </summary>
    public class KeyValue
    {
        public string mc { get; set; }

        public string bm { get; set; }
    }

    /// <summary>
    /// 主键
    /// </summary>
    public class PrimaryKey<T>
    {
        public PrimaryKey(T id)
        {
            this.id = id;
        }

        /// <summary>
        /// Read-only; it is set only through the constructor.
        /// </summary>
        public T id { get; }
    }
}
