/*
 * Exercises the point-of-sale WinForms screens against rows that each test writes with Sql and
 * reads back with Rows. Tests log a user on through Program.Logon, build real forms, press
 * controls through the Click helper and locate children with Find, then assert on grids, labels
 * and stored bills. Lock-screen checks call Logon first so the unlock password belongs to user
 * 001. The network test runs a one-shot local TCP server to act as the head-office address.
 */
using BLL;
using Model;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using UI;
using Utility;
using Xunit;

namespace JalriMex.Tests.Pos.UI
{
    public class MainWindowTests : PosStore
    {
        private static void Click(Control control)
        {
            // OnClick is protected, so reflection raises the Click handlers for any control type,
            // not only buttons, which lack a public PerformClick otherwise.
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
            // Pumps pending window messages so layout and data-binding work queued by the handler
            // finishes before the test asserts.
            Application.DoEvents();
        }

        private static Control Find(Control parent, string name)
        {
            // Searches all descendants; First throws when nothing matches, so a renamed control
            // fails the test at this call.
            return parent.Controls.Find(name, true).First();
        }

        [Fact]
        public void StartLogsTheConfiguredUserInAndBuildsBothBarsFromAFreshStore()
        {
            // An unknown code is rejected, while "001" succeeds and fills LogonModel.user, which
            // the title label reads.
            Assert.False(Program.Logon("nobody"));
            Assert.True(Program.Logon("001"));
            Assert.Equal("管理员", LogonModel.user.name);

            using (FrmMain form = new FrmMain())
            {
                // The controller must hand back the same window instance that was just
                // constructed.
                Assert.Same(form, new MainController().FrmMain);
                Control title = Find(form.titlebarpanle, "funcAreasPanle");
                // Sequence equality also checks order, so reordering the title buttons breaks this
                // assertion.
                Assert.Equal(new[] { "btnExit", "btnMinimized", "btnPrint", "btnlock", "lblWLAN", "btnDownload", "btnUpload", "btnyiwen", "btnMore" },
                    title.Controls.Cast<Control>().Select(t => t.Name));
                // Each title control must lie fully inside the panel; its name is the failure
                // message.
                Assert.All(title.Controls.Cast<Control>(), t => Assert.True(title.ClientRectangle.Contains(t.Bounds), t.Name));
                Assert.Equal(":管理员", Find(form.titlebarpanle, "lblMaster").Text);
                Assert.Equal(new[] { "收银", "订单", "会员", "调价", "库存", "报表", "设置" },
                    Find(form.navigationbarpanle, "flpMenu").Controls.Cast<Control>().Select(t => t.Text));
            }
        }

        [Fact]
        public void ANavigationClickShowsItsPageReadFromTheStore()
        {
            Sql("insert into tb_hy (id, membercard, name, phone) values ('hy1', 'K001', '张三', '13800000001'), ('hy2', 'K002', '李四', '13900000002')");
            Sql("insert into tb_shopsp (id, id_sp, bm, mc, dj_ls, sl_kc) values ('sp1', 'sp1', '0001', '苹果', 5.5, 12)");
            using (FrmMain form = new FrmMain())
            {
                // Showing the form matters because Visible reports false for children of an
                // unshown parent.
                form.Show();
                Click(Find(form.navigationbarpanle, "FrmMemberlist"));

                FrmMemberlist members = Assert.IsType<FrmMemberlist>(form.mainBody.Controls.Cast<Control>().Single());
                Assert.True(members.Visible);
                DataGridView grid = (DataGridView)Find(members, "grid");
                Assert.Equal(new[] { "K001", "K002" }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["membercard"].Value));
                // Searching "李" should leave only 李四, so the grid shrinks from two rows to K002.
                Find(members, "txtSearch").Text = "李";
                Click(Find(members, "btnSearch"));
                Assert.Equal("K002", grid.Rows.Cast<DataGridViewRow>().Single().Cells["membercard"].Value);

                Assert.Single(form.navigationbarpanle.Controls.Find("FrmSellout", true));
                Click(Find(form.navigationbarpanle, "FrmStock"));
                FrmStock goods = Assert.IsType<FrmStock>(form.mainBody.Controls.Cast<Control>().Single());
                DataGridViewRow row = ((DataGridView)Find(goods, "grid")).Rows.Cast<DataGridViewRow>().Single();
                // Cell values compare as decimals, so 5.5m and 12m must match the stored price and
                // stock exactly.
                Assert.Equal(("苹果", 5.5m, 12m), (row.Cells["mc"].Value, row.Cells["dj_ls"].Value, row.Cells["sl_kc"].Value));
                // Opening the stock page hides the member page while mainBody keeps one child.
                Assert.False(members.Visible);
            }
        }

