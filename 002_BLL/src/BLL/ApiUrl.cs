/*
 * Collects head-office endpoint paths as constants. BaseBLL.Post appends each one to the
 * configured base address after trimming its trailing slash, so a base ending in "/" plus
 * "pos/Download" gets exactly one slash between them.
 */
namespace BLL
{
    /// <summary>
    /// 总部接口名（相对 ApiUrl 设置的地址）
    /// </summary>
    public static class ApiUrl
    {
        public const string ConsumeById = "coupon/ConsumeById";
        public const string GetCoupon = "coupon/Get";
        public const string GetMember = "member/Get";
        public const string Consume = "member/Consume";
        public const string MoreCardsConsume = "member/MoreCardsConsume";
        public const string MemberJfdx = "member/Jfdx";
        public const string PayandJfdx = "member/PayandJfdx";
        public const string TimeCardConsume = "timecard/Consume";
        public const string AuditCoupon = "douyin/AuditCoupon";
        public const string AddSPCapCash = "shopsp/AddSPCapCash";
        public const string MicroPay = "pay/MicroPay";
        public const string Upload = "pos/Upload";
        public const string Download = "pos/Download";
    }
}
