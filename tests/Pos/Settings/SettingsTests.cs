/*
 * Tests the general settings page by driving the real main form. The page is opened through the
 * navigation bar and the settings menu, edited by setting private controls found by reflection,
 * and saved by raising its button clicks. The stored local settings and files are then checked,
 * often after going back and reopening the page. Modal dialogs that the page opens block the
 * calling code, so Dialogs answers them from a timer that runs inside their message loop. Each
 * test starts from a freshly shown FrmMain and empty settings ini files, and the test's Dispose
 * tears that state down.
 */
using BLL;
using Microsoft.Win32;
using Model;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using UI;
using Utility;
using Xunit;

namespace JalriMex.Tests.Pos.Settings
{
    /// <summary>
    /// 通用设置页：从主界面导航“设置” → “通用设置”打开，改、存、返回、重开
    /// </summary>
    public class SettingsTests : PosStore, IDisposable
    {
        /// <summary>
        /// The main form that every test opens; the settings pages are hosted in its mainBody
        /// panel.
        /// </summary>
        private readonly FrmMain main;

        public SettingsTests()
        {
            // 与 Program.Main 一样备好 CACHE 目录；每个测试从空的配置文件开始
            Directory.CreateDirectory(Path.GetDirectoryName(PublicUtil.UISettingIni));
            // Both ini files are deleted so that no value saved by an earlier test is shown on the
            // page.
            File.Delete(PublicUtil.UISettingIni);
            File.Delete(Path.Combine(Path.GetDirectoryName(PublicUtil.UISettingIni), "Setting.ini"));
            main = new FrmMain();
            main.Show();
        }

        /// <summary>
        /// Disposes the main form first and resets the static special-business flag, which loading
        /// parameters can change. It then calls the inherited Dispose, since this explicit
        /// implementation cannot be reached by that name.
        /// </summary>
        void IDisposable.Dispose()
        {
            main.Dispose();
            BaseBLL.flag_special_business = "0";
            Dispose();
        }

        private static T F<T>(Form page, string name)
        {
            // Reads a private instance field of the page. A wrong name makes GetField return null,
            // so the call fails with a NullReferenceException rather than a clear message.
            return (T)page.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);
        }

        private static void Click(Control control)
        {
            // Raising the protected OnClick fires the Click handlers even on controls that
            // PerformClick would skip. On an auto-check CheckBox it also toggles Checked, which
            // the tests rely on. DoEvents then runs anything the handlers posted.
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
            Application.DoEvents();
        }

