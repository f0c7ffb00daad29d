/*
 * Maintenance and licensing operations implemented by CYAIBLL: cleanup, deletion, registration
 * checks and license activation.
 */
using System.Collections.Generic;

namespace JalriMex.AI
{
    /// <summary>
    /// AI授权与数据
    /// </summary>
    public interface ICYAIBLL
    {
        void DeleteAI();

        BaseResult DeleteSku(List<string> skus, object state);

        BaseResult Registration(string sn);

        BaseResult ActiveLicense(string license);
    }
}
