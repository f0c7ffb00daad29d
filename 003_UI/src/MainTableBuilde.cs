/*
 * Builds the main window's chrome: a title bar with logo, shop and user caption, a date label and
 * a row of icon buttons, and inside it a navigation bar of page entries. Both rows come from
 * MenuEntity lists set up in the constructor and ordered by Sort. Each entry's Code becomes its
 * label's Name. Builder fills both panels first and only then gives them to TitleBar and
 * NavigationBar, so BindEvent runs against labels that already exist. Each build method returns
 * early when its panel already has children, so repeat calls add nothing.
 */
using BLL;
using log4net;
using Model;
using Model.Other;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Utility;

namespace UI
{
    public class MainTableBuilde : IMainBuilde
    {
        protected static ILog Log = LogManager.GetLogger("SYSLOG");
        #region 成员
        private Panel TitleBarPanle { get; set; }
        private Panel NavigationBarPanle { get; set; }
        private Panel MainBodyPanle { get; set; }
        #endregion

        private List<MenuEntity> menus { get; set; }
        private List<MenuEntity> titlemenus { get; set; }

        public FrmMain _form { get; set; }
        public MainTableBuilde(FrmMain form)
        {
            // The code becomes the label's Name and names the page the entry opens, so each entry
            // has its own code.
            menus = new List<MenuEntity>
            {
                new MenuEntity{Name="收银",Code="FrmLs" ,Image = Properties.Resources.menu_dinner, Sort=10} ,
                new MenuEntity{Name="订单",Code="FrmOrderList" ,  Image = Properties.Resources.menu_order, Sort=20},
                new MenuEntity{Name="会员",Code="FrmMemberlist" ,  Image = Properties.Resources.menu_member, Sort=30},
                new MenuEntity{Name="调价",Code="FrmSellout" ,  Image = Properties.Resources.menu_tj,Sort=40},
                new MenuEntity{Name="库存",Code="FrmStock" ,  Image = Properties.Resources.menu_kc,Sort=45},
                new MenuEntity{Name="报表",Code="FrmReport" ,  Image = Properties.Resources.menu_report, Sort=50},
                new MenuEntity{Name="设置",Code="FrmSetting" ,  Image = Properties.Resources.menu_setting, Sort=60} ,
            };
            // Navigation entries are laid out in ascending Sort order, which is the order they
            // appear left to right.
            menus = menus.OrderBy(t => t.Sort).ToList();
            titlemenus = new List<MenuEntity>
            {
                    new MenuEntity{Name="更多功能",Code="btnMore" ,  Image = Properties.Resources.btn_more, Sort=10} ,
                    new MenuEntity{Name="帮助",Code="btnyiwen" ,  Image = Properties.Resources.yiwen, Sort=20},
                    new MenuEntity{Name="上传数据",Code="btnUpload" ,  Image = Properties.Resources.upload, Sort=30},
                    new MenuEntity{Name="下载数据",Code="btnDownload" ,  Image = Properties.Resources.download, Sort=40},
                    new MenuEntity{Name="是否联网",Code="lblWLAN" ,  Image = Properties.Resources.wlan, Sort=50},
                   new MenuEntity{Name="锁屏",Code="btnlock" ,  Image = Properties.Resources._lock, Sort=60},
                    new MenuEntity{Name="打印小票",Code="btnPrint" ,  Image = Properties.Resources.print, Sort=70},
                    new MenuEntity{Name="最小化",Code="btnMinimized" ,  Image = Properties.Resources.minimize, Sort=80},
                    new MenuEntity{Name="关闭",Code="btnExit" ,  Image = Properties.Resources.exit, Sort=90}
             };
            // Sorted descending because the icon strip flows right to left, so the first added
            // (btnExit, Sort 90) ends at the right edge and the row reads in ascending Sort from
            // left to right.
            titlemenus = titlemenus.OrderByDescending(t => t.Sort).ToList();
            _form = form;
            // Caches the form's three panels; the build methods work on these references.
            TitleBarPanle = this._form.titlebarpanle;
            NavigationBarPanle = this._form.navigationbarpanle;
            MainBodyPanle = this._form.mainBody;
        }

        /// <summary>
        /// The title bar must be built before the navigation bar, because BuildTitleBar moves the
        /// navigation panel into the title bar before its size and position are set.
        /// </summary>
        public void Builder()
        {
            BuildTitleBar();
            BuildNavigationBar();
            new TitleBar(_form, TitleBarPanle, MainBodyPanle,_form.tip).BindEvent();
            new NavigationBar(NavigationBarPanle, MainBodyPanle).BindEvent();
        }

