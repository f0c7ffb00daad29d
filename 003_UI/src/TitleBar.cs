/*
 * Wires the main form's title-bar controls, found by name inside the given panel. Each gets a
 * tooltip, a hand cursor and a click action; a clock label is updated every second, and a coloured
 * indicator shows whether the configured ApiUrl answers. Upload, download, reprint and lock run
 * synchronously on the UI thread and report through Messages dialogs owned by the main form. The
 * network probe alone runs on a worker thread. BindEvent attaches handlers each time it is called,
 * so it belongs after the panel's controls exist and is called once.
 */
using DAL;
using System;
using System.Configuration;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;
using Utility;

namespace UI
{
    /// <summary>
    /// 标题栏：更多、帮助、上传数据、下载数据、联网状态、锁屏、补打小票、最小化、退出，及日期时间。
    /// </summary>
    public class TitleBar
    {
        private readonly FrmMain _form;
        private readonly Panel _titleBar;
        private readonly ToolTip _tip;
        /// <summary>
        /// One timer shared by every clock label; it is disposed together with the main form.
        /// </summary>
        private readonly Timer timer = new Timer { Interval = 1000 };

        public TitleBar(FrmMain form, Panel titleBar, Panel mainBody, ToolTip tip)
        {
            _form = form;
            _titleBar = titleBar;
            _tip = tip;
        }

        public void BindEvent()
        {
            Bind("btnMore", "更多功能", btnMore_Click);
            Bind("btnyiwen", "帮助", btnyiwen_Click);
            Bind("btnUpload", "上传数据", btnUpload_Click);
            Bind("btnDownload", "下载数据", btnDownload_Click);
            Bind("lblWLAN", "是否联网", lblWLAN_Click);
            Bind("btnlock", "锁屏", btnlock_Click);
            Bind("btnPrint", "补打小票", btnPrint_Click);
            Bind("btnMinimized", "最小化", (s, e) => _form.WindowState = FormWindowState.Minimized);
            Bind("btnExit", "关闭", btnExit_Click);
            // Searches only the panel's direct children. Each label found adds its own Tick
            // handler to the same timer, and starting a running timer again has no extra effect.
            foreach (Control lblDate in _titleBar.Controls.Find("lblDATE", false))
            {
                timer.Tick += (s, e) => lblDate.Text = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                _form.Disposed += (s, e) => timer.Dispose();
                timer.Start();
            }
            // Not awaited: BindEvent returns at once, and the indicator is coloured when the probe
            // finishes.
            ShowNetState();
        }

        private void Bind(string code, string text, EventHandler click)
        {
            // Searches nested controls as well. A name that is absent binds nothing; each control
            // sharing the name gets the handler.
            foreach (Control label in _titleBar.Controls.Find(code, true))
            {
                _tip.SetToolTip(label, text);
                label.Cursor = Cursors.Hand;
                label.Click += click;
            }
        }

        /// <summary>
        /// 更多功能：列出导航栏的全部页面
        /// </summary>
        private void btnMore_Click(object sender, EventArgs e)
        {
            // The menu is rebuilt on each click from the navigation labels currently in flpMenu,
            // so it follows any change to the navigation bar.
            ContextMenuStrip menu = new ContextMenuStrip();
            foreach (Control flpMenu in _form.navigationbarpanle.Controls.Find("flpMenu", false))
            {
                foreach (Control label in flpMenu.Controls)
                {
                    // Each item opens the page named by its own label's Name, which the lambda
                    // captures per loop pass.
                    menu.Items.Add(label.Text, null, (s, a) => NavigationBar.Open(label.Name));
                }
            }
            Control btn = (Control)sender;
            // Drops the menu down from the button's lower-left corner.
            menu.Show(btn, new Point(0, btn.Height));
        }

        private void btnyiwen_Click(object sender, EventArgs e)
        {
            // The null-conditional reads let help open before anyone has logged in, with the shop
            // and user left blank.
            string text = "收银系统 " + VersionUtil.APIVERSION + "\r\n"
                + "门店：" + LogonModel.shop?.mc + "  收银员：" + LogonModel.user?.name + "\r\n"
                + "数据目录：" + DbHelper.Folder + "\r\n"
                + "导航栏打开各页面，锁屏后输入收银员密码解锁。";
            using (Messages msg = new Messages(text))
            {
                msg.ShowDialog(_form);
            }
        }

