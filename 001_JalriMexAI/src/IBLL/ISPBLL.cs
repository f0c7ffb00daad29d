/*
 * Product database operations and the settings channel, implemented by SPBLL.
 */
using System.Collections;

namespace JalriMex.AI
{
    /// <summary>
    /// 商品
    /// </summary>
    public interface ISPBLL
    {
        void GetPageByNotStudy(PageParameters pager, Hashtable table);

        void HttpListener();

        AIResult GetListByName(AIModel model);

        void SaveSale(string name);

        void SavePicture(AIResult model);
    }
}
