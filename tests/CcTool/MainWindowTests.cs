/*
 * Opens the real FrmMain on seeded data and checks paging, filtering, search, tick handling in the
 * grids, picking a special-price bill, language switching and saved column widths. The constructor
 * keeps the language workbook's bytes, forces Chinese, adds 55 weighed goods in two categories and
 * writes two scales to IPConfig. Dispose restores those files and resets the static caches in
 * LangUtil and StyleUtil, so the next form loads them again. The helpers find controls by name or
 * by displayed text, and raise Click through the protected OnClick.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using JalriMex.CcTool.BLL;
using JalriMex.CcTool.Model;
using JalriMex.CcTool.UI;
using JalriMex.CcTool.Utility;
using MiniExcelLibs;
using Xunit;
using MultiLang = JalriMex.CcTool.Model.Enums.MultiLang;

namespace JalriMex.Tests.CcTool
{
  public class MainWindowTests : StoreTest
  {
    private readonly byte[] langFile;

    public MainWindowTests()
    {
      // Kept because one test makes the form write a new key into this workbook.
      langFile = File.ReadAllBytes(DirUtil.LangExcel);
      LangUtil.Lang = MultiLang.zh_cn;
      // 55 weighed goods: 30 fruit, 25 vegetables, one of them a melon
      var bll = new Tb_ShopspBLL();
      bll.AddCategory(new List<Tb_Spfl>
      {
        new Tb_Spfl { id = "01", bm = "01", mc = "水果", id_parent = "0", fl_path = "/01/" },
        new Tb_Spfl { id = "02", bm = "02", mc = "蔬菜", id_parent = "0", fl_path = "/02/" },
      });
      // For i from 0 to 54 the barcode is 2000000+i and the price is 10+i. i below 30 is fruit (30
      // goods), the rest vegetables (25), and i = 7 is the melon with barcode 2000007.
      bll.AddItems(Enumerable.Range(0, 55).Select(i => new Tb_Shopsp
      {
        id = "g" + i, id_sp = "g" + i, barcode = (2000000 + i).ToString(), bm = "B" + i, mc = i == 7 ? "西瓜" : "商品" + i,
        dw = "千克", flag_czfs = 1, dj_ls = 10 + i, mc_spfl = i < 30 ? "01-水果" : "02-蔬菜", flag_state = 1,
      }).ToList());
      // The first scale is ticked and the second is not, which the scale grid's check column
      // shows.
      TextUtil.WriteToFile(DirUtil.IPConfig, JsonConvert.SerializeObject(new List<Ts_IpAddress>
      {
        new Ts_IpAddress { check = true, xh = 1, name = "1号秤", ip = "127.0.0.1", port = "3001", bm_dzc = "CY", bm_zh = "01" },
        new Ts_IpAddress { xh = 2, name = "2号秤", ip = "127.0.0.1", port = "3002", bm_dzc = "HH", bm_zh = "01" },
      }), true);
    }

    public override void Dispose()
    {
      LangUtil.Lang = MultiLang.zh_cn;
      // Nulling these caches makes the next form read the language file and the column layouts
      // again.
      LangUtil.langs = null;
      StyleUtil.dgv_style_list = null;
      File.WriteAllBytes(DirUtil.LangExcel, langFile);
      File.Delete(DirUtil.IPConfig);
      File.Delete(DirUtil.DgvConfig);
      base.Dispose();
    }

    private static FrmMain Open()
    {
      var form = new FrmMain();
      form.Show();
      // Processes pending window messages before the test inspects the controls.
      Application.DoEvents();
      return form;
    }

    /// <summary>
    /// Searches all descendants; Single throws if the name is missing or appears twice.
    /// </summary>
    private static T Find<T>(Control root, string name) where T : Control => (T)root.Controls.Find(name, true).Single();

    /// <summary>
    /// Depth-first search by displayed text. It returns the first match, or null when no control in
    /// the tree has that text.
    /// </summary>
    private static Control Text(Control root, string text) =>
      root.Controls.Cast<Control>().Select(c => c.Text == text ? c : Text(c, text)).FirstOrDefault(c => c != null);

    /// <summary>
    /// Invoking the protected OnClick raises Click without mouse input, for any kind of control.
    /// </summary>
    private static void Click(Control control) =>
      typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });

    private static DataGridView Grid(Form form, string name) => Find<JalriMex.UI.DataGridViewEx>(form, name).DataGridView;

    /// <summary>
    /// Concatenating with "" turns null into "" and booleans into True or False.
    /// </summary>
    private static List<string> Column(DataGridView grid, string column) => grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[column].Value + "").ToList();

    private static string Header(DataGridView grid, string column) => grid.Columns[column].HeaderText;

    [Fact]
    public void MainWindowShowsGoodsAndScalesFromTheStoreAndPagesFiltersAndSearches()
    {
      using (var form = Open())
      {
        var goods = Grid(form, "dgvGoods");
        var scales = Grid(form, "dgvScale");
        var page = Find<Label>(form, "lblPage");
        Assert.Equal(50, goods.Rows.Count);
        // 50 rows per page; the label reads page/pages (total), so 55 goods give 2 pages.
        Assert.Equal("1/2 (55)", page.Text);
        Assert.Equal(("条码", "名称", false), (Header(goods, "barcode"), Header(goods, "mc"), goods.Columns["id"].Visible));
        Assert.Equal(new[] { "1号秤", "2号秤" }, Column(scales, "name"));
        Assert.Equal(new[] { "True", "False" }, Column(scales, "check"));
        Assert.True(scales.Columns["info"].Visible);

        Click(Text(form, "下一页"));
        Assert.Equal(new[] { "2000050", "2000051", "2000052", "2000053", "2000054" }, Column(goods, "barcode"));
        Assert.Equal("2/2 (55)", page.Text);
        Click(Text(form, "下一页"));
        // Next on the last page leaves the page unchanged.
        Assert.Equal("2/2 (55)", page.Text);

        // Setting SelectedValue filters at once to category 02's 25 goods, which fit on one page.
        // Later, -1 shows all categories again.
        Find<ComboBox>(form, "cmbCategory").SelectedValue = "02";
        Assert.Equal(25, goods.Rows.Count);
        Assert.Equal("1/1 (25)", page.Text);
        Assert.All(Column(goods, "mc_spfl"), t => Assert.Equal("蔬菜", t));

        Find<ComboBox>(form, "cmbCategory").SelectedValue = "-1";
        Find<TextBox>(form, "txtSearch").Text = "西瓜";
        Click(Text(form, "查询"));
        Assert.Equal(new[] { "2000007" }, Column(goods, "barcode"));
      }
    }

    [Fact]
    public void ClicksOnRowHeadersTheCornerAndBesideANewRowLeaveTheTicksRight()
    {
      using (var form = Open())
      {
        var control = Find<JalriMex.UI.DataGridViewEx>(form, "dgvGoods");
        var goods = control.DataGridView;
        goods.RowHeadersVisible = true;
        // The column index -1 is the row header, and (-1, -1) is the top-left corner; neither
        // click may tick a row.
        control.DataGridView_CellClick(goods, new DataGridViewCellEventArgs(-1, 0));
        control.DataGridView_CellClick(goods, new DataGridViewCellEventArgs(-1, -1));
        Assert.All(Column(goods, "check"), t => Assert.Equal("False", t));

        // the scale list's second scale ticked beside a new blank row: every scale is ticked, so the header is too
        var scales = Grid(form, "dgvScale");
        scales.AllowUserToAddRows = true;
        var scaleControl = Find<JalriMex.UI.DataGridViewEx>(form, "dgvScale");
        // A click on row 1's name cell ticks that scale. Both scales are then ticked, so the
        // header state is check even with the blank new row present.
        scaleControl.DataGridView_CellClick(scales, new DataGridViewCellEventArgs(scales.Columns["name"].Index, 1));
        Assert.Equal((true, true), ((bool)scales.Rows[1].Cells["check"].Value, JalriMex.UI.CheckBoxState.check));
        // filled again with the new row showing, the check column still gets its header check box
        scaleControl.Fill(((IEnumerable<Ts_IpAddress>)scales.DataSource).ToList());
        Assert.IsType<JalriMex.UI.DataGridViewCheckBoxHeaderCell>(scales.Columns["check"].HeaderCell);
      }
    }

    [Fact]
    public void PickingASpecialPriceBillTicksJustItsGoods()
    {
      string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
      // The store's sptj holds two bills under "/". TJ1 lists goods g1 and g2, whose barcodes are
      // 2000001 and 2000002.
      var sptj = new Dictionary<string, object> { { "/", new[] {
        new { dh = "TJ1", rq = now, items = new[] { new { id = "g1", dj_ls = 9m }, new { id = "g2", dj_ls = 8m } } },
        new { dh = "TJ2", rq = now, items = new[] { new { id = "g3", dj_ls = 7m } } } } } };
      using (new JalriMex.Tests.CcTool.Cloud.CloudStandIn(new { sptj }))
      using (var form = Open())
      {
        // Clicking 特价单 loads the bills into cmbBill. Selecting TJ1 and clicking 选取 shows only its
        // goods, each ticked.
        Click(Text(form, "特价单"));
        var bills = Find<ComboBox>(form, "cmbBill");
        Assert.Equal(new[] { "TJ1", "TJ2" }, ((List<Td_Bill_Head>)bills.DataSource).Select(t => t.dh).OrderBy(t => t));
        bills.SelectedValue = "TJ1";
        Click(Text(form, "选取"));
        var goods = Grid(form, "dgvGoods");
        Assert.Equal(new[] { "2000001", "2000002" }, Column(goods, "barcode").OrderBy(t => t));
        Assert.Equal(new[] { "True", "True" }, Column(goods, "check"));
      }
    }

    [Fact]
    public void ChineseLeavesTheTextsEnglishTranslatesThemAndCollectsNewKeys()
    {
      using (var form = Open())
      {
        Assert.NotNull(Text(form, "下发到秤"));
        Assert.Equal("条码", Header(Grid(form, "dgvGoods"), "barcode"));
        Assert.NotNull(Text(form, "English"));
      }

      // the language button writes the ini and restarts; the new process reads it
      BaseUtil.ini.SetValue("Remember", "LANG", "en_us");
      LangUtil.Lang = 0;
      var form2 = Open();
      Assert.Equal(MultiLang.en_us, LangUtil.Lang);
      Assert.Null(Text(form2, "下发到秤"));
      Assert.NotNull(Text(form2, "Send"));
      Assert.Equal("Barcode", Header(Grid(form2, "dgvGoods"), "barcode"));
      Assert.Equal("IP address", Header(Grid(form2, "dgvScale"), "ip"));
      Assert.NotNull(Text(form2, "中文"));

      // a text missing from the language file is added to it, untranslated, when the window closes
      Assert.Equal("新的提示", "新的提示".ToLang());
      Assert.True(SpinWait.SpinUntil(() => LangUtil.multiLang.langs.Any(t => t.key == "新的提示"), 5000));
      form2.Close();
      form2.Dispose();
      // After closing, the workbook holds the new key with an empty value, and the existing
      // translations are unchanged.
      using (var stream = File.OpenRead(DirUtil.LangExcel))
      {
        var rows = stream.Query<Lang>().ToList();
        Assert.Contains(rows, t => t.key == "新的提示" && string.IsNullOrEmpty(t.value));
        Assert.Contains(rows, t => t.key == "条码" && t.value == "Barcode");
      }
      // Puts LANG back so later forms open in Chinese.
      BaseUtil.ini.SetValue("Remember", "LANG", "zh_cn");
    }

    [Fact]
    public void ColumnLayoutIsSavedAndRestored()
    {
      using (var form = Open())
      {
        var goods = Grid(form, "dgvGoods");
        // The using block disposes the form; the new widths are saved to DgvConfig.
        goods.Columns["mc"].Width = 230;
        goods.Columns["dj_ls"].Width = 95;
      }
      // one list, rewritten on each change (Mono's DataGridView misplaces a set DisplayIndex, so only widths are compared)
      var saved = Newtonsoft.Json.JsonConvert.DeserializeObject<List<DataGridViewStyle>>(File.ReadAllText(DirUtil.DgvConfig));
      // The row Id is the form and grid names in lower case.
      Assert.Contains(saved, t => t.Id == "frmmaindgvgoods" && t.ColumnName == "mc" && t.ColumnWidth == 230);

      // Clearing the cache makes the second form read DgvConfig.
      StyleUtil.dgv_style_list = null;
      using (var form = Open())
      {
        var goods = Grid(form, "dgvGoods");
        Assert.Equal((230, 95), (goods.Columns["mc"].Width, goods.Columns["dj_ls"].Width));
        // barcode was never resized, so it keeps its width of 120.
        Assert.Equal(120, goods.Columns["barcode"].Width);
      }
    }
  }
}
