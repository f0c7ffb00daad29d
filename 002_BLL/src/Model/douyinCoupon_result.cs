/*
 * Certificate id with its list of verify results. The list is null until assigned.
 */
using System.Collections.Generic;

namespace Model
{
    /// <summary>
    /// 团购券核销结果
    /// </summary>
    public class douyinCoupon_result
    {
        public string certificate_id { get; set; }
        public List<douyinVerify_Result> verify_Results { get; set; }
    }
}
