/*
 * Drives the report window in-process to check rights, figures and printing. Click calls a
 * control's protected OnClick through reflection and then pumps messages. Find and Shown locate
 * controls by name and the one visible ReportForm, and Cells reads the visible grid rows by
 * column. Sale saves a bill and transfers it so the reports see it, and Grant writes rights rows.
 * OnGrant arms a timer that answers the supervisor dialog a later click opens. Printed reports go
 * to the raw stub and are read back with Job in print order.
 */
using BLL;
using Model;
using Model.Enums;
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using UI;
using Utility;
using Xunit;
using JalriMex.Tests.Pos.Print;

namespace JalriMex.Tests.Pos.Reports
{
    /// <summary>
    /// 报表：权限与主管授权、报表数字与打印、程序启动后的每个标签
    /// </summary>
    public class ReportTests : PrintStore
    {
        /// <summary>
        /// Date used for the sales; bills dated today appear in the reports here without changing
        /// any date filter.
        /// </summary>
        private static readonly string today = DateTime.Now.ToString("yyyy-MM-dd");

        /// <summary>
        /// 新库的管理员登录（如 Program.Logon，但不留下静态的门店给之后的测试）
        /// </summary>
        private static void Admin()
        {
            LogonModel.user = new Tb_UserBLL().GetItem(new { code = "001" });
        }

        private static void Click(Control control)
        {
            // OnClick is protected, so reflection runs the click handlers without a mouse;
            // DoEvents then handles the messages the click queued.
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
            Application.DoEvents();
        }

        private static Control Find(Control parent, string name)
        {
            // Searches all descendants; First throws when no control has the name, which fails the
            // test.
            return parent.Controls.Find(name, true).First();
        }

        /// <summary>
        /// 权限行 (用户, 功能, flag_grant)
        /// </summary>
        private static void Grant(params (string id_user, string bm_function, int flag_grant)[] rows)
        {
            foreach (var (id_user, bm_function, flag_grant) in rows)
            {
                Sql("insert into tb_user_grant (id_user, bm_function, flag_grant) values (@id_user, @bm_function, @flag_grant)", new { id_user, bm_function, flag_grant });
            }
        }

        /// <summary>
        /// 当前显示的报表
        /// </summary>
        private static ReportForm Shown(FrmReport report)
        {
            // Single fails unless exactly one report in panel1 is visible.
            return Find(report, "panel1").Controls.OfType<ReportForm>().Single(t => t.Visible);
        }

        private static object[][] Cells(ReportForm form, params string[] columns)
        {
            // Only visible rows count, so rows hidden by a filter are left out; each row becomes
            // the values of the named columns, in order.
            return ((DataGridView)Find(form, "grid")).Rows.Cast<DataGridViewRow>().Where(r => r.Visible)
                .Select(r => columns.Select(c => r.Cells[c].Value).ToArray()).ToArray();
        }

        private static void PrintFirstRow(ReportForm form)
        {
            DataGridView grid = (DataGridView)Find(form, "grid");
            // Selecting a cell in the first row makes it the current row that the print button
            // prints.
            grid.CurrentCell = grid.Rows[0].Cells[0];
            Click(Find(form, "btnPrint"));
        }

        /// <summary>
        /// 存入并转入零售表的单据，rq 为其日期
        /// </summary>
        private static void Sale(string dh, string rq, params (decimal dj, decimal sl)[] lines)
        {
            var (head, body, sks) = Bill(dh, lines);
            // Appends the time 10:00:00 to the date.
            head.rq = rq + " 10:00:00";
            var bll = new SaveBillBLL();
            // Transfer runs after Save and moves the bill into the retail tables the reports read.
            Assert.True(bll.Save(head, body, sks).Success);
            Assert.True(bll.Transfer(head.id, head, body, sks).Success);
        }

        /// <summary>
        /// 显示授权框时交给 answer 处理
        /// </summary>
        private static void OnGrant(Action<FrmGrant> answer)
        {
            // Uses a WinForms timer, whose ticks still run inside the grant dialog's modal loop;
            // so OnGrant must be called before the click that opens the dialog.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                FrmGrant grant = Application.OpenForms.OfType<FrmGrant>().FirstOrDefault(t => t.Visible);
                if (grant != null)
                {
                    // Disposed before answering so the handler runs only once, even if answer
                    // leaves the dialog open.
                    timer.Dispose();
                    answer(grant);
                }
            };
            timer.Start();
        }

