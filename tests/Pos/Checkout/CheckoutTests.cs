/*
 * Drives the cash screen end to end through its WinForms dialogs, then reads back what checkout
 * left in the local store, in the receipt printer job and in the voice log. Each test opens the
 * screen either through FrmMain or as a bare FrmLs and scans barcodes. Each dialog is answered by
 * a Modal handler wrapped around the button press that opens it. Settings are written with Local,
 * Sql or the UI settings ini before the step that needs them, and the assertions run against rows
 * fetched with Rows.
 */
using Model;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using UI;
using Utility;
using Xunit;

namespace JalriMex.Tests.Pos.Checkout
{
    /// <summary>
    /// 从主界面的“收银”起：条码加购、选会员、选营业员、收款，单据进 td_pos_*/td_ls_*，小票到网口小票机；结账前的各项拒绝
    /// </summary>
    public class CheckoutTests : CashScreenStore
    {
        /// <summary>
        /// Each case turns on at most one switch: the table layout or the simple payment dialog.
        /// </summary>
        [Theory]
        [InlineData("0", "0")]
        [InlineData("1", "0")]
        [InlineData("0", "1")]
        public void ACashSaleWithMemberAndSalespersonIsSavedPrintedAndClearsTheCart(string ls_layout_template, string payment_ui_type)
        {
            Local("ls_layout_template", ls_layout_template);
            Local("payment_ui_type", payment_ui_type);
            // Sets up a receipt template on the raw printer so that Job() has a printed receipt to
            // return after payment.
            Template("100", "2", "", RawPrinter());
            // A points rule for member class fl1 with je 10; the expected 2.5 points below equals
            // the 25 due divided by 10.
            Sql("insert into tb_hy_jfrule (id, id_hyfl, je) values ('r1', 'fl1', 10)");
            using (FrmMain main = new FrmMain())
            {
                FrmLsBase ls = OpenCashScreen(main);
                Assert.IsType(ls_layout_template == "1" ? typeof(FrmLsTable) : typeof(FrmLs), ls);
                // Repeated 6901 scans merge into one line of quantity 2 (only two body rows are
                // asserted later); at non-member prices 2 × 12.5 + 3 gives 28.00.
                Scan(ls, "6901");
                Scan(ls, "0002");
                Scan(ls, "6901");
                Assert.Equal("28.00", Find(ls, "lblAmountTotal").Text);

                // The handler is set up before btnMember is pressed, so it answers the dialog that
                // press opens by searching the phone number and confirming.
                using (Modal<FrmMember>(f => { Find(f, "txtKey").Text = "13800000001"; Press(Find(f, "btnSearch")); Press(Find(f, "btnOk")); }))
                {
                    Press(Find(ls, "btnMember"));
                }
                Assert.Equal("张三", Find(ls, "btnMember").Text);
                // Choosing the member reprices milk to 11, so 2 × 11 + 3 = 25.
                Assert.Equal("25.00", Find(ls, "lblAmountTotal").Text);
                // The second entry is expected to be user1, whose id appears as id_jbr below.
                using (Modal<FrmWaiter>(f => { ((ListBox)Find(f, "lstUser")).SelectedIndex = 1; Press(Find(f, "btnOk")); }))
                {
                    Press(Find(ls, "btnyyy"));
                }
                Assert.Equal("收银员", Find(ls, "btnyyy").Text);

                Type dialog = null;
                using (Modal<FrmPayment>(f =>
                {
                    dialog = f.GetType();
                    Find(f, "txtAmount").Text = "50";
                    Press(Find(f, "pay_cash"));
                    // The simple dialog finishes on the payment button itself, so only the full
                    // dialog is confirmed with OK.
                    if (!(f is FrmPaymentSimple))
                    {
                        Press(Find(f, "btnOk"));
                    }
                }))
                {
                    Press(Find(ls, "btnPayment"));
                }

                Assert.Equal(payment_ui_type == "1" ? typeof(FrmPaymentSimple) : typeof(FrmPayment), dialog);
                Td_Ls_1 head = Rows<Td_Ls_1>("1=1").Single();
                // Tendering 50 against 25 due gives 25 change; the 2.5 points follow from the rule
                // above.
                Assert.Equal((25m, 50m, 25m, "hy1", "user1", 2.5m), (head.je_ys, head.je_ss, head.je_zh, head.id_hy, head.id_jbr, head.jf_yd_mxtotal));
                Assert.Single(Rows<Td_Pos_1>("id=@id", new { head.id }));
                Assert.Equal(new[] { (2m, 11m, 22m), (1m, 3m, 3m) }, Rows<Td_Ls_2>("id_bill=@id order by xh", new { head.id }).Select(t => (t.sl, t.dj, t.je_ys)));
                // The cash row records only the 25 kept, not the 50 tendered.
                Assert.Equal(("cash", 25m), Rows<Td_Ls_Sk>("id_bill=@id", new { head.id }).Select(t => (t.id_pay, t.je)).Single());
                string receipt = Job();
                Assert.Contains("单号:" + head.dh, receipt);
                Assert.Contains("会员姓名:张三", receipt);
                Assert.Contains("牛奶", receipt);
                Assert.Contains("现金 25", receipt);
                Assert.Contains("找零 25", receipt);
                // After payment the screen resets: no lines, a zero total and the member button
                // back to its prompt.
                Assert.Empty(ls._lines);
                Assert.Equal("0.00", Find(ls, "lblAmountTotal").Text);
                Assert.Equal("选择会员", Find(ls, "btnMember").Text);
            }
        }