        private static void WaitFor(Func<bool> done)
        {
            // Polls for at most 200 × 50 ms, about 10 seconds, pumping messages so UI work can
            // finish, then fails if the condition is still false.
            for (int i = 0; i < 200 && !done(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            Assert.True(done());
        }

        /// <summary>
        /// 执行 action，其间弹出的对话框：提示框记下文字后取消，其他窗体交给 handle；返回提示的文字
        /// </summary>
        private static List<string> Dialogs(Action action, Action<Form> handle = null)
        {
            List<string> shown = new List<string>();
            // A Windows Forms timer ticks on the UI thread. Its ticks still arrive while action
            // sits inside a modal ShowDialog loop, which is how dialogs get answered.
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    // Only modal forms still waiting for a result are taken, so a form already
                    // answered on an earlier tick is not handled twice. The list is copied because
                    // handling changes OpenForms.
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.DialogResult == DialogResult.None).ToList())
                    {
                        if (form is Messages)
                        {
                            shown.Add(form.Controls.Find("lblMessage", true)[0].Text);
                            form.DialogResult = DialogResult.Cancel;
                        }
                        else
                        {
                            // The timer is stopped while handle runs so that a nested dialog loop
                            // inside the handler cannot re-enter this tick. A non-message dialog
                            // with a null handle throws here.
                            timer.Stop();
                            handle(form);
                            timer.Start();
                        }
                    }
                };
                timer.Start();
                action();
            }
            return shown;
        }

        private FrmSettingGeneral Open()
        {
            // The settings menu must be the only control in mainBody before its general entry is
            // clicked, and the general page must then replace it.
            Click(main.navigationbarpanle.Controls.Find("FrmSetting", true)[0]);
            FrmSetting menu = Assert.IsType<FrmSetting>(main.mainBody.Controls.Cast<Control>().Single());
            Click(menu.Controls.Find("FrmSettingGeneral", true)[0]);
            return Assert.IsType<FrmSettingGeneral>(main.mainBody.Controls.Cast<Control>().Single());
        }

        private static List<string> Save(FrmSettingGeneral page)
        {
            return Dialogs(() => Click(F<Control>(page, "btnSave")));
        }

        private static string Stored(string bm)
        {
            // Returns null when the setting code has never been stored.
            return new Ts_LocalBLL().Get().FirstOrDefault(t => t.bm == bm)?.value;
        }

        [Fact]
        public void ChangedSettingsAreKeptInTheStoreTheIniFilesAndTheRegistry()
        {
            // A flag_type 5 pay config row supplies the merchant shown in the face-pay box when
            // the page opens.
            Sql("insert into tb_pay_config (id, flag_type, parmcode, parmvalue) values ('c1', 5, 'pay_wx_mch_id_child', 'MCH01')");
            Local("pos_gd_maxcount", "30");
            // Takes the last installed printer, so the machine needs at least one.
            string printer = PrinterSettings.InstalledPrinters.Cast<string>().Last();
            string shopId = "SHOP-" + Guid.NewGuid().ToString("N");
            // The shop id is also written to the registry, so the old value is restored in
            // finally.
            string oldShopId = SystemUtil.ReadFromRegistry("op_shop_id");
            FrmSettingGeneral page = Open();
            Assert.Equal("30", F<TextBox>(page, "txt_pos_gd_maxcount").Text);
            Assert.Equal("MCH01", F<TextBox>(page, "txt_wx_facepay_mch").Text);
            Assert.True(F<CheckBox>(page, "cb_xtsp_on").Checked);
            Assert.False(F<Panel>(page, "panel_print_sl_xs").Visible);

            Click(F<CheckBox>(page, "ck_base_sk_yhj"));
            Click(F<CheckBox>(page, "cb_xtsp_off"));
            Click(F<CheckBox>(page, "ck_realtimepromotion"));
            F<ComboBox>(page, "cb_money_symbol").SelectedValue = "€";
            F<ComboBox>(page, "cb_print_xs").SelectedValue = "1";
            F<NumericUpDownEx>(page, "txt_print_je_xs").Value = 3;
            F<TextBox>(page, "txt_pos_gd_maxcount").Text = "80";
            F<ComboBox>(page, "cb_printlable_price").SelectedItem = printer;
            F<ComboBox>(page, "cb_label_dj_xs").SelectedValue = "1";
            F<TextBox>(page, "txt_op_shop_id").Text = shopId;
            try
            {
                // Saving asks whether to log in again; Dialogs cancels that prompt, and the values
                // must be stored anyway.
                Assert.Equal(new[] { "配置修改必须重新登录才\r\n可启用，是否重新登录？" }, Save(page));
                Assert.Equal(("1", "0", "€", "3", "80"), (Stored("sk_show_yhj"), Stored("mergextsp"), Stored("money_symbol"), Stored("print_je_digit"), Stored("pos_gd_maxcount")));

                Click(F<Control>(page, "btnGoback"));
                Assert.True(page.IsDisposed);
                // After going back, mainBody must hold the very FrmSetting instance that a new
                // MainController returns, so the menu form is shared rather than rebuilt.
                Assert.Same(new MainController().FrmSetting, main.mainBody.Controls.Cast<Control>().Single());
                page = Open();
                Assert.True(F<CheckBox>(page, "ck_base_sk_yhj").Checked);
                Assert.True(F<CheckBox>(page, "cb_xtsp_off").Checked);
                Assert.False(F<CheckBox>(page, "cb_xtsp_on").Checked);
                Assert.True(F<CheckBox>(page, "ck_realtimepromotion").Checked);
                Assert.Equal("€", F<ComboBox>(page, "cb_money_symbol").SelectedValue);
                // Choosing "1" for the print decimals shows the amount-decimals panel on reopen,
                // while the quantity panel was hidden at the start.
                Assert.True(F<Panel>(page, "panel_print_je_xs").Visible);
                Assert.Equal(3, F<NumericUpDownEx>(page, "txt_print_je_xs").Value);
                Assert.Equal("80", F<TextBox>(page, "txt_pos_gd_maxcount").Text);
                Assert.Equal(printer, F<ComboBox>(page, "cb_printlable_price").Text);
                Assert.Equal("1", F<ComboBox>(page, "cb_label_dj_xs").SelectedValue);
                Assert.Equal(shopId, F<TextBox>(page, "txt_op_shop_id").Text);
            }
            finally
            {
                SystemUtil.WriteToRegistry("op_shop_id", oldShopId);
            }
        }

        [Fact]
        public void BadInputIsRefusedAndNothingIsSaved()
        {
            FrmSettingGeneral page = Open();
            ComboBox plu = F<ComboBox>(page, "cb_scale_plu"), plu2 = F<ComboBox>(page, "cb_scale_plu2");
            F<TextBox>(page, "txt_pos_gd_maxcount").Text = "5x";
            // "5x" is not a whole number, so saving stops with the maximum held-bills message.
            Assert.Equal(new[] { "最大挂单数填写不正确" }, Save(page));
            F<TextBox>(page, "txt_pos_gd_maxcount").Text = "20";
            // Each pair of PLU formats is refused: the same value twice, both 13-digit formats (1
            // and 2), and both 18-digit formats (4 and 6).
            foreach (var (a, b, message) in new[] { ("2", "2", "PLU码格式,PLU码格式2 选中值不允许重复!"), ("1", "2", "PLU码格式,PLU码格式2 不允许同时采用13位码!"), ("4", "6", "PLU码格式,PLU码格式2 不允许同时采用18位码!") })
            {
                plu.SelectedValue = a;
                plu2.SelectedValue = b;
                Assert.Equal(new[] { message }, Save(page));
            }
            // The first format is left at 4 from the last loop pass, so the pair 4 and 1 is what
            // is finally stored.
            plu2.SelectedValue = "1";
            Click(F<CheckBox>(page, "cb_wx_facepay_start"));
            F<TextBox>(page, "txt_wx_facepay_mch").Text = "M100";
            // Enabling face pay with a merchant but no device number is refused, and none of the
            // page's values are stored.
            Assert.Equal(new[] { "设备号不能为空,请先进行验证" }, Save(page));
            Assert.Null(Stored("pos_gd_maxcount"));

            // Turning face pay off again removes the last error, so this save stores everything.
            Click(F<CheckBox>(page, "cb_wx_facepay_start"));
            Save(page);
            Assert.Equal(("20", "4", "1"), (Stored("pos_gd_maxcount"), Stored("barcode_type"), Stored("barcode_type2")));
        }

        [Fact]
        public void SettingsLockedByTheHeadOfficeCannotBeChanged()
        {
            // flag_allowedit 0 locks the held-bills box and the three controls behind hycl, while
            // 1 leaves the bill-number rule editable. An unknown code must be ignored without
            // error, and unrelated controls stay enabled.
            Sql("insert into ts_parm_pos (id_masteruser, id, parmcode, flag_allowedit) values ('m', '1', 'pos_gd_maxcount', 0), ('m', '2', 'hycl', 0), ('m', '3', 'billnumberrule', 1), ('m', '4', 'no_such_code', 0)");
            FrmSettingGeneral page = Open();
            Assert.False(F<TextBox>(page, "txt_pos_gd_maxcount").Enabled);
            Assert.DoesNotContain(new[] { "cb_cl_on", "cb_cl_off", "cb_base_cl" }, name => F<Control>(page, name).Enabled);
            Assert.True(F<CheckBox>(page, "cb_dhrule_flow").Enabled);
            Assert.True(F<CheckBox>(page, "ck_bak").Enabled);
        }

        [Fact]
        public void TheVoiceTestSavesThenPlaysTheSwitchedOnVoicesOrAPaymentPrompt()
        {
            FrmSettingGeneral page = Open();
            Directory.CreateDirectory(Path.GetDirectoryName(VoiceOutput.LogFile));
            File.WriteAllText(VoiceOutput.LogFile, "");
            // Each log line is tab-separated with the spoken text in the third field. The extra
            // 200 ms lets any further lines arrive before the list is read.
            List<string> Played(int count)
            {
                WaitFor(() => File.ReadAllLines(VoiceOutput.LogFile).Length >= count);
                Thread.Sleep(200);
                return File.ReadAllLines(VoiceOutput.LogFile).Select(t => t.Split('\t')[2]).ToList();
            }
            Click(F<CheckBox>(page, "ck_base_skbb"));
            Click(F<CheckBox>(page, "ck_base_button_voice"));

            // The test button saves first, so open_speech is stored as 1 before anything plays.
            Assert.Equal(new[] { "测试播报..." }, Dialogs(() => Click(F<Control>(page, "btn_speech_test"))));
            Assert.Equal("1", Stored("open_speech"));
            // With both options on, the click sound and the 0.01 cash prompt play in no fixed
            // order, so they are sorted before comparing.
            Assert.Equal(new[] { "嘀", "现金收款0.01元" }, Played(2).OrderBy(t => t, StringComparer.Ordinal));

            Click(F<CheckBox>(page, "ck_base_skbb"));
            Click(F<CheckBox>(page, "ck_base_button_voice"));
            Dialogs(() => Click(F<Control>(page, "btn_speech_test")));
            // With both options off again, only the payment prompt plays, as the third line.
            Assert.Equal("现金收款0.01元", Played(3).Last());
            VoiceUtil.Send();
            // Calling VoiceUtil.Send afterwards must not add a line, so the count stays 3.
            Assert.Equal(3, Played(3).Count);
        }

        [Fact]
        public void FacePayRegistrationFillsTheDeviceNumberFromTheHeadOffice()
        {
            string store = Path.Combine(Path.GetTempPath(), "headoffice-" + Guid.NewGuid() + ".json"), serial = @"C:\serial.txt", apiUrl = BaseBLL.ApiUrl;
            int port = Print.PrintStore.FreePort();
            // Starts a local head-office stub on a free port that knows only merchant M100 and
            // writes what it receives to the store file. The test waits for its "ready" line
            // before using it.
            Process headOffice = Process.Start(new ProcessStartInfo("python3", $"\"{Print.PrintStore.Stub("headoffice/headoffice.py")}\" --port {port} --store \"{store}\" --merchant M100") { UseShellExecute = false, RedirectStandardOutput = true });
            try
            {
                Assert.Equal("ready", headOffice.StandardOutput.ReadLine());
                // ApiUrl is static, so it is pointed at the stub here and restored in finally.
                BaseBLL.ApiUrl = $"http://127.0.0.1:{port}/";
                Local("wx_facepay_mac", "AA-BB");
                FrmSettingGeneral page = Open();
                TextBox mch = F<TextBox>(page, "txt_wx_facepay_mch"), sn = F<TextBox>(page, "txt_wx_facepay_devicesn");
                Control verify = F<Control>(page, "btn_wx_facepay_Verify");
                // The page covers itself with a MaskPanel while a verify request runs; waiting for
                // it to go means the request has finished.
                void Verify() => WaitFor(() => !page.Controls.OfType<MaskPanel>().Any());
                Click(F<CheckBox>(page, "cb_wx_facepay_start"));
                Assert.True(F<Panel>(page, "panel_wxfacepay_devicesn").Visible);

                Assert.Equal(new[] { "超赢商户号不可为空" }, Dialogs(() => Click(verify)));
                // An unknown merchant leaves the device number empty.
                mch.Text = "M404";
                Click(verify);
                Verify();
                Assert.Equal("", sn.Text);
                mch.Text = "M100";
                Click(verify);
                WaitFor(() => sn.Text == "CYC8000001");
                // Changing the device model is sent to the head office at once, which the stub
                // records as wxmodel C9.
                F<ComboBox>(page, "cb_wx_facepay_xh").SelectedValue = "C9";
                WaitFor(() => File.ReadAllText(store).Contains("\"wxmodel\": \"C9\""));
                Verify();

                Save(page);
                Assert.Equal(("1", "M100", "CYC8000001", "C9"), (Stored("wx_facepay_start"), Stored("wx_facepay_mch"), Stored("wx_facepay_devicesn"), Stored("wx_facepay_xh")));
                // Saving also writes the device serial number to a file at the drive root, which
                // finally deletes.
                Assert.Equal("CYC8000001", File.ReadAllText(serial));
            }
            finally
            {
                BaseBLL.ApiUrl = apiUrl;
                headOffice.Kill();
                headOffice.WaitForExit();
                File.Delete(store);
                File.Delete(serial);
            }
        }

        [Fact]
        public void ThePaymentPickerSetsThePaysOfTheUnsentSales()
        {
            Local("flag_special_business", "1");
            Sql("insert into tb_pay (id, mc, flag_type) values ('cash', '现金', 1), ('wx', '微信', 5), ('ali', '支付宝', 6)");
            // ParamLoad reloads the parameters so that the special-business flag just stored takes
            // effect on the page.
            main.ParamLoad();
            FrmSettingGeneral page = Open();
            Message msg = new Message();
            // Ctrl+F5 sent through the page's ProcessCmdKey reveals the special-business panel.
            typeof(FrmSettingGeneral).GetMethod("ProcessCmdKey", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, new object[] { msg, Keys.Control | Keys.F5 });
            Assert.True(F<FlowLayoutPanel>(page, "flp_tsyw").Visible);

            Dialogs(() => Click(F<Control>(page, "btn_noupload_pays")), form =>
            {
                CheckedListBox pays = (CheckedListBox)form.Controls.Find("lstPay", true)[0];
                // Checking the first and third pays picks cash and ali in the order they were
                // inserted.
                pays.SetItemChecked(0, true);
                pays.SetItemChecked(2, true);
                ((Button)form.Controls.Find("btnOk", true)[0]).PerformClick();
            });
            // The label shows pay names and the stored setting pay ids, each list ending with a
            // comma.
            Assert.Equal("现金,支付宝,", F<Label>(page, "txt_noupload_pays").Text);
            Save(page);
            Assert.Equal("cash,ali,", Stored("noupload_pays"));
            Click(F<Control>(page, "btnGoback"));
            Assert.Equal("现金,支付宝,", F<Label>(Open(), "txt_noupload_pays").Text);
        }

        [Fact]
        public void TheLabelGoodsPickerKeepsTheChosenGoodsOrAll()
        {
            Sql("insert into tb_shopsp (id, id_sp, bm, mc) values ('sp1', 'g1', '01', '苹果'), ('sp2', 'g2', '02', '香蕉'), ('sp3', 'g3', '03', '梨')");
            FrmSettingGeneral page = Open();
            Control pick = F<Control>(page, "btn_base_auto_printlable_sp");
            // The goods picker button is shown only while automatic label printing is on.
            Assert.False(pick.Visible);
            Click(F<CheckBox>(page, "ck_base_auto_printlable"));
            Assert.True(pick.Visible);

            bool allAtFirst = false;
            Dialogs(() => Click(pick), form =>
            {
                CheckBox all = (CheckBox)form.Controls.Find("chkAll", true)[0];
                // The picker opens with "all goods" checked. Unchecking it and choosing the first
                // and third goods stores just those two and sets auto_printlable_allsp to 0.
                allAtFirst = all.Checked;
                all.Checked = false;
                CheckedListBox goods = (CheckedListBox)form.Controls.Find("lstSp", true)[0];
                goods.SetItemChecked(0, true);
                goods.SetItemChecked(2, true);
                ((Button)form.Controls.Find("btnOk", true)[0]).PerformClick();
            });
            Assert.True(allAtFirst);
            Assert.Equal(new[] { "sp1/g1", "sp3/g3" }, new Ts_AutoPrintLable_SpBLL().GetList().Select(t => t.id + "/" + t.id_sp).OrderBy(t => t));
            Assert.Equal("0", Stored("auto_printlable_allsp"));

            List<int> checkedAgain = null;
            Dialogs(() => Click(pick), form =>
            {
                CheckBox all = (CheckBox)form.Controls.Find("chkAll", true)[0];
                allAtFirst = all.Checked;
                // On reopening, the picker must show "all" off and the same two goods checked.
                // Choosing "all" then clears the goods list and stores auto_printlable_allsp as 1.
                checkedAgain = ((CheckedListBox)form.Controls.Find("lstSp", true)[0]).CheckedIndices.Cast<int>().ToList();
                all.Checked = true;
                ((Button)form.Controls.Find("btnOk", true)[0]).PerformClick();
            });
            Assert.False(allAtFirst);
            Assert.Equal(new[] { 0, 2 }, checkedAgain);
            Assert.Empty(new Ts_AutoPrintLable_SpBLL().GetList());
            Assert.Equal("1", Stored("auto_printlable_allsp"));
        }
    }
}