        [Fact]
        public void A_right_is_granted_refused_or_left_to_a_supervisor_who_holds_it()
        {
            Sql("insert into tb_user (id, code, name, pwd) values ('sup', '9001', '主管', '888'), ('clerk', '9002', '店员', '777')");
            // flag_grant 1 grants, 2 asks for a supervisor and no row refuses. Here user1 holds
            // BBLSHZ at 1 and BBSYBB at 2, and has no BBLSMX row.
            Grant(("user1", "BBLSHZ", 1), ("user1", "BBSYBB", 2), ("sup", "BBSYBB", 1), ("clerk", "BBSYBB", 2));
            var bll = new GrantBLL();

            Assert.True(bll.IsGrant(BmFunction.BBLSHZ).Success);
            var warning = bll.IsGrant(BmFunction.BBSYBB);
            Assert.Equal((false, ErrorLevel.Warning), (warning.Success, warning.Level));
            var refused = bll.IsGrant(BmFunction.BBLSMX);
            Assert.Equal((false, ErrorLevel.Error), (refused.Success, refused.Level));

            // A wrong password is reported. The clerk holds BBSYBB only at 2 and the supervisor
            // has no BBLSHZ row, so both fail; only the supervisor holding 1 with the right
            // password passes.
            Assert.Contains("工号或密码错误", bll.Approve(BmFunction.BBSYBB, "9001", "000").Message);
            Assert.False(bll.Approve(BmFunction.BBSYBB, "9002", "777").Success);
            Assert.False(bll.Approve(BmFunction.BBLSHZ, "9001", "888").Success);
            Assert.True(bll.Approve(BmFunction.BBSYBB, "9001", "888").Success);
        }

        [Fact]
        public void Tabs_follow_the_rights_and_a_warning_tab_opens_only_on_a_supervisors_ok()
        {
            Sql("insert into tb_user (id, code, name, pwd) values ('sup', '9001', '主管', '888')");
            // user1 holds the margin right at 2 and the supervisor at 1, so its tab shows but
            // opening it needs approval.
            Grant(("user1", "BBLSHZ", 1), ("user1", "BBSYBB", 1), ("user1", "GNYK_BBGL_BBLSHZ", 2), ("sup", "GNYK_BBGL_BBLSHZ", 1));
            using (FrmReport report = new FrmReport())
            {
                report.Show();
                Control title = Find(report, "title");
                // The rights decide which tabs appear and in what order; the first tab is shown
                // when the window opens.
                Assert.Equal(new[] { "商品零售汇总", "收银报表", "毛利报表", "换现查询" }, title.Controls.OfType<Label>().Where(t => t.Name.StartsWith("menu")).Select(t => t.Text));
                Assert.IsType<FrmSpSaleTotal>(Shown(report));

                // Cancelling the dialog leaves the current report in place.
                OnGrant(grant => grant.DialogResult = DialogResult.Cancel);
                Click(Find(title, "menu0101"));
                Assert.IsType<FrmSpSaleTotal>(Shown(report));

                bool wrong = true;
                // wrong stays false only if the bad password is refused, the dialog stays open and
                // the right password is accepted.
                OnGrant(grant => wrong = grant.Approve("9001", "000") || !grant.Visible || !grant.Approve("9001", "888"));
                Click(Find(title, "menu0101"));
                Assert.False(wrong);
                Assert.IsType<FrmML>(Shown(report));
            }
        }

        [Fact]
        public void The_margin_tab_follows_the_margin_right_and_not_the_tab_before_it()
        {
            string[] Tabs()
            {
                using (FrmReport report = new FrmReport())
                {
                    report.Show();
                    return Find(report, "title").Controls.OfType<Label>().Where(t => t.Name.StartsWith("menu")).Select(t => t.Text).ToArray();
                }
            }

            // With only the cashier-report right the margin tab is absent, and with only the
            // margin right the cashier tab is absent; the exchange tab shows either way.
            Grant(("user1", "BBSYBB", 1));
            Assert.Equal(new[] { "收银报表", "换现查询" }, Tabs());
            // Rights are cleared between the two windows so each tab list reflects a single right.
            Sql("delete from tb_user_grant where id_user = 'user1'");
            Grant(("user1", "GNYK_BBGL_BBLSHZ", 1));
            Assert.Equal(new[] { "毛利报表", "换现查询" }, Tabs());
        }

