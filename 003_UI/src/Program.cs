/*
 * Startup configures log4net, updates the local database and creates the folder of the UI ini. It
 * then logs in the user whose code is in appSettings "User", loads parameters and runs the main
 * form. A failed login shows a message and exits before parameters are loaded.
 */
using BLL;
using log4net;
using log4net.Config;
using System;
using System.Configuration;
using System.IO;
using System.Windows.Forms;
using Utility;

namespace UI
{
    public static class Program
    {
        private static readonly ILog Log = LogManager.GetLogger("SYSLOG");

        /// <summary>
        /// 升级本机库，按 appSettings 的 User（用户编码）登录，读取参数，打开主界面
        /// </summary>
        [STAThread]
        static void Main()
        {
            XmlConfigurator.Configure();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The update runs before any read, including the login lookup.
            new DbUpdateBLL().Update();
            // 界面与标签打印的配置文件所在的 CACHE 目录
            Directory.CreateDirectory(Path.GetDirectoryName(PublicUtil.UISettingIni));
            if (!Logon(ConfigurationManager.AppSettings["User"]))
            {
                using (Messages msg = new Messages("用户 " + ConfigurationManager.AppSettings["User"] + " 不存在，请检查配置"))
                {
                    msg.ShowDialog();
                }
                return;
            }
            PublicUtil.Load();
            Log.Info("登录：" + LogonModel.user.name);
            Application.Run(new FrmMain());
        }

        /// <summary>
        /// Sets the shared LogonModel.user and shop, looking the user up by an anonymous { code }
        /// object. shop is loaded even when no user is found; the result only says whether the user
        /// exists.
        /// </summary>
        public static bool Logon(string code)
        {
            LogonModel.user = new Tb_UserBLL().GetItem(new { code });
            LogonModel.shop = new Tb_ShopBLL().GetItem();
            return LogonModel.user != null;
        }
    }
}
