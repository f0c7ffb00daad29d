/*
 * Holds a page index and page size for paged queries.
 */
namespace JalriMex.AI
{
    /// <summary>
    /// 分页参数
    /// </summary>
    public class PageParameters
    {
        public int PageIndex { get; set; }

        public int PageSize { get; set; }
    }
}
