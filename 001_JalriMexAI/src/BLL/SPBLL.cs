using System.Collections;

namespace JalriMex.AI
{
    // Placeholder so FrmMain compiles; the goods store and channel are issue 16's.
    public class SPBLL : ISPBLL
    {
        public void GetPageByNotStudy(PageParameters pager, Hashtable table) { }

        public void HttpListener() { }

        public AIResult GetListByName(AIModel model) => new AIResult();

        public void SaveSale(string name) { }

        public void SavePicture(AIResult model) { }
    }
}
