/*
 * Sends maintenance and licensing requests to the engine through CYAIUtil.Post. DeleteAI is the
 * only method that reads settings and the product database before posting.
 */
using System;
using System.Collections.Generic;

namespace JalriMex.AI
{
    /// <summary>
    /// AI数据维护及授权（授权中心在 ai_host）
    /// </summary>
    public class CYAIBLL : ICYAIBLL
    {
        /// <summary>清理AI数据：超过 deletesaleday 天未销售的商品删除其样本，引擎最多保留 deleteaicount 个样本
        /// 
        /// </summary>
        public void DeleteAI()
        {
            // A missing or non-numeric setting parses as 0. With 0 days the cutoff is now, and
            // with a count of 0 keep is sent as null.
            int.TryParse(Global.Ini.GetValue(Global.IniKey, "deletesaleday"), out int days);
            int.TryParse(Global.Ini.GetValue(Global.IniKey, "deleteaicount"), out int count);
            // Only products with a recorded sale are candidates, since GetNotSold reads the sales
            // table.
            List<string> skus = SPBLL.GetNotSold(DateTime.Now.AddDays(-days));
            CYAIUtil.Post("delete", new { skus, keep = count > 0 ? count : (int?)null });
        }

        public BaseResult DeleteSku(List<string> skus, object state)
        {
            return CYAIUtil.Post("delete", new { skus });
        }

        /// <summary>检查注册（sn 为空时查本机）
        /// 
        /// </summary>
        public BaseResult Registration(string sn)
        {
            return CYAIUtil.Post("register", new { sn });
        }

        /// <summary>授权码激活
        /// 
        /// </summary>
        public BaseResult ActiveLicense(string license)
        {
            return CYAIUtil.Post("active", new { license });
        }
    }
}
