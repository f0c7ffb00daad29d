/*
 * Collects what a member-linked tender needs before it is recorded, then fills the payment row and
 * the form state that later saving reads. MemberTender passes any other tender straight through
 * and requires a selected member for all but code 94. It then hands off to CardTender, to
 * TimeCardTender, or to a single prompt. CardTender totals amounts and passwords per card in
 * _member_mores. TimeCardTender ties lines to time cards and keeps its row in _ckPay, which
 * OnFormClosed uses to undo the ties. CardBalance runs after the stored-value charge and saves the
 * balance onto a row.
 */
using BLL;
using Model;
using Model.Enums;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Utility;

namespace UI
{
    /// <summary>
    /// 会员支付方式的收款：先问清所需，填好 hy_pay 结账时向总部扣款所用的字段。
    /// 储值卡（flag_type 3）：密码（总部参数 use_morecardxf 为 "1" 时还有卡号，可收多张卡）；积分抵现（编码 99）：密码；
    /// 会员券（97）：券号，金额为券面额；次卡（98）：会员次卡可付的商品，金额为其应收；团购券（94）：券码，金额为券面额
    /// </summary>
    public partial class FrmPayment
    {
        private bool MemberTender(Td_Pos_Sk sk)
        {
            // Upper-casing makes lower-case codes match, and a null code matches none of the
            // checks below.
            string bm = _pay.bm?.ToUpper();
            if (_pay.flag_type != (int)PayFlagType.储值 && bm != "99" && bm != "97" && bm != "98" && bm != "94")
            {
                return true;
            }
            // Group-buy coupons (94) are the one kind accepted without a selected member.
            if (_member == null && bm != "94")
            {
                Tip("请先选择会员");
                return false;
            }
            if (_pay.flag_type == (int)PayFlagType.储值)
            {
                return CardTender(sk);
            }
            if (bm == "98")
            {
                return TimeCardTender(sk);
            }
            // A single prompt whose label follows the code, and a null result means the user
            // cancelled.
            string[] input = FrmInput.Ask(this, _pay.mc, bm == "99" ? "密码" : (bm == "97" ? "券号" : "券码"));
            if (input == null)
            {
                return false;
            }
            if (bm == "99")
            {
                _pay_pwd_czk = input[0];
                select_jfdx = true;
            }
            else if (bm == "97")
            {
                BaseResult br = new CouponBLL().GetById(input[0], _member.baseinfo.id);
                if (!br.Success)
                {
                    Tip(string.Join("\r\n", br.Message));
                    return false;
                }
                CouponModel coupon = JsonConvert.DeserializeObject<CouponModel>(br.Data.ToString());
                // The amount is capped at Due(): a face value of 50 with Due() 30 sets all three
                // to 30, and with Due() 80 they stay 50.
                coupon.je_use = sk.je = sk.je_pay = System.Math.Min(coupon.je_use, Due());
                sk.id_yhq = coupon.couponId;
                _coupons_select.Add(coupon);
                // _coupon holds the coupon only while exactly one is selected, and a second coupon
                // sets it to null.
                _coupon = _coupons_select.Count == 1 ? coupon : null;
            }
            else
            {
                (_douyincoupon = _douyincoupon ?? new List<douyinCoupon>()).Add(new douyinCoupon { object_id = input[0], market_price = sk.je });
            }
            return true;
        }

        private bool CardTender(Td_Pos_Sk sk)
        {
            // With use_morecardxf "1" the prompt asks for a card number and a password, otherwise
            // for the password only.
            bool more = _use_morecardxf == "1";
            string[] input = more ? FrmInput.Ask(this, _pay.mc, "卡号", "密码") : FrmInput.Ask(this, _pay.mc, "密码");
            if (input == null)
            {
                return false;
            }
            // Single-card mode, or a number equal to the member's own card, uses _member without a
            // lookup.
            Member card = more && input[0] != _member.baseinfo.membercard ? new MemberBLL().Find(input[0]) : _member;
            if (card == null)
            {
                Tip("没有此会员卡");
                return false;
            }
            // Keeps one entry per card id. Repeat tenders on a card add their amounts (20 then 30
            // gives je 50) and replace its password.
            Member_More paid = _member_mores.FirstOrDefault(t => t.id_hy == card.baseinfo.id);
            if (paid == null)
            {
                _member_mores.Add(paid = new Member_More { id_hy = card.baseinfo.id, isdefault = card == _member ? "1" : "0" });
            }
            // The password is the last input whichever prompt was shown.
            paid.pwd = input[input.Length - 1];
            paid.je += sk.je;
            if (card == _member)
            {
                _pay_pwd_czk = paid.pwd;
            }
            sk.id_hy = card.baseinfo.id;
            sk.membercard = card.baseinfo.membercard;
            return true;
        }

        private bool TimeCardTender(Td_Pos_Sk sk)
        {
            List<Line> lines = new List<Line>();
            // Only lines not yet tied to a time card are considered.
            foreach (Line line in _lines.Where(t => string.IsNullOrEmpty(t.id_timecard)))
            {
                // Each card's remaining count includes lines tagged earlier in this loop. With
                // times_qm 5, three units already tagged and a line quantity of 2, 5 − 3 = 2 ≥ 2,
                // so the card qualifies.
                Timescard_Query card = _member.timescard?.FirstOrDefault(t => t.id_sp == line.id_sp && t.times_qm - _lines.Where(l => l.id_timecard == t.id).Sum(l => l.sl) >= line.sl);
                if (card != null)
                {
                    line.id_timecard = card.id;
                    lines.Add(line);
                }
            }
            if (lines.Count == 0)
            {
                Tip("没有可用次卡的商品");
                return false;
            }
            // Charges the receivable of the tagged lines, capped at Due().
            sk.je = sk.je_pay = System.Math.Min(lines.Sum(t => t.je_ys), Due());
            // Kept so that closing the form without OK can untag the lines.
            _ckPay = sk;
            return true;
        }

        /// <summary>
        /// 未结账就关闭：商品不再记在次卡上
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            // Clears the tag on every line, including lines tagged by earlier time-card tenders.
            if (DialogResult != DialogResult.OK && _ckPay != null)
            {
                _lines.ForEach(t => t.id_timecard = "");
            }
        }

        /// <summary>
        /// 储值卡扣款后，会员本人卡的最后一笔收款记下卡余额（小票的“储值卡余额”）
        /// </summary>
        private void CardBalance()
        {
            // Only the member's own card gets the balance, and rows from other cards are left
            // unchanged.
            Td_Pos_Sk sk = _sks.LastOrDefault(t => is_czk_sk(t) && t.id_hy == _member?.baseinfo?.id);
            if (sk != null && _member.je != null)
            {
                // Null parts count as 0, so je_qm 100 with je_qm_zs null gives 100.
                sk.je_ye = (_member.je.je_qm ?? 0) + (_member.je.je_qm_zs ?? 0);
                new SaveBillBLL().Update(sk);
            }
        }
    }
}
