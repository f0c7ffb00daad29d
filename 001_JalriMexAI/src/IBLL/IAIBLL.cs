using System.Collections.Generic;
using System.ComponentModel;

namespace JalriMex.AI
{
    /// <summary>
    /// AI识别引擎
    /// </summary>
    public interface IAIBLL
    {
        BaseResult Recognize(string fileName, byte[] bytes = null, long count = 0);

        void Register();

        void Add(AIResult model);

        void Reinforce(AIResult model);

        BaseResult Delete(List<string> skus, BackgroundWorker bw);
    }
}