        public void BuilderLs(string json)
        {
            var mainController = new MainController();
            // Parses the layout json and reads the first local setting whose bm is
            // "ls_layout_template", or null when there is none.
            var jsontemplate = JsonConvert.DeserializeObject<Jsontemplate>(json);
            mainController.FrmMain = _form;
            var localbll = new Ts_LocalBLL();
            var ts_Local = localbll.Get();
            var value = ts_Local.FirstOrDefault(t => t.bm == "ls_layout_template")?.value;
        }


        public void BuildTitleBar()
        {
            // Any existing child means the bar was already built; this guard also means the Clear
            // below only ever runs on an empty panel.
            if (TitleBarPanle.Controls.Count > 0)
            {
                return;
            }
            TitleBarPanle.Controls.Clear();
            this._form.titlebarpanle.Height = 70;
            // Makes the navigation panel a child of the title bar, so both share the 70 px row;
            // BuildNavigationBar then places it at x = 180, just right of the 140 px logo at x =
            // 8.
            this._form.titlebarpanle.Controls.Add(this._form.navigationbarpanle);
            PictureBox picLogo = new PictureBox
            {
                BackColor = Color.Transparent,
                BackgroundImage = Properties.Resources.logo_light,
                BackgroundImageLayout = ImageLayout.Zoom,
                Location = new Point(8, (TitleBarPanle.Height - 28) / 2),
                Name = "picLogo",
                Size = new Size(140, 28),
                TabStop = false
            };

            Label lblDate = new Label()
            {
                Anchor = AnchorStyles.Right,
                BackColor = Color.Transparent,
                Font = new Font(PublicUtil.DefaultFontName, PublicUtil.DefaultFontSizeBig, FontStyle.Regular, GraphicsUnit.Pixel),
                ForeColor = Color.White,
                Name = "lblDATE",
                Size = new Size(216, 21),
                Location = new Point(798, 5)
            };
            // Falls back to the shop record from Tb_ShopBLL when the logon model has no shop; if
            // shop and user are both null the caption is just ":".
            string shop = Utility.LogonModel.shop?.mc ?? new Tb_ShopBLL().GetItem()?.mc;
            string me = Utility.LogonModel.user?.name;
            Label lblMaster = new Label()
            {
                Anchor = AnchorStyles.Right,
                AutoEllipsis = true,
                BackColor = Color.Transparent,
                Font = new Font(PublicUtil.DefaultFontName, PublicUtil.DefaultFontSizeMedium, FontStyle.Regular, GraphicsUnit.Pixel),
                ForeColor = Color.White,
                Location = new Point(688, 5),
                Name = "lblMaster",
                Size = new Size(100, 19),
                TextAlign = ContentAlignment.MiddleCenter,
                Text = shop + ":" + me
            };

            Label version = new Label
            {
                Anchor = AnchorStyles.Right,
                AutoSize = true,
                BackColor = Color.Transparent,
                Font = new Font(PublicUtil.DefaultFontName, PublicUtil.DefaultFontSizeMedium, FontStyle.Regular, GraphicsUnit.Pixel),
                ForeColor = Color.White,
                Location = new Point(578, 5),
                Name = "version",
                Size = new Size(0, 20),
                Text = ""
            };
            TitleBarPanle.Controls.Add(picLogo);
            TitleBarPanle.Controls.Add(version);
            TitleBarPanle.Controls.Add(lblDate);
            TitleBarPanle.Controls.Add(lblMaster);

            TitleBarPanle.BackColor = Color.FromArgb(43, 173, 143);
            FlowLayoutPanel funcAreasPanle = new FlowLayoutPanel()
            {
                Anchor = AnchorStyles.Right,
                BackColor = Color.Transparent,
                FlowDirection = FlowDirection.RightToLeft,
                Location = new Point(619, 25),
                Name = "funcAreasPanle",
                Size = new Size(405, 45)
            };
            int count = titlemenus.Count;
            // Each icon is 45 px wide, so only as many as fit the bar width are shown, taken from
            // the descending list. Example: a 300 px bar fits 6, keeping btnExit through
            // btnDownload and dropping btnUpload, btnyiwen and btnMore; 405 px or more shows all
            // nine.
            int countmenu = TitleBarPanle.Width / 45;
            if (titlemenus.Count < countmenu)
            {
                countmenu = count;
            }
            for (int i = 0; i < countmenu; i++)
            {
                Label lblMenu = new Label()
                {
                    Anchor = (AnchorStyles.Top | AnchorStyles.Right),
                    BackColor = Color.Transparent,
                    Name = titlemenus[i].Code,
                    Image = titlemenus[i].Image,
                    Margin = new Padding(0),
                    TabIndex = titlemenus[i].Sort,
                    Size = new Size(45, 45)
                };
                // The upload icon gets a hidden count badge at its top right, starting at "0",
                // that other code can find by its Name updateCount.
                if (titlemenus[i].Code.ToUpper() == "BTNUPLOAD")
                {
                    Label updateCount = new Label()
                    {
                        BackColor = Color.Transparent,
                        Font = new Font(PublicUtil.DefaultFontName, PublicUtil.DefaultFontSizeMedium, FontStyle.Regular, GraphicsUnit.Pixel),
                        ForeColor = Color.White,
                        Image = Properties.Resources.updateCount_Image,
                        Location = new Point(13, 0),
                        Name = "updateCount",
                        Size = new Size(37, 22),
                        TabIndex = 0,
                        Text = "0",
                        TextAlign = ContentAlignment.MiddleCenter,
                        Visible = false
                    };
                    lblMenu.Controls.Add(updateCount);
                }
                funcAreasPanle.Controls.Add(lblMenu);
            }
            TitleBarPanle.Controls.Add(funcAreasPanle);
        }

