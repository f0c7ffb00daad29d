/*
 * Base for cash screen tests. It seeds two goods and a member on top of the print store's data,
 * and adds helpers that press controls, scan barcodes and act on modal dialogs through protected
 * WinForms methods called by reflection.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using UI;
using Xunit;

namespace JalriMex.Tests.Pos.Checkout
{
    /// <summary>
    /// 收银界面的测试：商品牛奶（6901，会员价 11）、面包（6902）与会员张三（K001，按会员价），及点按、扫码、应对模态窗口
    /// </summary>
    public abstract class CashScreenStore : Print.PrintStore
    {
        protected CashScreenStore()
        {
            // 6901 costs 12.5 with a member price of 11, while 6902 has dj_hy 0; both have 10 in
            // stock.
            Sql("insert into tb_shopsp (id, id_sp, bm, barcode, mc, dw, dj_ls, dj_hy, sl_kc) values ('sp1', 'sp1', '0001', '6901', '牛奶', '盒', 12.5, 11, 10), ('sp2', 'sp2', '0002', '6902', '面包', '个', 3, 0, 10)");
            Sql("insert into tb_hy (id, id_hyfl, membercard, name, phone, flag_yhlx) values ('hy1', 'fl1', 'K001', '张三', '13800000001', 2)");
        }

        /// <summary>
        /// First throws if no control of that name exists anywhere below parent.
        /// </summary>
        protected static Control Find(Control parent, string name) => parent.Controls.Find(name, true).First();

        /// <summary>
        /// 点一下：经典界面的按钮绑的是 MouseDown，表格界面的是 Click
        /// </summary>
        protected static void Press(Control control)
        {
            // Raising both protected handlers reaches whichever event the control is bound to.
            // DoEvents then runs whatever the press posted.
            typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0) });
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
            Application.DoEvents();
        }

        protected static void Scan(Control screen, string barcode)
        {
            Control txt = Find(screen, "txtBarcode");
            txt.Text = barcode;
            // Enter in the barcode box submits the code; only KeyDown is raised, and no DoEvents
            // follows.
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(txt, new object[] { new KeyEventArgs(Keys.Enter) });
        }

        /// <summary>
        /// 下一个打开的模态窗口 T 出现时对它做 act（在其模态循环中）
        /// </summary>
        protected static Timer Modal<T>(Action<T> act) where T : Form
        {
            // A WinForms timer ticks on the UI thread, so it still fires inside ShowDialog's modal
            // loop while the caller is blocked.
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Modal && f.Visible);
                if (form != null)
                {
                    // Stopped before act so that a slow act or a later dialog does not trigger it
                    // again.
                    timer.Stop();
                    act(form);
                }
            };
            timer.Start();
            // Returned so the caller can stop or dispose it if the dialog never opens.
            return timer;
        }

        protected static FrmLsBase OpenCashScreen(FrmMain main)
        {
            main.Show();
            // The navigation button named FrmLs opens the cash screen.
            Press(Find(main.navigationbarpanle, "FrmLs"));
            // The cash screen must be the only control in mainBody and derive from FrmLsBase.
            return Assert.IsAssignableFrom<FrmLsBase>(main.mainBody.Controls.Cast<Control>().Single());
        }
    }
}
