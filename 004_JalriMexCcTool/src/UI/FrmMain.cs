/*
 * Runs the main window: a goods page with category filter, search, paging and bill pickers, a
 * scale page, and a toolbar of business actions. Long calls go through Run, which executes them on
 * a pool thread and then shows their messages. OnLoad fills categories, goods and scales. When
 * MQTT is enabled, OnLoad also connects and starts a one-second timer that drains queued price
 * messages. Closing stops that timer, disconnects, lets the language data finish, and restarts the
 * program if a language switch asked for it.
 */
using JalriMex.CcTool.BLL;
using JalriMex.CcTool.IBLL;
using JalriMex.CcTool.Model;
using JalriMex.CcTool.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using DataGridViewEx = JalriMex.UI.DataGridViewEx;
using MultiLang = JalriMex.CcTool.Model.Enums.MultiLang;

namespace JalriMex.CcTool.UI
{
    /// <summary>
    /// 主窗口：商品页（分类、检索、分页）、电子秤页，及各项工具按钮
    /// </summary>
    public class FrmMain : Form
    {
        private const int PageSize = 50;

        private readonly Tb_ShopspBLL shopspBLL = new Tb_ShopspBLL();
        private readonly SendBLL sendBLL = new SendBLL();
        private readonly SettingBLL settingBLL = new SettingBLL();
        private readonly SysUpdateBLL sysUpdateBLL = new SysUpdateBLL();
        /// <summary>
        /// Set only when MQTT is enabled and null otherwise, which is why closing uses ?. and why
        /// the timer never starts without it.
        /// </summary>
        private IMQTTBLL mqttBLL;