        [Fact]
        public void The_keyboard_button_opens_a_keyboard_that_types_into_the_focused_box()
        {
            Admin();
            using (FrmReport report = new FrmReport())
            {
                report.Show();
                TextBox search = (TextBox)Find(Shown(report), "txtSearch");
                search.Focus();
                Click(Find(report, "keyboard"));
                FrmKeyboardNew keyboard = Application.OpenForms.OfType<FrmKeyboardNew>().Single();
                // Types 1 and A, deletes A with backspace, then types B, giving 1B.
                foreach (string key in new[] { "key1", "keyA", "key退格", "keyB" })
                {
                    Click(keyboard.Controls[key]);
                }
                Assert.Equal("1B", search.Text);
                Click(keyboard.Controls["key关闭"]);
                Assert.Empty(Application.OpenForms.OfType<FrmKeyboardNew>());
            }
        }

        [Fact]
        public void Sales_summary_adds_up_the_bills_of_the_range_and_the_summary_and_cashier_report_print()
        {
            Admin();
            Sql("insert into tb_shopsp (id, id_sp, bm, mc, dj_ls) values ('sp0', 'sp0', '01', '苹果', 9.99), ('sp1', 'sp1', '02', '香蕉', 2.5)");
            // For today, apples are 3 + 1 = 4 at 9.99 = 39.96 and bananas 2 at 2.5 = 5, for a
            // total of 6 and 44.96. Yesterday's LS003 adds 0 apples and 4 bananas.
            Sale("LS001", today, (9.99m, 3), (2.5m, 2));
            Sale("LS002", today, (9.99m, 1));
            Sale("LS003", DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"), (9.99m, 0), (2.5m, 4));
            Template("100", "2", "", RawPrinter());
            using (FrmReport report = new FrmReport())
            {
                report.Show();
                FrmSpSaleTotal total = Assert.IsType<FrmSpSaleTotal>(Shown(report));
                Assert.Equal(new[] { new object[] { "苹果", 4m, 39.96m }, new object[] { "香蕉", 2m, 5m } }, Cells(total, "mc", "sl", "je_ss"));
                Assert.Equal("合计  数量：6  金额：44.96", Find(total, "lblTotal").Text);

                ((DateTimePicker)Find(total, "dtpBegin")).Value = DateTime.Today.AddDays(-1);
                // With the start date moved back a day, bananas become 6 and 15, and the printed
                // total is 10 and 44.96 + 10 = 54.96.
                Click(Find(total, "btnSearch"));
                Assert.Equal(new[] { new object[] { "苹果", 4m, 39.96m }, new object[] { "香蕉", 6m, 15m } }, Cells(total, "mc", "sl", "je_ss"));

                // This first print is job 1 on the stub, and the cashier report below becomes job
                // 2.
                Assert.True(total.Print().Success);
                string text = Job(1);
                Assert.Contains("商品零售汇总", text);
                Assert.Contains("门店名称:一号店", text);
                Assert.Matches(@"香蕉\s+6\s+15", text);
                Assert.Matches(@"合计\s+10\s+54.96", text);

                Click(Find(report, "menu03"));
                FrmSy sy = Assert.IsType<FrmSy>(Shown(report));
                // The cashier report covers today only, all paid in cash: 44.96.
                Assert.Equal(new[] { new object[] { "管理员", 44.96m, 44.96m } }, Cells(sy, "mc_user", "je_xj", "je_total"));
                Assert.True(sy.Print().Success);
                text = Job(2);
                Assert.Contains("收银报表", text);
                Assert.Contains("现金 44.96", text);
                Assert.Contains("合计 44.96", text);
            }
        }

        [Fact]
        public void The_text_filter_shows_only_the_matching_rows_and_totals_them()
        {
            Admin();
            // Three one-line bills of 4, 2 and 1; the filter must keep only LS201, and the total
            // must count only its 1.
            Sale("LS203", today, (4m, 1));
            Sale("LS202", today, (2m, 1));
            Sale("LS201", today, (1m, 1));
            using (FrmReport report = new FrmReport())
            {
                report.Show();
                Click(Find(report, "menu04"));
                ReportForm bills = Shown(report);
                Find(bills, "txtSearch").Text = "LS201";
                Click(Find(bills, "btnSearch"));
                Assert.Equal("LS201", Cells(bills, "dh").Single()[0]);
                // Totals come from the visible rows only, so goods, discount and due all read 1
                // and 0.
                Assert.Equal("合计  商品金额：1  优惠：0  应收：1", Find(bills, "lblTotal").Text);
            }
        }

        [Fact]
        public void From_the_programs_start_every_tab_shows_its_rows_and_reprints()
        {
            Admin();
            string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            Sql("insert into tb_shopsp (id, id_sp, bm, mc, dj_ls, dj_jh, sl_kc) values ('sp0', 'sp0', '01', '苹果', 9.99, 6, 20)");
            // One promotion runs from yesterday to tomorrow and the other ended long ago, so the
            // promotion tab must list only CX01.
            Sql("insert into tb_promote_zkm (id, dh, rule_name, day_b, day_e) values ('z1', 'CX01', '满百减十', @b, @e), ('z2', 'CX00', '已过期', '2020-01-01', '2020-01-31')",
                new { b = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"), e = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd") });
            Sale("LS101", today, (9.99m, 3));
            // A handover of 29.97 in one sale with one cash row, matching LS101's 3 × 9.99.
            Sql("insert into td_ls_jb_1 (id_shop, id, rq, id_lszd, id_user, je_xs, bs_xs) values ('shop1', 'lsjb1', @now, 'lszd1', '1', 29.97, 1)", new { now });
            Sql("insert into td_ls_jb_2 (id, id_bill, xh, bs, je, id_pay, flag_type) values ('jb2', 'lsjb1', 1, 1, 29.97, 'cash', 1)");
            Sql("insert into td_hx (id, dh, rq, je_sm, je_hx, id_user, id_pay) values ('hx1', 'HX01', @now, 100, 100, '1', 'cash')", new { now });
            Sql("insert into tb_hy (id, membercard, name) values ('hy1', 'K001', '张三'), ('hy2', 'K002', '李四')");
            // Two top-ups for two members; the second rq has .1 appended, so the two rows differ
            // in rq.
            Sql("insert into tz_hy_czflow (rq, id_shop, id_lsjb, id_pay, id_hy, je, je_zs, id_create, dh) values (@now, 'shop1', 'lsjb1', 'cash', 'hy1', 100, 10, '1', 'CZ01'),"
                + " (@now || '.1', 'shop1', 'lsjb1', 'cash', 'hy2', 50, 0, '1', 'CZ02')", new { now });
            Template("100", "2", "", RawPrinter());

            using (FrmMain main = new FrmMain())
            {
                main.Show();
                // Opens the reports through the main window's navigation button, the way a user
                // reaches them after start-up.
                Click(Find(main.navigationbarpanle, "FrmReport"));
                FrmReport report = Assert.IsType<FrmReport>(main.mainBody.Controls.Cast<Control>().Single());
                var tabs = Find(report, "title").Controls.OfType<Label>().Where(t => t.Name.StartsWith("menu")).ToList();
                // Eleven tabs, and each must show at least one row from the data inserted above.
                Assert.Equal(11, tabs.Count);
                foreach (Label tab in tabs)
                {
                    Click(tab);
                    Assert.NotEmpty(Cells(Shown(report)));
                }

                Click(Find(report, "menu0101"));
                // Margin row: 3 sold for 3 × 9.99 = 29.97, cost 3 × 6 = 18, margin 29.97 − 18 =
                // 11.97.
                Assert.Equal(new object[] { 3m, 29.97m, 18m, 11.97m }, Cells(Shown(report), "sl", "je", "je_cb", "je_ml").Single());

                Click(Find(report, "menu07"));
                Assert.Equal("CX01", Cells(Shown(report), "dh").Single()[0]);

                // Opening the top-up tab with id_hy filters it to that member's CZ02 of 50;
                // clicking the tab again shows both rows.
                report.selectreport("menu10", new Hashtable { { "id_hy", "hy2" } });
                Assert.Equal(new object[] { "CZ02", 50m }, Cells(Shown(report), "dh", "je").Single());
                Click(Find(report, "menu10"));
                Assert.Equal(2, Cells(Shown(report)).Length);

                Click(Find(report, "menu04"));
                // Prints the first bill row, which becomes the first job on the stub.
                PrintFirstRow(Shown(report));
                Assert.Contains("单号:LS101", Job(1));

                Click(Find(report, "menu06"));
                // Printing the handover produces two jobs: job 2 holds the handover list and job 3
                // the sold product line.
                PrintFirstRow(Shown(report));
                Assert.Contains("收银交班清单", Job(2));
                Assert.Matches(@"苹果\s+3\s+29.97", Job(3));
            }
        }
    }
}
