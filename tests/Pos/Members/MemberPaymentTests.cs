/*
 * Runs member, coupon, voucher, time-card, scan-pay and sync flows against a live head-office
 * stub, and checks both the local bills and the stub's JSON state. Each test starts the stub when
 * it needs it and drives a sale through Sale and Tender. Answering fills the password and code
 * prompts and records message boxes while the modal payment dialog is open. Answers are queued
 * before the button that raises their prompt, and tips collects every message in order so a test
 * can assert the whole sequence.
 */
using DAL;
using Model;
using Model.Enums;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using UI;
using Utility;
using Xunit;

namespace JalriMex.Tests.Pos.Members
{
    /// <summary>
    /// 会员支付、扫码支付与上传下载，从收银界面（或标题栏）起，对着 stubs/headoffice 的总部：
    /// 张三（hy1，K001，密码 123）储值 30 + 赠送 5、积分 1000、牛奶次卡 3 次、券 C1（5 元，满 10）；李四（hy2，K002，密码 456）储值 10；
    /// 团购券 DY1（3 元）；满 10 元送 2 元券；100 积分抵 1 元。牛奶加面包按会员价应收 14
    /// </summary>
    public class MemberPaymentTests : Checkout.CashScreenStore
    {
        /// <summary>
        /// HeadOffice turns every single quote into a double quote, so values here cannot contain
        /// apostrophes; the master section is what Download pulls into the store.
        /// </summary>
        private const string Seed = "{'members': {'hy1': {'pwd': '123', 'je_qm': 30, 'je_qm_zs': 5, 'jf_qm': 1000, 'timecards': {'tc1': {'timecard_name': '牛奶卡', 'id_sp': 'sp1', 'times_qm': 3}}},"
            + " 'hy2': {'pwd': '456', 'je_qm': 10, 'je_qm_zs': 0, 'jf_qm': 0}}, 'coupons': {'C1': {'id_hy': 'hy1', 'je': 5, 'je_min': 10}},"
            + " 'coupon_rule': {'je_min': 10, 'je': 2}, 'vouchers': {'DY1': {'market_price': 3}}, 'jfdx_rate': 100,"
            + " 'master': {'tb_pay': [{'id': 'ali', 'bm': 'ali', 'mc': '支付宝', 'flag_type': 4}], 'tb_hy': [{'id': 'hy3', 'membercard': 'K003', 'name': '王五'}],"
            + " 'tb_shopsp': [{'id': 'sp1', 'id_sp': 'sp1', 'barcode': '6901', 'mc': '牛奶', 'dj_ls': 13}, {'id': 'sp3', 'id_sp': 'sp3', 'barcode': '6903', 'mc': '酸奶', 'dj_ls': 6}]}}";

        /// <summary>
        /// Built with each test instance, so ApiUrl points at the stub's port even in tests that
        /// never call Start.
        /// </summary>
        private readonly HeadOffice headOffice = new HeadOffice(Seed);
        private readonly Queue<string[]> inputs = new Queue<string[]>();
        private readonly List<string> tips = new List<string>();

        public MemberPaymentTests()
        {
            // Receipts are off by default; the two printing tests turn them back on and set a
            // template.
            Local("print", "0");
            // Existing payment types get bm equal to their id; the added member-side types carry
            // the bm codes shown.
            Sql("update tb_pay set bm = id");
            Sql("insert into tb_pay (id, bm, mc, flag_type) values ('jf', '99', '积分抵现', 0), ('yhq', '97', '会员券', 0), ('ck', '98', '次卡', 0), ('dy', '94', '团购券', 0), ('wx', 'wx', '微信', 5)");
            // A second local member, so the several-card tests have a K002 to charge.
            Sql("insert into tb_hy (id, id_hyfl, membercard, name, phone, flag_yhlx) values ('hy2', 'fl1', 'K002', '李四', '13800000002', 2)");
        }

