/*
 * Main shell: a borderless, maximized form with a 70-pixel title panel on top and mainBody filling
 * the rest. The constructor hands the form to MainController, loads ts_local settings into static
 * flags, and lets MainTableBuilde build the bars. It then sizes the form to the screen's working
 * area. Redirect swaps pages into mainBody.
 */
using BLL;
using Model;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace UI
{
    /// <summary>
    /// 主界面：标题栏（含导航栏）在上，页面显示在 mainBody
    /// </summary>
    public class FrmMain : FormBase
    {
        public Panel titlebarpanle;
        public Panel navigationbarpanle;
        public Panel mainBody;
        public ToolTip tip;

        public FrmMain()
        {
            InitializeComponent();
            // Done before ParamLoad and the builder run, so the controller has the form from the
            // start.
            new MainController().FrmMain = this;
            ParamLoad();
            new MainTableBuilde(this).Builder();
            // 两栏按 1024 宽排好（右侧的锚定在右边），再铺满屏幕
            StartPosition = FormStartPosition.Manual;
            // WorkingArea leaves out the taskbar, unlike the full screen bounds.
            Bounds = Screen.PrimaryScreen.WorkingArea;
        }

        private void InitializeComponent()
        {
            tip = new ToolTip();
            mainBody = new Panel { Name = "mainBody", Dock = DockStyle.Fill, BackColor = Color.White };
            titlebarpanle = new Panel { Name = "titlebarpanle", Dock = DockStyle.Top, Height = 70 };
            navigationbarpanle = new Panel { Name = "navigationbarpanle" };
            SuspendLayout();
            ClientSize = new Size(1024, 768);
            Controls.Add(mainBody);
            Controls.Add(titlebarpanle);
            FormBorderStyle = FormBorderStyle.None;
            WindowState = FormWindowState.Maximized;
            Name = "FrmMain";
            Text = "收银";
            ResumeLayout();
        }

        /// <summary>
        /// 在 mainBody 中显示页面，原先显示的页面隐藏（保留）
        /// </summary>
        public void Redirect(Form form)
        {
            // Takes a snapshot with ToList because pages are removed from mainBody.Controls inside
            // the loop. The target form is excluded so it is not hidden and then added again.
            foreach (Control page in mainBody.Controls.Cast<Control>().Where(t => t != form).ToList())
            {
                page.Hide();
                mainBody.Controls.Remove(page);
            }
            // A Form must stop being top-level before it can be added as a child control of the
            // panel.
            form.TopLevel = false;
            form.FormBorderStyle = FormBorderStyle.None;
            form.Dock = DockStyle.Fill;
            mainBody.Controls.Add(form);
            form.Show();
        }

        /// <summary>
        /// 读取界面与业务参数（ts_local）
        /// </summary>
        public void ParamLoad()
        {
            List<Ts_Local> locals = new Ts_LocalBLL().Get();
            // A missing key or a null value falls back to the default. For example, no test_model
            // row gives "0", so test mode is off.
            string Local(string bm, string defaultValue) => locals.FirstOrDefault(t => t.bm == bm)?.value ?? defaultValue;
            ParamController.payment_ui_type = Local("payment_ui_type", "0");
            ParamController.test_model = Local("test_model", "0") == "1";
            BaseBLL.flag_special_business = Local("flag_special_business", "0");
            BaseBLL.flag_payment_use_hyid = Local("flag_payment_use_hyid", "0");
        }
    }
}
