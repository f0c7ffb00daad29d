/*
 * Bill types as fixed instances of a class, with ToString giving the stored code. The private
 * constructor means no other instances can exist, so comparing by reference compares types.
 */
namespace Model.Enums
{
    /// <summary>
    /// 单据类型：ToString() 得到 bm_djlx 存的编码
    /// </summary>
    public sealed class FlagDjlx
    {
        public static readonly FlagDjlx 零售单 = new FlagDjlx("LS010");
        public static readonly FlagDjlx 退单 = new FlagDjlx("LS020");
        /// <summary>
        /// 换货：一单中既有销售也有退货
        /// </summary>
        public static readonly FlagDjlx 零售并退单 = new FlagDjlx("LS040");
        /// <summary>
        /// The same instance as 零售单, not a copy, so the two compare equal by reference.
        /// </summary>
        public static readonly FlagDjlx LS010 = 零售单;
        /// <summary>
        /// 积分兑换
        /// </summary>
        public static readonly FlagDjlx LS030 = new FlagDjlx("LS030");

        private readonly string code;

        private FlagDjlx(string code)
        {
            this.code = code;
        }

        public override string ToString()
        {
            return code;
        }
    }
}