        /// <summary>
        /// Turns the docked navigation panel into a fixed 550x70 block and fills it with one 70x70
        /// image-over-text label per page entry.
        /// </summary>
        public void BuildNavigationBar()
        {
            if (NavigationBarPanle.Controls.Count > 0)
            {
                return;
            }
            NavigationBarPanle.Controls.Clear();
            NavigationBarPanle.Dock = DockStyle.None;
            NavigationBarPanle.Size = new Size(550, 70);
            NavigationBarPanle.Location = new Point(180, 0);
            NavigationBarPanle.BackColor = Color.FromArgb(30, 180, 151);
            FlowLayoutPanel panel = new FlowLayoutPanel()
            {
                Anchor = (AnchorStyles.Top | AnchorStyles.Bottom),
                Location = new Point(0, 0),
                Name = "flpMenu",
                Size = new Size(550, 70)
            };
            // Integer division of the 550 px width gives 7 slots, exactly the number of entries,
            // so every page entry is shown; a longer list would be cut at 7.
            int countmenu = NavigationBarPanle.Width / 70;
            int count = menus.Count;
            if (menus.Count < countmenu)
            {
                countmenu = count;
            }
            for (int i = 0; i < countmenu; i++)
            {
                Label label = new Label()
                {
                    Name = menus[i].Code,
                    BackColor = Color.FromArgb(30, 180, 151),
                    Font = new Font(PublicUtil.DefaultFontName, PublicUtil.DefaultFontSizeMedium, FontStyle.Regular, GraphicsUnit.Pixel),
                    ForeColor = Color.White,
                    ImageAlign = ContentAlignment.TopCenter,
                    TextAlign = ContentAlignment.BottomCenter,
                    Margin = new Padding(0),
                    Image = menus[i].Image,
                    Padding = new Padding(0, 12, 0, 12),
                    Text = menus[i].Name,
                    Height = 70,
                    Width = 70
                };
                panel.Controls.Add(label);
                // The orders entry gets a hidden "0" badge named TIPS_ONLINE_ORDER at x = 36 on
                // its label, for other code to find by name.
                if (menus[i].Code.ToUpper() == "FRMORDERLIST")
                {
                    Label lbltips = new Label()
                    {
                        Name = "TIPS_ONLINE_ORDER",
                        BackColor = Color.Transparent,
                        ForeColor = Color.FromArgb(248, 248, 248),
                        Font = new Font(PublicUtil.DefaultFontName, PublicUtil.DefaultFontSizeSmall, FontStyle.Regular, GraphicsUnit.Pixel),
                        Image = Properties.Resources.tips_count,
                        ImageAlign = ContentAlignment.MiddleCenter,
                        TextAlign = ContentAlignment.TopCenter,
                        Margin = new Padding(0),
                        Padding = new Padding(0),
                        Location = new Point(36, 0),
                        Text = "0",
                        Height = 23,
                        Width = 28,
                        Visible = false
                    };
                    label.Controls.Add(lbltips);
                }
                NavigationBarPanle.Controls.Add(panel);
            }
        }
    }
}