        /// <summary>
        /// Each case sets up one rule that must block checkout; the empty rule scans nothing, so
        /// the cart is empty.
        /// </summary>
        [Theory]
        [InlineData("", "未选商品不允许结账")]
        [InlineData("dj_ls_min", "商品[牛奶]折后单价低于最低售价11.5")]
        [InlineData("zs_min_je", "消费满30元才能领取赠品")]
        [InlineData("need_yyy", "选择营业员")]
        [InlineData("no_fkc_xs", "商品[牛奶]库存不足，当前库存1")]
        public void CheckoutIsRefusedBeforeThePaymentDialog(string rule, string refusal)
        {
            switch (rule)
            {
                case "dj_ls_min": Sql("update tb_shopsp set dj_ls_min = 11.5 where id = 'sp1'"); break;
                case "zs_min_je": Local("zs_min_je", "30"); break;
                case "need_yyy": Local("need_yyy", "1"); break;
                case "no_fkc_xs":
                    // This switch is read from ts_parm_pos rather than ts_local; with stock 1, the
                    // two milks in the cart exceed it.
                    Sql("insert into ts_parm_pos (id_masteruser, id, parmcode, parmvalue) values ('m1', 'p1', 'no_fkc_xs', '1')");
                    Sql("update tb_shopsp set sl_kc = 1 where id = 'sp1'");
                    break;
            }
            using (FrmMain main = new FrmMain())
            {
                FrmLsBase ls = OpenCashScreen(main);
                if (rule != "")
                {
                    Scan(ls, "6901");
                    Scan(ls, "6902");
                    Scan(ls, "6901");
                    // The member is set directly instead of through the dialog, and
                    // BindMember(true) reprices the lines; milk at 11 then falls below the 11.5
                    // minimum.
                    ls._member = new BLL.MemberBLL().Find("K001");
                    // Because repeated scans merge, index 1 is the 6902 line; marking it a gift
                    // brings in the zs_min_je check, and 2 × 11 = 22 is under 30.
                    ls._lines[1].isgiving = 1;
                    ls.BindMember(true);
                }
                string seen = null;
                // Captures whatever modal form appears first: a Messages box by its label, any
                // other form by its title. It then cancels that form.
                using (Modal<Form>(f => { seen = f is Messages ? Find(f, "lblMessage").Text : f.Text; f.DialogResult = DialogResult.Cancel; }))
                {
                    Press(Find(ls, "btnPayment"));
                }

                Assert.Equal(refusal, seen);
                // No refusal may leave a saved bill behind.
                Assert.Empty(Rows<Td_Pos_1>("1=1"));
            }
        }

        [Fact]
        public void OnlyCashIsTakenAboveWhatIsDueAndSeveralPaymentsMakeOneBill()
        {
            Sql("insert into tb_pay (id, mc, flag_type) values ('bank', '银行卡', 2)");
            string refusal = null, due = null;
            using (FrmLs ls = new FrmLs())
            {
                ls.Show();
                Scan(ls, "6901");
                Scan(ls, "6902");
                using (Modal<FrmPayment>(f =>
                {
                    Press(Find(f, "pay_bank"));
                    Find(f, "txtAmount").Text = "30";
                    // Bank 30 is more than the 15.5 due (12.5 + 3), so a refusal box appears and
                    // is dismissed while the payment dialog stays open.
                    using (Modal<Messages>(m => { refusal = Find(m, "lblMessage").Text; m.DialogResult = DialogResult.OK; }))
                    {
                        Press(Find(f, "btnOk"));
                    }
                    Find(f, "txtAmount").Text = "10";
                    Press(Find(f, "btnOk"));
                    // After bank 10, the label shows 15.5 − 10 = 5.50 still due.
                    due = Find(f, "lblDs").Text;
                    Press(Find(f, "pay_cash"));
                    Find(f, "txtAmount").Text = "20";
                    Press(Find(f, "btnOk"));
                }))
                {
                    Press(Find(ls, "btnPayment"));
                }
            }

            Assert.Equal(("非现金收款不能大于待收金额", "5.50"), (refusal, due));
            Td_Ls_1 head = Rows<Td_Ls_1>("1=1").Single();
            // je_ss 30 is the sum tendered (10 + 20), and the change is 30 − 15.5 = 14.5.
            Assert.Equal((15.5m, 30m, 14.5m), (head.je_ys, head.je_ss, head.je_zh));
            // The cash row holds only the 5.5 applied, and rows follow tender order by xh.
            Assert.Equal(new[] { ("bank", 10m), ("cash", 5.5m) }, Rows<Td_Ls_Sk>("id_bill=@id order by xh", new { head.id }).Select(t => (t.id_pay, t.je)));
        }

