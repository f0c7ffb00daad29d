/*
 * Tests SaveBillBLL against the database that PosStore provides. Bills built by the Bill helper
 * are saved into the POS tables, some are then transferred into the retail tables and checked, and
 * the resulting rows are read back with Rows. The tests cover sales, returns and exchanges, bills
 * whose totals do not add up, subtotal bills, payments and the spreading of payment discounts.
 * They also cover online orders and special-business bills kept from upload. Each SaveBillBLL call
 * works on the rows earlier calls in the same test wrote, so the order of calls within a test
 * matters.
 */
using BLL;
using Model;
using Model.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace JalriMex.Tests.Pos
{
    public class SaveBillTests : PosStore
    {
        [Fact]
        public void SaleIsSavedThenTransferredToRetailTablesAndChecked()
        {
            // Two lines, 9.99 × 3 = 29.97 and 2.5 × 2 = 5, give the bill total of 34.97 checked in
            // every table below.
            var (head, body, sks) = Bill("LS001", (9.99m, 3), (2.5m, 2));
            var bll = new SaveBillBLL();

            var br = bll.Save(head, body, sks);
            Assert.True(br.Success, string.Join(";", br.Message));
            var pos1 = Rows<Td_Pos_1>("id=@id", new { head.id }).Single();
            Assert.Equal(("LS010", "shop1", "lszd1", "lsjb1", "user1", 34.97m), (pos1.bm_djlx, pos1.id_shop, pos1.id_lszd, pos1.id_lsjb, pos1.id_user, pos1.je_ys));
            Assert.Equal(new[] { 1, 2 }, Rows<Td_Pos_2>("id_bill=@id order by xh", new { head.id }).Select(t => t.xh));
            // Saving alone leaves a Ts_Exception row for the bill carrying the trade number; the
            // transfer below must remove it.
            Assert.Equal("PLS001", Rows<Ts_Exception>("id_bill=@id", new { head.id }).Single().dh_trade_no);

            // Transfer takes the bill parts directly and copies them to the retail tables; line
            // amounts keep their order, so 29.97 comes before 5.
            Assert.True(bll.Transfer(head.id, head, body, sks).Success);
            Assert.Equal(34.97m, Rows<Td_Ls_1>("id=@id", new { head.id }).Single().je_ys);
            Assert.Equal(new[] { 29.97m, 5m }, Rows<Td_Ls_2>("id_bill=@id order by xh", new { head.id }).Select(t => t.je));
            Assert.Equal(34.97m, Rows<Td_Ls_Sk>("id_bill=@id", new { head.id }).Single().je);
            Assert.Empty(Rows<Ts_Exception>("id_bill=@id", new { head.id }));
            Assert.True(bll.CheckData(head.id).Success);

            // A second transfer by id alone must fail with the message that the retail bill
            // already exists, and must not add a second head row.
            var again = bll.Transfer(head.id);
            Assert.False(again.Success);
            Assert.Contains("该零售单已存在,请确认", again.Message);
            Assert.Single(Rows<Td_Ls_1>("id=@id", new { head.id }));

            // Lowering the stored payment to 30 against a 34.97 head makes CheckData report a
            // mismatch.
            Sql("update td_ls_sk set je = 30 where id_bill=@id", new { head.id });
            Assert.False(bll.CheckData(head.id).Success);
        }

        [Fact]
        public void ReturnMakesAmountsQuantitiesAndPaymentsNegative()
        {
            // ispay false turns the 10 × 2 sale into a return of kind LS020. The head totals, line
            // quantity, line amounts and payment all become negative: 2 → -2 and 20 → -20.
            var (head, body, sks) = Bill("TH001", (10m, 2));

            var br = new SaveBillBLL().Save(head, body, sks, ispay: false);

            Assert.True(br.Success, string.Join(";", br.Message));
            var pos1 = Rows<Td_Pos_1>("id=@id", new { head.id }).Single();
            Assert.Equal(("LS020", -20m, -20m), (pos1.bm_djlx, pos1.je_ys, pos1.je_mxtotal));
            var line = Rows<Td_Pos_2>("id_bill=@id", new { head.id }).Single();
            Assert.Equal((-2m, -20m, -20m), (line.sl, line.je, line.je_ys));
            Assert.Equal(-20m, Rows<Td_Pos_Sk>("id_bill=@id", new { head.id }).Single().je);
        }

        [Theory]
        [InlineData(true, 15, 15)]
        [InlineData(false, -15, -15)]
        public void SaleAndReturnLinesInOneBillMakeAnExchange(bool ispay, decimal je_ys, decimal je_sk)
        {
            // Mixing a sold line (10 × 2 = 20) and a returned line (5 × -1 = -5) makes kind LS040
            // with net 15. ispay decides the sign of the head and payment (15 or -15), while line
            // quantities keep their own signs.
            var (head, body, sks) = Bill("HH001", (10m, 2), (5m, -1));

            var br = new SaveBillBLL().Save(head, body, sks, ispay);

            Assert.True(br.Success, string.Join(";", br.Message));
            var pos1 = Rows<Td_Pos_1>("id=@id", new { head.id }).Single();
            Assert.Equal(("LS040", je_ys), (pos1.bm_djlx, pos1.je_ys));
            Assert.Equal(new[] { 2m, -1m }, Rows<Td_Pos_2>("id_bill=@id order by xh", new { head.id }).Select(t => t.sl));
            Assert.Equal(je_sk, Rows<Td_Pos_Sk>("id_bill=@id", new { head.id }).Single().je);
        }

        [Theory]
        [InlineData("line", "第1行商品明细的运算规则不正确1")]
        [InlineData("discount", "第1行商品明细的运算规则不正确2")]
        [InlineData("head", "明细总金额：20\r不等于表头商品总金额：21")]
        [InlineData("ys", "应收金额：19\r不等于明细总金额减整单总优惠：20")]
        [InlineData("pay", "POS收款表金额汇总：19\r不等于表头商品应收：20")]
        [InlineData("shopsp", "单据异常，请重新开单")]
        public void BillThatDoesNotAddUpIsRefusedAndNothingIsWritten(string fault, string message)
        {
            // Each case breaks one amount of a valid 10 × 2 = 20 bill. Save must return exactly
            // that one message and write no head row.
            var (head, body, sks) = Bill("ERR001", (10m, 2));
            switch (fault)
            {
                case "line": body[0].je = 21; break;
                case "discount": body[0].je_zk = 18; break;
                case "head": head.je_mxtotal = 21; break;
                // The payment is lowered together with the head so that payments still match the
                // 19 head amount, leaving only the 19-versus-20 discount rule broken.
                case "ys": head.je_ys = 19; sks[0].je = 19; break;
                case "pay": sks[0].je = 19; break;
                // An empty shop-goods id is refused with the general "bill error, reopen" message
                // rather than an amount message.
                case "shopsp": body[0].id_shopsp = ""; break;
            }

            var br = new SaveBillBLL().Save(head, body, sks);

            Assert.False(br.Success);
            Assert.Equal(new[] { message }, br.Message);
            Assert.Empty(Rows<Td_Pos_1>("id=@id", new { head.id }));
        }

        [Fact]
        public void SubtotalBillKeepsHeadAndPaymentsOnly()
        {
            var (head, body, sks) = Bill("XJ001", (8m, 1));
            var bll = new SaveBillBLL();
            // Save_Xj writes only the head and payments. Calling it again for the same bill must
            // replace the payment row and head amount (8 → 6) rather than add to them.
            Assert.True(bll.Save_Xj(head, sks).Success);
            sks[0].je = 6;
            head.je_ys = 6;

            var br = bll.Save_Xj(head, sks);

            // The result data is the bill number.
            Assert.Equal("XJ001", br.Data);
            Assert.Equal(6m, Rows<Td_Pos_1>("id=@id", new { head.id }).Single().je_ys);
            Assert.Equal(6m, Rows<Td_Pos_Sk>("id_bill=@id", new { head.id }).Single().je);
            Assert.Empty(Rows<Td_Pos_2>("id_bill=@id", new { head.id }));
        }

        [Fact]
        public void PaymentRowIsUpdated()
        {
            var (head, body, sks) = Bill("SK001", (8m, 1));
            var bll = new SaveBillBLL();
            bll.Save(head, body, sks);
            sks[0].dh_pay = "T20250601";
            sks[0].je_ye = 92;

            // Update rewrites an existing payment row in place, here its pay number and balance.
            Assert.True(bll.Update(sks[0]));

            var sk = Rows<Td_Pos_Sk>("id=@id", new { sks[0].id }).Single();
            Assert.Equal(("T20250601", 92m), (sk.dh_pay, sk.je_ye));
        }

        [Fact]
        public void PaymentDiscountIsSpreadByLineAmountAndSavedOnlyOnce()
        {
            var (head, body, sks) = Bill("FP001", (10m, 1), (10m, 1), (10m, 1));
            var bll = new SaveBillBLL();
            bll.Save(head, body, sks);

            // A 10 discount over three lines of 10 is 3.333… each. Rounding to 3.33 leaves 10 −
            // 9.99 = 0.01, which lands on the first line, giving 3.34, 3.33, 3.33.
            bll.UpdatePayyhFp(head.id, 10, body);
            Assert.Equal(new[] { 3.34m, 3.33m, 3.33m }, Rows<Td_Pos_2>("id_bill=@id order by xh", new { head.id }).Select(t => t.je_payyh_fp));

            // A second call with 4 must not change the spread, so the total stays 10.
            bll.UpdatePayyhFp(head.id, 4, body);
            Assert.Equal(10m, Rows<Td_Pos_2>("id_bill=@id", new { head.id }).Sum(t => t.je_payyh_fp));
        }

        [Fact]
        public void PaymentDiscountIsComputedOnRetailLinesWithoutSaving()
        {
            // jsPayyhFp only fills the in-memory lines in proportion to their amounts: 10 × 30/100
            // = 3 and 10 × 70/100 = 7.
            var lines = new List<Td_Ls_2c> { new Td_Ls_2c { je = 30 }, new Td_Ls_2c { je = 70 } };

            Assert.True(new SaveBillBLL().jsPayyhFp(10, lines).Success);

            Assert.Equal(new[] { 3m, 7m }, lines.Select(t => t.je_payyh_fp));
        }

        [Fact]
        public void RefundIsWrittenToRetailTables()
        {
            string id = Guid.NewGuid().ToString();
            // SaveRefund writes retail rows directly without going through the POS tables, so the
            // amounts are already negative here.
            var head = new Td_Ls_1 { id = id, id_shop = "shop1", dh = "TK001", rq = "2025-06-01 11:00:00", bm_djlx = "LS020", je_ys = -20, je_mxtotal = -20 };
            var body = new List<Td_Ls_2> { new Td_Ls_2 { id = "l1", id_bill = id, xh = 1, id_shopsp = "sp1", sl = -2, dj = 10, je = -20, je_ys = -20 } };
            var sks = new List<Td_Ls_Sk> { new Td_Ls_Sk { id = "k1", id_bill = id, xh = 1, id_pay = "cash", je = -20 } };

            var br = new SaveBillBLL().SaveRefund(head, body, sks);

            Assert.Equal("TK001", br.Data);
            Assert.Equal("LS020", Rows<Td_Ls_1>("id=@id", new { id }).Single().bm_djlx);
            Assert.Equal(-2m, Rows<Td_Ls_2>("id_bill=@id", new { id }).Single().sl);
            Assert.Equal(-20m, Rows<Td_Ls_Sk>("id_bill=@id", new { id }).Single().je);
        }

        [Fact]
        public void OnlineOrderBecomesABillWithMemberPointsAndIsTakenOnlyOnce()
        {
            var td_1 = new Td_Ls_Dd_1 { id = "dd1", dh = "WX001", rq = new DateTime(2025, 6, 1, 12, 0, 0), bm_djlx = "WX", flag_type = 2, id_hy = "hy1",
                je_mxtotal = 30, je_ys = 27, je_yh = 3, je_pay = 27, je_fy_ps = 5, bz = "少辣" };
            var td_2 = new List<Td_Ls_Dd_2> { new Td_Ls_Dd_2 { id_shopsp = "sp1", id_sp = "sp1", dw = "份", sl = 3, dj = 10, zk = 1, je = 30, je_yh_fp = 3,
                je_yh_cx = 0, je_yh_cx_zsz = 0, sl_cx = 0, sl_cx_zsz = 0 } };
            var bll = new SaveBillBLL();
            // An online order is refused until a pay type with flag_type 88 exists.
            Assert.Contains("请登录后台开启线上支付方式再接单", bll.SaveOnline(td_1, td_2, "pos1").Message);
            // The member hy1 belongs to class fl1, whose points rule of 10 per point turns the 27
            // paid into 27 / 10 = 2.7 points on both head and line.
            Sql("insert into tb_pay (id, mc, flag_type, flag_nojf) values ('online', '线上支付', 88, 0)");
            Sql("insert into tb_hy (id, id_hyfl) values ('hy1', 'fl1')");
            Sql("insert into tb_hy_jfrule (id, id_hyfl, je) values ('r1', 'fl1', 10)");

            var br = bll.SaveOnline(td_1, td_2, "pos1");

            Assert.True(br.Success, string.Join(";", br.Message));
            var head = Rows<Td_Pos_1>("id='pos1'").Single();
            // The order becomes a LS010 sale that keeps WX as its original kind. The 3 discount
            // becomes the head total discount, and the delivery fee of 5 is carried over.
            Assert.Equal(("WX001", "LS010", "WX", 27m, 3m, 5m, 2.7m), (head.dh, head.bm_djlx, head.bm_djlx_origin, head.je_ys, head.je_yh_total, head.je_fy_ps, head.jf_yd_mxtotal));
            var line = Rows<Td_Pos_2>("id_bill='pos1'").Single();
            // The line discount comes from je_yh_fp, so the line receivable is 30 − 3 = 27.
            Assert.Equal((3m, 27m, 2.7m), (line.je_yh, line.je_ys, line.jf_yd));
            var sk = Rows<Td_Pos_Sk>("id_bill='pos1'").Single();
            Assert.Equal(("online", 27m), (sk.id_pay, sk.je));
            // The result data is a print model whose head keeps the order remark.
            Assert.Equal("少辣", ((Td_Ls_Dd_1_Print)br.Data).head.bz);

            // Once the first bill is transferred, taking the same order under another POS id must
            // be refused as a duplicate.
            bll.Transfer("pos1");
            Assert.Contains("请勿重复接单", bll.SaveOnline(td_1, td_2, "pos2").Message);
        }

        [Fact]
        public void OnlineOrderWithoutRemarkOrPromotionIsTaken()
        {
            Sql("insert into tb_pay (id, mc, flag_type, flag_nojf) values ('online', '线上支付', 88, 0)");
            // No member, remark or promotion fields are set; the order must still be taken, with a
            // zero promotion discount.
            var td_1 = new Td_Ls_Dd_1 { id = "dd2", dh = "WX002", rq = new DateTime(2025, 6, 1, 12, 0, 0), bm_djlx = "WX", flag_type = 2, je_mxtotal = 30, je_ys = 27, je_yh = 3, je_pay = 27 };
            var td_2 = new List<Td_Ls_Dd_2> { new Td_Ls_Dd_2 { id_shopsp = "sp1", id_sp = "sp1", dw = "份", sl = 3, dj = 10, zk = 1, je = 30, je_yh_fp = 3 } };

            var br = new SaveBillBLL().SaveOnline(td_1, td_2, "pos3");

            Assert.True(br.Success, string.Join(";", br.Message));
            var line = Rows<Td_Pos_2>("id_bill='pos3'").Single();
            Assert.Equal((3m, 27m, 0m), (line.je_yh, line.je_ys, line.je_yh_cx));
        }

        [Fact]
        public void ZeroBillWithoutPaymentsIsSaved()
        {
            var (head, body, _) = Bill("LS000", (0m, 1));

            // A zero-amount bill with an empty payment list still saves. Its Ts_Exception row then
            // has no trade number.
            var br = new SaveBillBLL().Save(head, body, new List<Td_Pos_Sk>());

            Assert.True(br.Success, string.Join(";", br.Message));
            Assert.Null(Rows<Ts_Exception>("id_bill=@id", new { head.id }).Single().dh_trade_no);
        }

        [Fact]
        public void PayReachesTheHandlerOfItsPayTypeOnlyWhenThatPaymentIsEnabled()
        {
            var (head, body, sks) = Bill("ZF001", (3.333m, 1));
            var bll = new SaveBillBLL();
            // Pay refuses with "payment method not enabled" until a cash row with flag_type 1
            // exists in tb_pay.
            Assert.Contains("商家暂未启用此支付方式，请使用其他支付方式！", bll.Pay(head, body, null, 3.333m, PayType.Cash, "", head.dh).Message);
            Sql("insert into tb_pay (id, mc, flag_type) values ('cash', '现金', 1)");

            var br = bll.Pay(head, body, null, 3.333m, PayType.Cash, "", head.dh);

            Assert.True(br.Success);
            // The 3.333 amount comes back rounded to two places as 3.33.
            Assert.Equal(3.33m, br.Data);
        }

        [Fact]
        public void SpecialBusinessKeepsMatchingBillsFromUploadUpToTheDailyCount()
        {
            // The bills to keep are 1 to 50 in amount, at most 1 per day, paid by the pays listed,
            // today, over the whole day.
            foreach (var (bm, value) in new[] { ("noupload_min_je", "1"), ("noupload_max_je", "50"), ("noupload_bs", "1"), ("noupload_pays", "cash,"),
                ("noupload_begin_date", DateTime.Today.ToString("yyyy-MM-dd")), ("noupload_end_date", DateTime.Today.ToString("yyyy-MM-dd")),
                ("noupload_begin_time", "00:00"), ("noupload_end_time", "23:59") })
            {
                Local(bm, value);
            }
            // Traced against those settings, 60 is over the maximum, the first 20 is kept, and the
            // second 20 exceeds the daily count of 1, so only TS002 lands in Td_Noload_Ls.
            var big = Bill("TS001", (60m, 1));
            var first = Bill("TS002", (20m, 1));
            var second = Bill("TS003", (20m, 1));
            // flag_special_business is static and shared by every BLL instance, so it is reset in
            // finally to keep other tests unaffected even when an assertion fails.
            BaseBLL.flag_special_business = "1";
            try
            {
                foreach (var (head, body, sks) in new[] { big, first, second })
                {
                    var bll = new SaveBillBLL();
                    bll.Save(head, body, sks);
                    Assert.True(bll.Transfer(head.id, head, body, sks).Success);
                }
            }
            finally
            {
                BaseBLL.flag_special_business = "0";
            }

            Assert.Equal(new[] { "TS002" }, Rows<Td_Noload_Ls>("1=1").Select(t => t.dh));
        }
    }
}