        /// <summary>
        /// Tab2 and Tab3 are blank; the ValueChanged handler shows the goods page for 1 and the
        /// scale page for any other value.
        /// </summary>
        private readonly TabControlEx tab = new TabControlEx { Name = "tab", Dock = DockStyle.Top, Height = 36, Tab1 = "商品", Tab2 = "", Tab3 = "", Tab4 = "电子秤" };
        private readonly FlowLayoutPanel tools = new FlowLayoutPanel { Name = "tools", Dock = DockStyle.Top, Height = 76 };
        private readonly Panel goodsPage = new Panel { Name = "goodsPage", Dock = DockStyle.Fill };
        private readonly Panel scalePage = new Panel { Name = "scalePage", Dock = DockStyle.Fill };
        private readonly FlowLayoutPanel query = new FlowLayoutPanel { Name = "query", Dock = DockStyle.Top, Height = 38 };
        private readonly ComboBox cmbCategory = new ComboBox { Name = "cmbCategory", DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
        private readonly TextBox txtSearch = new TextBox { Name = "txtSearch", Width = 200 };
        private readonly TextBox txtIp = new TextBox { Name = "txtIp", Width = 120 };
        private readonly Label lblPage = new Label { Name = "lblPage", AutoSize = true, Padding = new Padding(0, 8, 0, 0) };
        private readonly FlowLayoutPanel bills = new FlowLayoutPanel { Name = "bills", Dock = DockStyle.Top, Height = 38 };
        private readonly DateTimePicker dtpBegin = new DateTimePicker { Name = "dtpBegin", Format = DateTimePickerFormat.Short, Width = 100, Value = DateTime.Today.AddMonths(-1) };
        private readonly DateTimePicker dtpEnd = new DateTimePicker { Name = "dtpEnd", Format = DateTimePickerFormat.Short, Width = 100 };
        private readonly TextBox txtDh = new TextBox { Name = "txtDh", Width = 100 };
        /// <summary>
        /// Both display and value are the dh property, so SelectedValue is the bill number passed
        /// to PickBill.
        /// </summary>
        private readonly ComboBox cmbBill = new ComboBox { Name = "cmbBill", DropDownStyle = ComboBoxStyle.DropDownList, Width = 140, DisplayMember = "dh", ValueMember = "dh" };
        private readonly DataGridViewEx dgvGoods = new DataGridViewEx { Name = "dgvGoods", Dock = DockStyle.Fill, EveryCellSelect = true };
        private readonly DataGridViewEx dgvScale = new DataGridViewEx { Name = "dgvScale", Dock = DockStyle.Fill, EveryCellSelect = true };
        /// <summary>
        /// A WinForms timer, so Tick runs on the UI thread; it is started only in OnLoad when MQTT
        /// is on.
        /// </summary>
        private readonly Timer timer = new Timer { Interval = 1000 };
        private LabelEx btnLang;
        /// <summary>
        /// page is zero-based; pageCount starts at 1 so that paging before the first load stays on
        /// page 0.
        /// </summary>
        private int page, pageCount = 1;
        private bool restart;
        private string billKind;

        public FrmMain()
        {
            Name = "FrmMain";
            Text = "传秤工具";
            ClientSize = new Size(1000, 640);
            StartPosition = FormStartPosition.CenterScreen;

            Button(tools, "下发到秤", (s, e) => Run(Send));
            Button(tools, "导出PLU", (s, e) => Run(Export));
            // LoadScales runs after the job and rereads the IP config file into the grid.
            Button(tools, "获取秤配置", (s, e) => Run(sendBLL.GetConfig, LoadScales));
            Button(tools, "保存秤配置", (s, e) => Run(sendBLL.SetConfig, LoadScales));
            Button(tools, "同步价签", (s, e) => Run(sendBLL.Async));
            Button(tools, "清除同步数据", (s, e) => Run(sendBLL.DeleteAsyncData));
            Button(tools, "服务检查", (s, e) => Run(sendBLL.CheckService));
            Button(tools, "检查更新", (s, e) => CheckUpdate());
            btnLang = Button(tools, "English", (s, e) => SwitchLang());
            tools.Controls.Add(new Label { Text = "对方电脑IP", AutoSize = true, Padding = new Padding(0, 8, 0, 0) });
            tools.Controls.Add(txtIp);
            Button(tools, "上捞商品", (s, e) => Run(() => shopspBLL.Async(txtIp.Text.Trim())));

            query.Controls.Add(cmbCategory);
            query.Controls.Add(txtSearch);
            Button(query, "查询", (s, e) => LoadGoods(0));
            // Paging is clamped to [0, pageCount - 1]: with 3 pages, Next on page index 2 reloads
            // index 2.
            Button(query, "上一页", (s, e) => LoadGoods(Math.Max(page - 1, 0)));
            Button(query, "下一页", (s, e) => LoadGoods(Math.Min(page + 1, pageCount - 1)));
            query.Controls.Add(lblPage);

            // 单据选取：日期范围、单号（可空），每类单据一个按钮，陈列单直接取日期范围内云端改过的商品
            bills.Controls.Add(dtpBegin);
            bills.Controls.Add(dtpEnd);
            bills.Controls.Add(new Label { Text = "单号", AutoSize = true, Padding = new Padding(0, 8, 0, 0) });
            bills.Controls.Add(txtDh);
            // Each bill kind from GetBillTitle becomes a button labelled mc that lists bills of
            // kind bm. Data must be a JSON string of KeyValue rows. The foreach variable is fresh
            // on each pass, so each button keeps its own kind.
            foreach (var kind in JsonConvert.DeserializeObject<List<KeyValue>>((string)shopspBLL.GetBillTitle(null).Data))
                Button(bills, kind.mc, (s, e) => LoadBills(kind.bm));
            bills.Controls.Add(cmbBill);
            // Uses the kind from the last LoadBills and the bill selected in cmbBill, which may be
            // null.
            Button(bills, "选取", (s, e) => PickBill(billKind, cmbBill.SelectedValue));
            Button(bills, "陈列单", (s, e) => PickBill("BTNDRXP", null));

            // Docked controls added later take their edge first, so query sits above bills, and
            // dgvGoods, added first, fills the space that is left.
            goodsPage.Controls.Add(dgvGoods);
            goodsPage.Controls.Add(bills);
            goodsPage.Controls.Add(query);
            scalePage.Controls.Add(dgvScale);
            Controls.Add(goodsPage);
            Controls.Add(scalePage);
            Controls.Add(tab);
            Controls.Add(tools);
            Controls.Add(new TitleEx { Name = "title", Text = "传秤工具", Dock = DockStyle.Top, Height = 36, ForeColor = Color.White, TextAlign = ContentAlignment.MiddleLeft });

            // 两页叠放，选中的页置前（隐藏的表格不生成列）
            tab.ValueChanged += (s, e) => ((int)s == 1 ? goodsPage : scalePage).BringToFront();
            timer.Tick += Timer_Tick;
        }

        private LabelEx Button(Control parent, string text, EventHandler click)
        {
            var button = new LabelEx { Text = text, Size = new Size(96, 30), TextAlign = ContentAlignment.MiddleCenter, _BackColor = Color.SteelBlue, Cursor = Cursors.Hand };
            button.Click += click;
            parent.Controls.Add(button);
            return button;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            LangController.GetLang(this);
            this.SetStyle();
            btnLang.Text = LangUtil.Lang == MultiLang.zh_cn ? "English" : "中文";
            settingBLL.SetNetPosInitData();

            var categories = new List<Tb_Spfl> { new Tb_Spfl { id = "-1", mc = "全部".ToLang() } };
            var result = shopspBLL.GetCategoryData(new Hashtable());
            if (result.Success)
                categories.AddRange((IEnumerable<Tb_Spfl>)result.Data);
            cmbCategory.DisplayMember = "mc";
            cmbCategory.ValueMember = "id";
            cmbCategory.DataSource = categories;
            // The handler is subscribed after DataSource is set, so binding the list does not
            // trigger a query; the explicit LoadGoods(0) below does the first load.
            cmbCategory.SelectedIndexChanged += (s, _e) => LoadGoods(0);
            LoadGoods(0);
            LoadScales();
            tab.Value = 1;

            // 开启MQTT改价时连接并由定时器处理消息队列
            if (BaseUtil.ini.GetValue("ESLSETTING", "MQTT") == "1")
            {
                mqttBLL = new MQTTBLL();
                mqttBLL.Connect();
                timer.Start();
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The timer stops first so that no tick reaches a disconnecting MQTT client; the
            // disconnect is not awaited.
            timer.Stop();
            mqttBLL?.DisconnectAsync();
            // Blocks closing for at most 10 seconds while LangController.SetLang finishes.
            LangController.SetLang().Wait(10000);
            base.OnFormClosed(e);
            if (restart)
                SystemUtil.Restart();
        }

        private void LoadGoods(int pageIndex)
        {
            var result = shopspBLL.GetItemData(new Hashtable { { "id_spfl", cmbCategory.SelectedValue }, { "compoundquery", txtSearch.Text.Trim() }, { "page", pageIndex }, { "pageSize", PageSize } });
            if (!result.Success)
            {
                Tip(result);
                return;
            }
            // The total row count arrives as the first message; a missing or non-numeric message
            // leaves total at 0, and page changes only after a successful query.
            int.TryParse(result.Message.FirstOrDefault(), out int total);
            page = pageIndex;
            // Ceiling division with at least one page: total 120 gives (120 + 49) / 50 = 3 pages
            // and "1/3 (120)" for index 0, while total 0 gives 1 page.
            pageCount = Math.Max(1, (total + PageSize - 1) / PageSize);
            dgvGoods.Fill((List<Tb_Shopsp>)result.Data);
            lblPage.Text = $"{page + 1}/{pageCount} ({total})";
        }

        private void LoadScales()
        {
            var ips = JsonConvert.DeserializeObject<List<Ts_IpAddress>>(TextUtil.ReadToFile(DirUtil.IPConfig));
            // An empty file deserialises to null, which becomes an empty grid.
            dgvScale.Fill(ips ?? new List<Ts_IpAddress>());
        }

        /// <summary>
        /// 列出该类单据（日期范围内，填了单号时只列该单）
        /// </summary>
        private void LoadBills(string kind)
        {
            // Page 0 with int.MaxValue as the size asks for every matching bill in one page.
            var result = shopspBLL.GetBillQuery(Range(new Hashtable { { "bm_prog", kind }, { "dh", txtDh.Text.Trim() }, { "page", 0 }, { "pageSize", int.MaxValue } }));
            if (!result.Success)
            {
                Tip(result);
                return;
            }
            // billKind is updated only on success, so the pick button uses the kind of the list
            // that is shown.
            billKind = kind;
            cmbBill.DataSource = result.Data;
        }

        /// <summary>
        /// 单据的商品勾选着列入商品表，供下发
        /// </summary>
        private void PickBill(string kind, object dh)
        {
            var result = shopspBLL.GetItemBill(Range(new Hashtable { { "bill_type", kind }, { "dh", dh } }));
            // Anything other than a sequence of Tb_Shopsp, null Data included, is shown as
            // messages instead.
            if (!(result.Data is IEnumerable<Tb_Shopsp> goods))
            {
                Tip(result);
                return;
            }
            dgvGoods.Fill(goods.ToList());
        }

        private Hashtable Range(Hashtable ht)
        {
            // Both bounds cover whole days: the begin date from midnight and the end date through
            // 23:59:59.
            ht["rq_b"] = dtpBegin.Value.ToString("yyyy-MM-dd 00:00:00");
            ht["rq_e"] = dtpEnd.Value.ToString("yyyy-MM-dd 23:59:59");
            return ht;
        }

        /// <summary>
        /// A null DataSource gives an empty list; ToList copies the list but not the row objects,
        /// so edits to rows reach the grid's items.
        /// </summary>
        private List<T> Rows<T>(DataGridViewEx dgv) => ((IEnumerable<T>)dgv.DataGridView.DataSource)?.ToList() ?? new List<T>();

        /// <summary>
        /// 勾选的商品（PLU 为条码，热键取传秤商品的），未勾选时为全部传秤商品
        /// </summary>
        private List<Tb_Shopsp> Goods()
        {
            var items = Rows<Tb_Shopsp>(dgvGoods).Where(t => t.check).ToList();
            var all = shopspBLL.GetList();
            foreach (var item in items)
            {
                item.plu = item.barcode;
                // A row with a null barcode, or one not in the transfer list, gets rj null.
                item.rj = all.FirstOrDefault(t => item.barcode != null && t.barcode == item.barcode)?.rj;
            }
            // When nothing is checked, the full transfer list from GetList is sent unchanged.
            return items.Any() ? items : all;
        }

        private BaseResult Send()
        {
            return sendBLL.Send(Goods(), Rows<Ts_IpAddress>(dgvScale), false, "", dgvScale.DataGridView);
        }

        private BaseResult Export()
        {
            var ip = Rows<Ts_IpAddress>(dgvScale).FirstOrDefault(t => t.check);
            var result = new ScaleAPI().Send(new Hashtable { { "ips", ip }, { "items", Goods() }, { "dzc_bs", BaseUtil.ini.GetValue("PRODUCT", "DZCBS") }, { "export", true } });
            if (result.Success)
                result.Message.Add(result.Data + "");
            return result;
        }

        private async void Run(Func<BaseResult> job, Action done = null)
        {
            // The job runs on a pool thread; after await the code is back on the UI thread, so
            // done and Tip can touch controls, and done runs whatever the result.
            UseWaitCursor = true;
            var result = await Task.Run(job);
            UseWaitCursor = false;
            done?.Invoke();
            Tip(result);
        }

        private void CheckUpdate()
        {
            // On a true result the update tool starts and the main window closes; on false a tip
            // is shown.
            if (!sysUpdateBLL.ExecUpdate(null))
            {
                Tip("当前已是最新版本");
                return;
            }
            Process.Start(DirUtil.AuxiliaryToolUpdate);
            Close();
        }

        /// <summary>
        /// 切换中英文，重启后生效
        /// </summary>
        private void SwitchLang()
        {
            // Writes the other language's enum name, "en_us" when the current language is zh_cn;
            // any other value, 0 included, writes "zh_cn".
            BaseUtil.ini.SetValue("Remember", "LANG", (LangUtil.Lang == MultiLang.zh_cn ? MultiLang.en_us : MultiLang.zh_cn).ToString());
            restart = true;
            Close();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // Each tick takes every queued message into one batch; an empty queue makes no update
            // call.
            var list = new List<MqttMsg>();
            while (QueueUtil.mqttMsgs.TryDequeue(out MqttMsg msg))
                list.Add(msg);
            if (list.Any())
                mqttBLL.UpdateItems(list);
        }

        private static void Tip(BaseResult result) => Tip(result.Message.ToArray());

        /// <summary>
        /// Each message and the caption are translated before display, with one message per line.
        /// </summary>
        private static void Tip(params string[] messages) => MessageBox.Show(string.Join(Environment.NewLine, messages.Select(t => t.ToLang())), "提示".ToLang());
    }
}
