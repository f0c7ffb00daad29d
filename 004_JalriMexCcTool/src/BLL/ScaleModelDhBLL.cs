using System.Collections;
using System.Collections.Generic;
using JalriMex.CcTool.IBLL;
using JalriMex.CcTool.Model;

namespace JalriMex.CcTool.BLL
{
    /// <summary>
    /// 大华秤（DhEn 在此基础上加英文参数）。下传尚未接入厂商库，暂报下传失败。
    /// </summary>
    public class ScaleModelDhBLL : BaseBLL, IScaleModelBaseBLL
    {
        public event MessagedHandle MessageChange;

        public virtual BaseResult Send(Hashtable ht)
        {
            MessageChange?.Invoke("下传失败");
            return new BaseResult { Success = false, Message = new List<string> { "下传失败" } };
        }
    }
}
