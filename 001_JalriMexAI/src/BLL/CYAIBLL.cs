using System.Collections.Generic;

namespace JalriMex.AI
{
    // Placeholder so FrmMain compiles; licence and data calls are issue 16's.
    public class CYAIBLL : ICYAIBLL
    {
        public void DeleteAI() { }

        public BaseResult DeleteSku(List<string> skus, object state) => new BaseResult();

        public BaseResult Registration(string sn) => new BaseResult();

        public BaseResult ActiveLicense(string license) => new BaseResult();
    }
}