        [Theory]
        [InlineData("0", "28.00")]
        [InlineData("1", "22.80")]
        public void ASpecialPriceInDateForTheShopPricesItsGoodsInTheRealTimePassAndAtCheckout(string realtimepromotion, string shown)
        {
            Template("100", "2", "", RawPrinter());
            // The window runs from yesterday to two days ahead so it covers today; p2's window is
            // in the past and p3 has flag_stop 1.
            Sql("insert into tb_promote (id, id_bill, rule_name, style, preferential, id_object, result_1, day_b, day_e, flag_stop) values ('p1', 'cx1', '牛奶特价', 'dp', 'tj', 'sp1', 9.9, @b, @e, 0),"
                + " ('p2', 'cx2', '过期', 'dp', 'tj', 'sp2', 2, '2020-01-01', '2020-01-31', 0), ('p3', 'cx3', '停用', 'dp', 'tj', 'sp2', 2, @b, @e, 1), ('p4', 'cx4', '他店', 'dp', 'tj', 'sp2', 2, @b, @e, 0)",
                new { b = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"), e = DateTime.Today.AddDays(2).ToString("yyyy-MM-dd") });
            // p1 is bound to shop1, the store's id_shop, while p4 is bound to shop2.
            Sql("insert into tb_promote_shop (id_bill, id_shop) values ('cx1', 'shop1'), ('cx2', '0'), ('cx3', '0'), ('cx4', 'shop2')");
            Directory.CreateDirectory(Path.GetDirectoryName(PublicUtil.UISettingIni));
            // realtimepromotion is read from the UI settings ini, not from ts_local; the directory
            // is created first so SetValue has somewhere to write.
            new IniUtil(PublicUtil.UISettingIni).SetValue("UISetting", "realtimepromotion", realtimepromotion);
            using (FrmLs ls = new FrmLs())
            {
                ls.Show();
                Scan(ls, "6901");
                Scan(ls, "6901");
                Scan(ls, "6902");
                // Without the real-time pass the screen shows 2 × 12.5 + 3 = 28.00; with it, 2 ×
                // 9.9 + 3 = 22.80.
                Assert.Equal(shown, Find(ls, "lblAmountTotal").Text);
                using (Modal<FrmPayment>(f => { Press(Find(f, "pay_cash")); Press(Find(f, "btnOk")); }))
                {
                    Press(Find(ls, "btnPayment"));
                }
            }
            // Removed here so the setting does not carry into later tests.
            File.Delete(PublicUtil.UISettingIni);

            Td_Ls_1 head = Rows<Td_Ls_1>("1=1").Single();
            // Either way checkout applies the special price: 22.8 due and a discount of 5.2 = 2 ×
            // (12.5 − 9.9).
            Assert.Equal((22.8m, 5.2m), (head.je_ys, head.je_yh_total));
            // Only the milk line carries the promotion; the bread line has an empty id, a null
            // name and no discount.
            Assert.Equal(new[] { ("cx1", "牛奶特价", 5.2m), ("", null, 0m) }, Rows<Td_Ls_2>("id_bill=@id order by xh", new { head.id }).Select(t => (t.id_billcx, t.rulename_cx, t.je_yh_cx)));
            Assert.Contains("您已享受(牛奶特价)促销", Job());
        }

        [Fact]
        public void APaidBillIsAnnouncedOnlyWithPaymentAnnouncementOn()
        {
            Sql("insert into tb_pay (id, mc, flag_type) values ('bank', '银行卡', 2)");
            Directory.CreateDirectory(Path.GetDirectoryName(VoiceOutput.LogFile));
            // Emptied first, so the wait below only sees entries from these sales.
            File.WriteAllText(VoiceOutput.LogFile, "");
            using (FrmLs ls = new FrmLs())
            {
                ls.Show();
                // The same screen handles both sales: first with announcement off and paid in
                // cash, then with it on and paid by bank.
                foreach (var (open_speech, pay) in new[] { ("0", "cash"), ("1", "bank") })
                {
                    Local("open_speech", open_speech);
                    Scan(ls, "6901");
                    using (Modal<FrmPayment>(f => { Press(Find(f, "pay_" + pay)); Press(Find(f, "btnOk")); }))
                    {
                        Press(Find(ls, "btnPayment"));
                    }
                }
            }

            // The entry can arrive after the sale returns, so the test polls for up to five
            // seconds.
            Assert.True(SpinWait.SpinUntil(() => File.ReadAllText(VoiceOutput.LogFile) != "", 5000));
            // Exactly one line means the sale with announcement off produced nothing; the third
            // tab field holds the text spoken for 12.5 by bank.
            Assert.Equal("银行卡收款12.5元", File.ReadAllLines(VoiceOutput.LogFile).Single().Split('\t')[2]);
        }
    }
}
