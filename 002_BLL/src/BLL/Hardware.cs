/*
 * Builds a spoken payment or refund sentence and plays it on a background task when the matching
 * local switch is on.
 */
using Model.Enums;
using System.Threading.Tasks;
using Utility;

namespace BLL
{
    /// <summary>
    /// 收银外设：语音播报
    /// </summary>
    public class Hardware : BaseBLL
    {
        /// <summary>
        /// 在后台播报一句：收款（开启收款播报 open_speech 时）或退货（开启语音播报 open_speech_yybb 时）；force 时不看开关。
        /// 播报方式（open_speech_jx）由声音输出决定
        /// </summary>
        /// <param name="flag_type">支付类型（tb_pay.flag_type），-1 为不指定</param>
        public Task AsyncCall(VoiceType type, decimal je, string payName, int flag_type, bool force = false)
        {
            // Any type other than PayMoney is announced as a refund.
            bool pay = type == VoiceType.PayMoney;
            if (!force && Local(pay ? "open_speech" : "open_speech_yybb", "0") != "1")
            {
                return Task.CompletedTask;
            }
            // For example, payName 现金 with je 12.50 gives "现金收款12.5元"; the 0.## format drops
            // trailing zeros.
            string text = payName + (pay ? "收款" : "退款") + je.ToString("0.##") + "元";
            string mode = Local("open_speech_jx", "文件语音播报");
            return Task.Run(() => VoiceOutput.Play(text, mode));
        }
    }
}