        [Fact]
        public void TheOrderPageTurnsAStoredOnlineOrderIntoABillOnce()
        {
            Sql("insert into tb_pay (id, mc, flag_type, flag_nojf) values ('online', '线上支付', 88, 0)");
            // One online order whose single line is 3 × 10 = 30, matching je_ys and je_pay.
            Sql("insert into td_ls_dd_1 (id, dh, rq, bm_djlx, flag_type, je_mxtotal, je_ys, je_yh, je_pay, bz) values ('dd1', 'WX001', '2025-06-01 12:00:00', 'WX', 2, 30, 30, 0, 30, '')");
            Sql("insert into td_ls_dd_2 (id, id_bill, xh, id_shopsp, id_sp, sl, dj, je) values ('l1', 'dd1', 1, 'sp1', 'sp1', 3, 10, 30)");
            using (FrmOrderList page = new FrmOrderList())
            {
                page.Show();
                DataGridView grid = (DataGridView)Find(page, "grid");
                Assert.Equal("未接单", grid.Rows[0].Cells["status"].Value);

                // Accept converts the bound order row into a bill and returns a BaseResult.
                BaseResult br = page.Accept((Td_Ls_Dd_1)grid.Rows[0].DataBoundItem);

                // Joining Message shows the failure text if acceptance did not succeed.
                Assert.True(br.Success, string.Join(";", br.Message));
                Td_Ls_1 head = Rows<Td_Ls_1>("dh='WX001'").Single();
                Assert.Equal(30m, head.je_ys);
                Assert.Equal(3m, Rows<Td_Ls_2>("id_bill=@id", new { head.id }).Single().sl);
                Assert.Equal("已接单", grid.Rows[0].Cells["status"].Value);
                // Accepting the same order again is refused with the duplicate-acceptance message.
                Assert.Contains("请勿重复接单", page.Accept((Td_Ls_Dd_1)grid.Rows[0].DataBoundItem).Message);
            }
        }

        [Fact]
        public void TheLockScreenOpensOnlyWithTheLoggedInUsersPassword()
        {
            Program.Logon("001");
            using (FrmLock frm = new FrmLock())
            {
                frm.Show();
                Assert.False(frm.Unlock("321"));
                Assert.Equal("密码错误", Find(frm, "lblTip").Text);
                frm.Close();
                // Closing without the right password leaves the lock form visible.
                Assert.True(frm.Visible);

                Assert.True(frm.Unlock("123"));
                Assert.False(frm.Visible);
            }
        }

        [Fact]
        public async Task NetworkStateIsOnlineOnlyWhenTheHeadOfficeAddressAnswers()
        {
            // Port 0 lets the system pick a free port, read back from LocalEndpoint.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            Task server = Task.Run(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    // Consumes the request before replying so the client does not see a reset
                    // connection.
                    stream.Read(new byte[4096], 0, 4096);
                    // Even a 404 counts as online, since any HTTP answer shows the address is
                    // reachable.
                    byte[] answer = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                    stream.Write(answer, 0, answer.Length);
                }
            });

            Assert.True(TitleBar.Online(url));
            await server;
            listener.Stop();
            // The server accepted one connection and the listener is stopped, so this attempt is
            // refused and reports offline.
            Assert.False(TitleBar.Online(url));
        }
    }
}
