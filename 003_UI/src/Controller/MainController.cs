using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace UI
{
    /// <summary>
    /// 主界面与其页面：页面按编码（窗体类名）建立一次后保留
    /// </summary>
    public class MainController
    {
        private static FrmMain _FrmMain;
        private static readonly Dictionary<string, Form> pages = new Dictionary<string, Form>();

        public FrmMain FrmMain
        {
            get { return _FrmMain; }
            set { _FrmMain = value; }
        }

        /// <summary>
        /// 设置菜单页：与导航“设置”打开的是同一页
        /// </summary>
        public static FrmSetting _FrmSetting
        {
            get { return (FrmSetting)new MainController().Page(nameof(UI.FrmSetting)); }
            set { pages[nameof(UI.FrmSetting)] = value; }
        }

        public FrmSetting FrmSetting
        {
            get { return _FrmSetting; }
        }

        /// <summary>
        /// 编码对应的页面；没有该窗体时为 null。收银（FrmLs）在 ts_local 的 ls_layout_template 为 "1" 时用表格布局 FrmLsTable
        /// </summary>
        public Form Page(string code)
        {
            if (code == "FrmLs" && new BLL.Ts_LocalBLL().Get().FirstOrDefault(t => t.bm == "ls_layout_template")?.value == "1")
            {
                code = "FrmLsTable";
            }
            if (!pages.TryGetValue(code, out Form page) || page.IsDisposed)
            {
                Type type = typeof(MainController).Assembly.GetType("UI." + code);
                if (type == null || !typeof(Form).IsAssignableFrom(type))
                {
                    return null;
                }
                page = pages[code] = (Form)Activator.CreateInstance(type);
            }
            return page;
        }
    }
}