        public override void Dispose()
        {
            // Stops the stub and restores ApiUrl before the base cleanup runs.
            headOffice.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// act 期间的输入框依次填 inputs 的各组，提示记入 tips 后关闭
        /// </summary>
        private void Answering(Action act)
        {
            // A WinForms timer ticks on the UI thread and keeps firing while a modal dialog inside
            // act pumps messages.
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    // ToList takes a snapshot because closing a form changes OpenForms during the
                    // loop.
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToList())
                    {
                        // An input form with no queued answers is left open for a later tick.
                        if (form is FrmInput && inputs.Count > 0)
                        {
                            string[] values = inputs.Dequeue();
                            for (int i = 0; i < values.Length; i++)
                            {
                                // Answers fill txt0, txt1 and so on in order, so two values answer
                                // a card-number-and-password prompt.
                                Find(form, "txt" + i).Text = values[i];
                            }
                            Press(Find(form, "btnOk"));
                        }
                        else if (form is Messages)
                        {
                            tips.Add(Find(form, "lblMessage").Text);
                            form.DialogResult = DialogResult.OK;
                        }
                    }
                };
                timer.Start();
                // The timer is disposed when act returns, so answering stops with the action.
                act();
            }
        }

        /// <summary>
        /// 收银界面加购 barcodes，选会员 key（null 不选），结账时在收款窗口中 pay
        /// </summary>
        private void Sale(string key, Action<FrmPayment> pay, params string[] barcodes)
        {
            using (FrmMain main = new FrmMain())
            {
                FrmLsBase ls = OpenCashScreen(main);
                foreach (string barcode in barcodes)
                {
                    Scan(ls, barcode);
                }
                if (key != null)
                {
                    using (Modal<FrmMember>(f => { Find(f, "txtKey").Text = key; Press(Find(f, "btnSearch")); Press(Find(f, "btnOk")); }))
                    {
                        Press(Find(ls, "btnMember"));
                    }
                }
                // The payment handler and Answering both stay active across the press, so prompts
                // raised from inside the payment dialog are answered too.
                using (Modal<FrmPayment>(pay))
                {
                    Answering(() => Press(Find(ls, "btnPayment")));
                }
            }
        }

        /// <summary>
        /// 以支付方式 pay 收 amount，问到的依次答 input
        /// </summary>
        private void Tender(FrmPayment f, string pay, string amount, params string[] input)
        {
            if (input.Length > 0)
            {
                // Queued before the press, since the prompt can open during it; an empty input
                // queues nothing.
                inputs.Enqueue(input);
            }
            Press(Find(f, "pay_" + pay));
            Find(f, "txtAmount").Text = amount;
            Press(Find(f, "btnOk"));
        }

        /// <summary>
        /// Reads the stub's file again on each call, so two calls can see different states.
        /// </summary>
        private JToken Card(string id_hy) => headOffice.Store["members"][id_hy];

        private Td_Ls_1 Bill() => Rows<Td_Ls_1>("1=1").Single();

        /// <summary>
        /// Rows come in tender order by xh.
        /// </summary>
        private List<(string, decimal)> Pays(Td_Ls_1 head) => Rows<Td_Ls_Sk>("id_bill=@id order by xh", new { head.id }).Select(t => (t.id_pay, t.je)).ToList();

        [Fact]
        public void AStoredValueCardPaysAtTheHeadOfficeTheReceiptShowsTheBalanceAndTheSaleEarnsACoupon()
        {
            Local("print", "1");
            Template("100", "2", "", RawPrinter());
            headOffice.Start();
            // The total is 14 at member prices: the card pays 10 with password 123, and cash pays
            // the rest.
            Sale("K001", f => { Tender(f, "czk", "10", "123"); Tender(f, "cash", "4"); }, "6901", "6902");

            Td_Ls_1 head = Bill();
            Assert.Equal(new[] { ("czk", 10m), ("cash", 4m) }, Pays(head));
            // The card pays from je_qm (30 → 20), leaving the gift balance of 5.
            Assert.Equal((20m, 5m), ((decimal)Card("hy1")["je_qm"], (decimal)Card("hy1")["je_qm_zs"]));
            // je_ye records the combined balance, 20 + 5 = 25.
            Assert.Equal(25m, Rows<Td_Ls_Sk>("id_pay='czk'").Single().je_ye);
            Assert.Contains("储值卡余额:25", Job());
            // The one coupon other than C1 was issued for this sale: 2 for a sale of 14, which
            // meets the rule's minimum of 10.
            JToken issued = ((JObject)headOffice.Store["coupons"]).Properties().Single(t => t.Name != "C1").Value;
            Assert.Equal(("hy1", 2m, head.dh), ((string)issued["id_hy"], (decimal)issued["je"], (string)issued["issued_dh"]));
        }

        [Fact]
        public void PointsForCashWithTheCardGoInOneRequest()
        {
            headOffice.Start();
            // 2 in points at a rate of 100 costs 200 points (1000 → 800); the card's 12 takes its
            // balance from 30 to 18.
            Sale("K001", f => { Tender(f, "jf", "2", "123"); Tender(f, "czk", "12", "123"); }, "6901", "6902");

            Assert.Equal(new[] { ("jf", 2m), ("czk", 12m) }, Pays(Bill()));
            Assert.Equal((800, 18m), ((int)Card("hy1")["jf_qm"], (decimal)Card("hy1")["je_qm"]));
        }

        [Fact]
        public void PointsAloneArePaidForCash()
        {
            headOffice.Start();
            // 4 in points costs 400 points (1000 → 600), and cash leaves the card balance at 30.
            Sale("K001", f => { Tender(f, "jf", "4", "123"); Tender(f, "cash", "10"); }, "6901", "6902");

            Assert.Equal(new[] { ("jf", 4m), ("cash", 10m) }, Pays(Bill()));
            Assert.Equal((600, 30m), ((int)Card("hy1")["jf_qm"], (decimal)Card("hy1")["je_qm"]));
        }

        [Fact]
        public void SeveralCardsPayOneSale()
        {
            // use_morecardxf allows several cards, so each card tender asks for both a card number
            // and a password.
            Sql("insert into ts_parm_pos (id_masteruser, id, parmcode, parmvalue) values ('m1', 'p1', 'use_morecardxf', '1')");
            headOffice.Start();
            Sale("K001", f => { Tender(f, "czk", "8", "K001", "123"); Tender(f, "czk", "6", "K002", "456"); }, "6901", "6902");

            Assert.Equal(new[] { ("K001", 8m), ("K002", 6m) }, Rows<Td_Ls_Sk>("id_pay='czk' order by xh").Select(t => (t.membercard, t.je)));
            // K001: 30 − 8 = 22; K002: 10 − 6 = 4.
            Assert.Equal((22m, 4m), ((decimal)Card("hy1")["je_qm"], (decimal)Card("hy2")["je_qm"]));
        }

        [Fact]
        public void PointsWithSeveralCardsKeepTheBalanceOfTheMembersOwnCard()
        {
            Sql("insert into ts_parm_pos (id_masteruser, id, parmcode, parmvalue) values ('m1', 'p1', 'use_morecardxf', '1')");
            headOffice.Start();
            // Points, then K002, then K001: the member's own card is charged last.
            Sale("K001", f => { Tender(f, "jf", "2", "123"); Tender(f, "czk", "6", "K002", "456"); Tender(f, "czk", "6", "K001", "123"); }, "6901", "6902");

            Assert.Equal((800, 24m, 4m), ((int)Card("hy1")["jf_qm"], (decimal)Card("hy1")["je_qm"], (decimal)Card("hy2")["je_qm"]));
            // The hy1 card row keeps 24 + 5 = 29 even though K002 was charged in between.
            Assert.Equal(29m, Rows<Td_Ls_Sk>("id_pay='czk' and id_hy='hy1'").Single().je_ye);
        }

        [Fact]
        public void ATimeCardPaysItsGoodsAndTheReceiptShowsTheTimesLeft()
        {
            Local("print", "1");
            Template("100", "2", "", RawPrinter());
            headOffice.Start();
            // Two milks and bread make 2 × 11 + 3 = 25; the time card is offered 25 but is charged
            // only 22 for the milks it covers, and cash pays the bread.
            Sale("K001", f => { Tender(f, "ck", "25"); Tender(f, "cash", "3"); }, "6901", "6901", "6902");

            Td_Ls_1 head = Bill();
            Assert.Equal(new[] { ("ck", 22m), ("cash", 3m) }, Pays(head));
            Assert.Equal(new[] { "tc1", "" }, Rows<Td_Ls_2>("id_bill=@id order by xh", new { head.id }).Select(t => t.id_timecard ?? ""));
            // Two uses take the card from 3 times down to 1.
            Assert.Equal(1, (int)Card("hy1")["timecards"]["tc1"]["times_qm"]);
            string receipt = Job();
            Assert.Contains("牛奶(次卡)", receipt);
            Assert.Contains("当前消费:2次  剩余:1次", receipt);
        }

        [Fact]
        public void ACouponIsRedeemedAndSpreadOverTheLines()
        {
            headOffice.Start();
            // The coupon tender of 14 is recorded at the coupon's 5, and cash pays the remaining
            // 9.
            Sale("K001", f => { Tender(f, "yhq", "14", "C1"); Tender(f, "cash", "9"); }, "6901", "6902");

            Td_Ls_1 head = Bill();
            Assert.Equal(new[] { ("yhq", 5m), ("cash", 9m) }, Pays(head));
            Assert.Equal(head.dh, (string)headOffice.Store["coupons"]["C1"]["used"]);
            // The 5 is spread across the bill lines in je_payyh_fp and sums back to 5.
            Assert.Equal(5m, Rows<Td_Ls_2>("id_bill=@id", new { head.id }).Sum(t => t.je_payyh_fp));
            // No new coupon is issued for this sale.
            Assert.Single((JObject)headOffice.Store["coupons"]);
        }

        [Fact]
        public void AVoucherIsVerifiedAtItsFaceValueAndARefusedSaleIsPaidAgain()
        {
            headOffice.Start();
            // No member is chosen, so the total is at list price: 12.5 + 3 = 15.5.
            using (FrmLs ls = new FrmLs())
            {
                ls.Show();
                Scan(ls, "6901");
                Scan(ls, "6902");
                // A voucher entered at 2 against its face value of 3 is refused, and the dialog is
                // then cancelled.
                using (Modal<FrmPayment>(f => { Tender(f, "dy", "2", "DY1"); Tender(f, "cash", "13.5"); Press(Find(f, "btnCancel")); }))
                {
                    Answering(() => Press(Find(ls, "btnPayment")));
                }
                Assert.Equal(new[] { "券面额不符" }, tips);
                Assert.Empty(Rows<Td_Ls_1>("1=1"));
                // Second attempt on the same screen, with the correct face value.
                using (Modal<FrmPayment>(f => { Tender(f, "dy", "3", "DY1"); Tender(f, "cash", "12.5"); }))
                {
                    Answering(() => Press(Find(ls, "btnPayment")));
                }
            }

            Td_Ls_1 head = Bill();
            Assert.Equal(new[] { ("dy", 3m), ("cash", 12.5m) }, Pays(head));
            // A single bill shows the cancelled attempt saved nothing to td_pos_1.
            Assert.Single(Rows<Td_Pos_1>("1=1"));
            Assert.Equal("V000001", Rows<Td_Ls_Sk>("id_pay='dy'").Single().bm_yhq);
            // The stub marks DY1 used with this bill's number.
            Assert.Equal(head.dh, (string)headOffice.Store["vouchers"]["DY1"]["used"]);
        }

        [Fact]
        public void AWrongPasswordOrAShortBalanceIsRefusedAndNothingIsCharged()
        {
            headOffice.Start();
            // Four milks at 11 make 44, while the card holds only 30 + 5.
            Sale("K001", f =>
            {
                Tender(f, "czk", "44", "000");
                // A wrong password leaves the full 44 still due.
                Assert.Equal("44.00", Find(f, "lblDs").Text);
                Tender(f, "czk", "44", "123");
                Press(Find(f, "btnCancel"));
            }, "6901", "6901", "6901", "6901");

            Assert.Equal(new[] { "会员密码错误", "储值卡余额不足" }, tips);
            Assert.Empty(Rows<Td_Ls_1>("1=1"));
            // Neither refusal touched either balance on the card.
            Assert.Equal((30m, 5m), ((decimal)Card("hy1")["je_qm"], (decimal)Card("hy1")["je_qm_zs"]));
        }

        [Fact]
        public void ScanPayIsRefusedUntilTheCodeIsPaid()
        {
            const string code = "134567890123456789";
            headOffice.Start();
            using (FrmLs ls = new FrmLs())
            {
                ls.Show();
                Scan(ls, "6901");
                Scan(ls, "6902");
                // The code box reacts to Enter, which is raised by calling the protected
                // Control.OnKeyDown through reflection.
                void Enter(Form f)
                {
                    Find(f, "txtCode").Text = code;
                    typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Find(f, "txtCode"), new object[] { new KeyEventArgs(Keys.Enter) });
                }
                using (Modal<FrmPaymentScan>(f =>
                {
                    Enter(f);
                    // While the code is unpaid, nothing is saved and the refusal goes into tips.
                    Assert.Empty(Rows<Td_Pos_1>("1=1"));
                    // The test marks the code paid at the stub, so the second Enter succeeds.
                    headOffice.Post("billing/markpaid", "{'auth_code': '" + code + "'}");
                    Enter(f);
                }))
                {
                    Answering(() => Press(Find(ls, "btnScanPay")));
                }
            }

            Assert.Equal(new[] { "用户未支付" }, tips);
            Td_Ls_1 head = Bill();
            // dh_pay equals the bill number, and 15.5 is the list-price total.
            Assert.Equal(("wx", 15.5m, head.dh), Rows<Td_Ls_Sk>("id_bill=@id", new { head.id }).Select(t => (t.id_pay, t.je, t.dh_pay)).Single());
            JToken payment = headOffice.Store["payments"][head.dh];
            Assert.Equal((code, 15.5m, (int)PayType.WxPay), ((string)payment["auth_code"], (decimal)payment["je_pay"], (int)payment["pay_type"]));
        }

        [Fact]
        public void UploadSendsTheUnsentBillsAndRetriesTheRequestsThatFailed()
        {
            // The stub is not running yet, so the head-office request for this sale fails and is
            // queued in tz_fail_request.
            Sale("K001", f => Tender(f, "cash", "14"), "6901", "6902");
            Td_Ls_1 head = Bill();
            int Queued() { using (var conn = DbHelper.Open(FlagDbType.Self_SQLite)) { return conn.Count("select count(0) from tz_fail_request"); } }
            Assert.Equal(1, Queued());

            headOffice.Start();
            using (FrmMain main = new FrmMain())
            {
                main.Show();
                // Upload is pressed from the main window's title bar.
                Answering(() => Press(Find(main.titlebarpanle, "btnUpload")));
            }

            Assert.Equal(new[] { "上传完成：1 张单据" }, tips);
            Assert.Equal(0, Queued());
            // Uploaded bills leave td_ls_1; the check below finds them in td_ls_1c.
            Assert.Empty(Rows<Td_Ls_1>("1=1"));
            Assert.Equal(head.dh, (string)headOffice.Store["bills"][head.id]["head"]["dh"]);
            Assert.Equal(2, ((JArray)headOffice.Store["bills"][head.id]["body"]).Count);
            // The queued request was retried, so the issued coupon now carries this sale's number.
            Assert.Equal(head.dh, (string)((JObject)headOffice.Store["coupons"]).Properties().Single(t => t.Name != "C1").Value["issued_dh"]);
            using (var conn = DbHelper.Open(FlagDbType.Self_SQLite))
            {
                Assert.Equal(head.id, conn.Query<Td_Ls_1>("select * from td_ls_1c").Single().id);
            }
        }

        [Fact]
        public void DownloadTakesTheHeadOfficeMasterDataIntoTheStore()
        {
            headOffice.Start();
            using (FrmMain main = new FrmMain())
            {
                main.Show();
                Answering(() => Press(Find(main.titlebarpanle, "btnDownload")));
            }

            // The counts match the master section of the seed.
            Assert.Equal(new[] { "下载完成：支付方式 1 条，商品 2 条，会员 1 条" }, tips);
            using (var conn = DbHelper.Open(FlagDbType.Self_SQLite))
            {
                // sp1 takes the head-office price of 13, sp2 stays as the store had it, and sp3 is
                // added.
                Assert.Equal(new[] { ("sp1", 13m), ("sp2", 3m), ("sp3", 6m) }, conn.Query<Tb_Shopsp>("select * from tb_shopsp order by id").Select(t => (t.id, t.dj_ls)));
                Assert.Equal("王五", conn.Query<Tb_Hy>("select * from tb_hy where id='hy3'").Single().name);
                // Payment type ali arrives with the flag_type given in the seed.
                Assert.Equal(4, conn.Query<Tb_Pay>("select * from tb_pay where id='ali'").Single().flag_type);
            }
        }
    }
}
