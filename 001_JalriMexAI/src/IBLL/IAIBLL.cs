/*
 * Engine operations implemented by AIBLL: recognition, learning a new product or another sample,
 * deleting samples, and registration.
 */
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

        BaseResult Add(AIResult model);

        BaseResult Reinforce(AIResult model);

        BaseResult Delete(List<string> skus, BackgroundWorker bw);
    }
}
