using System.Collections.Generic;
using System.ComponentModel;

namespace JalriMex.AI
{
    // Placeholder so FrmMain compiles; the engine calls are issue 16's.
    public class AIBLL : IAIBLL
    {
        public BaseResult Recognize(string fileName, byte[] bytes = null, long count = 0) => new BaseResult();

        public void Register() { }

        public void Add(AIResult model) { }

        public void Reinforce(AIResult model) { }

        public BaseResult Delete(List<string> skus, BackgroundWorker bw) => new BaseResult();
    }
}