        /// <summary>
        /// 补打最近一张单据
        /// </summary>
        private void btnPrint_Click(object sender, EventArgs e)
        {
            var result = new BLL.PrinterBLL().Print_LastBill();
            if (!result.Success)
            {
                // Falls back to "补打失败" when the result carries no message.
                using (Messages msg = new Messages(result.Message.FirstOrDefault() ?? "补打失败"))
                {
                    msg.ShowDialog(_form);
                }
            }
        }

        /// <summary>
        /// 上传未上传的单据（并重试调用总部失败的请求）
        /// </summary>
        private void btnUpload_Click(object sender, EventArgs e)
        {
            var result = new BLL.UploadBLL().Upload();
            // On success, Data holds the number of uploaded bills.
            Show(result.Success ? "上传完成：" + result.Data + " 张单据" : "上传失败：" + string.Join("\r\n", result.Message));
        }

        /// <summary>
        /// 从总部下载资料（商品、会员、支付方式等）
        /// </summary>
        private void btnDownload_Click(object sender, EventArgs e)
        {
            var result = new BLL.DownloadBLL().Download();
            // Data must be a Dictionary<string,int>. For example, {"商品": 120} shows "下载完成：商品 120
            // 条". Any other type makes the cast throw.
            Show(result.Success ? "下载完成：" + string.Join("，", ((System.Collections.Generic.Dictionary<string, int>)result.Data).Select(t => t.Key + " " + t.Value + " 条")) : "下载失败：" + string.Join("\r\n", result.Message));
        }

        private void Show(string text)
        {
            using (Messages msg = new Messages(text))
            {
                msg.ShowDialog(_form);
            }
        }

        /// <summary>
        /// An async void event handler: the dialog appears only after the probe, which can take up
        /// to 3 seconds, has returned.
        /// </summary>
        private async void lblWLAN_Click(object sender, EventArgs e)
        {
            bool online = await ShowNetState();
            using (Messages msg = new Messages(online ? "已连接总部" : "无法连接总部：" + ConfigurationManager.AppSettings["ApiUrl"]))
            {
                msg.ShowDialog(_form);
            }
        }

        private async Task<bool> ShowNetState()
        {
            string url = ConfigurationManager.AppSettings["ApiUrl"];
            // Task.Run keeps the blocking request off the UI thread. The await resumes on the UI
            // thread, so the labels can be changed below.
            bool online = await Task.Run(() => Online(url));
            foreach (Control label in _titleBar.Controls.Find("lblWLAN", true))
            {
                _tip.SetToolTip(label, online ? "已联网" : "未联网");
                // Offline shows as a red background; online restores a transparent one.
                label.BackColor = online ? Color.Transparent : Color.FromArgb(200, 80, 60);
            }
            return online;
        }

        /// <summary>
        /// 总部地址有应答（任何 HTTP 响应）
        /// </summary>
        public static bool Online(string url)
        {
            // A missing ApiUrl setting counts as offline without any request being sent.
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                // Three seconds at most for the server to answer before a timeout WebException.
                request.Timeout = 3000;
                using (request.GetResponse())
                {
                    return true;
                }
            }
            catch (WebException ex)
            {
                // An error status such as 404 or 500 still carries a response, so the server
                // counts as reachable. Timeouts, refused connections and name failures have no
                // response and give false. Exceptions of other types, such as a malformed URL, are
                // not caught here.
                ex.Response?.Dispose();
                return ex.Response != null;
            }
        }

        private void btnlock_Click(object sender, EventArgs e)
        {
            // Modal, so the main form stays blocked until the lock form closes.
            using (FrmLock frm = new FrmLock())
            {
                frm.ShowDialog(_form);
            }
        }

        private void btnExit_Click(object sender, EventArgs e)
        {
            // onlyOk false adds a Cancel button; only OK closes the main form.
            using (Messages msg = new Messages("确定退出收银系统吗？", false))
            {
                if (msg.ShowDialog(_form) == DialogResult.OK)
                {
                    _form.Close();
                }
            }
        }
    }
}
