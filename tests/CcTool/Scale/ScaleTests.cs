/*
 * Sends the goods of tb_shopsp_cc to scales through each model's driver. Each driver talks to a
 * stub whose record file, kept in a per-test temp folder, is compared with the expected lines. The
 * constructor points SCALE_STUB_DIR at that folder, puts the program folder first on PATH, copies
 * the digicon files into DigiDir, sets DZCBS to 21 and inserts three goods. Dispose undoes those
 * ini keys and removes the scale list file and the record folder. Scales are sent either through
 * SendBLL, which reads the list from IPConfig, or through ScaleAPI with a Hashtable of ips, items,
 * dzc_bs and an optional export flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using JalriMex.CcTool.BLL;
using JalriMex.CcTool.DAL;
using JalriMex.CcTool.Model;
using JalriMex.CcTool.Model.Enums;
using JalriMex.CcTool.UI;
using JalriMex.CcTool.Utility;
using Xunit;

namespace JalriMex.Tests.CcTool.Scale
{
  /// <summary>
  /// Sends goods to the scales of the scale list through each driver and its stand-in
  /// (stubs/scales, stubs/cmd), which record what they get in SCALE_STUB_DIR.
  /// </summary>
  public class ScaleTests : StoreTest
  {
    /// <summary>
    /// A fresh folder for each test instance, so records from other tests never mix in; Dispose
    /// deletes it with its contents.
    /// </summary>
    private readonly string records = Path.Combine(Path.GetTempPath(), "scales-" + Guid.NewGuid());

    public ScaleTests()
    {
      Directory.CreateDirectory(records);
      Environment.SetEnvironmentVariable("SCALE_STUB_DIR", records);
      // cmd, which runs the SM scales' plu.bat, is in the program folder: put it on the PATH as cmd.exe is on Windows
      string path = Environment.GetEnvironmentVariable("PATH");
      // The environment is process-wide, so the StartsWith check keeps later tests from prepending
      // the folder again; ':' is the Unix PATH separator.
      if (!path.StartsWith(DirUtil.BaseDirectory)) Environment.SetEnvironmentVariable("PATH", DirUtil.BaseDirectory + ":" + path);
      // digicon and its template go beside plu.bat, as SettingBLL installs them
      foreach (var file in new[] { "digicon.exe", "plu_template.json" }) File.Copy(DirUtil.BaseDirectory + file, DirUtil.DigiDir + file, true);
      // 21 is also the dzc_bs every direct ScaleAPI call here passes.
      BaseUtil.ini.SetValue("PRODUCT", "DZCBS", "21");
      BaseUtil.ini.SetValue("PRODUCT", "DZCENC", null); // HH's PLU file in UTF-8
      // The goods cover what Expected checks: 10001 is weighed at 12.80, 10002 is counted at 3.50,
      // and 10003 is counted at 30 with a special price of 25.
      Exec(@"insert into tb_shopsp_cc (id, bm, barcode, plu, mc, dw, dj_ls, dj_tj, flag_czfs, yxq) values
        ('g1', 'A1', '10001', '10001', '苹果', '千克', 12.8, 0, 1, 7),
        ('g2', 'A2', '10002', '10002', '可乐', '瓶', 3.5, 0, 0, 365),
        ('g3', 'A3', '10003', '10003', '牛排', '盒', 30, 25, 0, 3)");
    }

    public override void Dispose()
    {
      BaseUtil.ini.SetValue("PRODUCT", "DZCBS", null);
      BaseUtil.ini.SetValue("PRODUCT", "PAGESIZE", null);
      // Sending writes IPConfig; deleting it keeps this scale list from reaching the next test.
      File.Delete(DirUtil.IPConfig);
      Directory.Delete(records, true);
      base.Dispose();
    }

    /// <summary>
    /// Every scale uses port 3001, type tld8442 and bm_zh 01, and both name and bm_dzc are the
    /// model.
    /// </summary>
    private static Ts_IpAddress Scale(string model, string ip = "127.0.0.1") =>
      new Ts_IpAddress { check = true, name = model, ip = ip, port = "3001", bm_dzc = model, bm_type = "tld8442", bm_zh = "01" };

    /// <summary>Writes the scale list and sends the goods of tb_shopsp_cc to it, as the main window does.</summary>
    private static List<Ts_IpAddress> Send(params Ts_IpAddress[] scales)
    {
      // SendBLL reads the scales from IPConfig, so the list is written there first. Its Data holds
      // each scale with success and info filled in.
      File.WriteAllText(DirUtil.IPConfig, JsonConvert.SerializeObject(scales));
      return (List<Ts_IpAddress>)new SendBLL().Send().Data;
    }

    private static List<Tb_Shopsp> Goods() => new BaseDAL().QueryList<Tb_Shopsp>("select * from tb_shopsp_cc");

    /// <summary>
    /// ReadAllLines throws if the stub never wrote its file.
    /// </summary>
    private string[] Received(string stub) => File.ReadAllLines(Path.Combine(records, stub + ".txt"));

    /// <summary>What a scale should get: code, name, price in cents, unit.</summary>
    private static string[] Expected(string target, int specialCents) => new[]
    {
      $"{target}\t10001\t苹果\t1280\tkg",
      $"{target}\t10002\t可乐\t350\tpcs",
      $"{target}\t10003\t牛排\t{specialCents}\tpcs",
    };

    /// <summary>
    /// Each row gives the model, the name of the stub's record file and the target the stub logs.
    /// For SM110 the digicon stub logs address:sm110.
    /// </summary>
    [Theory]
    [InlineData("HH", "hh", "127.0.0.1")]
    [InlineData("RD", "rd", "127.0.0.1")]
    [InlineData("SH", "sh", "127.0.0.1")]
    [InlineData("TLD", "tld", "127.0.0.1")]
    [InlineData("TLDNew", "tldnew", "127.0.0.1")]
    [InlineData("YS", "ys", "127.0.0.1")]
    [InlineData("DH", "dh", "127.0.0.1")]
    [InlineData("DhEn", "dh_en", "127.0.0.1")]
    [InlineData("SM110", "digicon", "127.0.0.1:sm110")]
    public void SendBringsTheGoodsToTheScaleThroughTheDriverOfItsModel(string model, string stub, string target)
    {
      // a PLU file left by an earlier send or export must not be sent again
      new ScaleAPI().Send(new Hashtable { { "ips", Scale("HH") }, { "items", Goods() }, { "dzc_bs", "21" }, { "export", true } });

      // The exact three-line match below would fail if the PLU file left by the export were sent
      // as well.
      var scale = Send(Scale(model)).Single();

      Assert.True(scale.success, scale.info);
      // 3000 is the regular price 30 in cents; only the CY test expects the special 25, as 2500.
      Assert.Equal(Expected(target, 3000), Received(stub));
    }

    [Fact]
    public void RdGetsEveryGoodOnceInBatchesOfFourAndExportsThemAll()
    {
      // Three more goods make six, which in batches of four means one full batch and one of two.
      Exec(@"insert into tb_shopsp_cc (id, bm, barcode, plu, mc, dw, dj_ls, dj_tj, flag_czfs, yxq) values
        ('g4', 'A4', '10004', '10004', '香蕉', '千克', 6.5, 0, 1, 5), ('g5', 'A5', '10005', '10005', '雪碧', '瓶', 3, 0, 0, 365),
        ('g6', 'A6', '10006', '10006', '鸡蛋', '盒', 12, 0, 0, 30)");

      var scale = Send(Scale("RD")).Single();

      Assert.True(scale.success, scale.info);
      // All six must appear in order, none repeated across batches.
      Assert.Equal(Expected("127.0.0.1", 3000).Concat(new[] { "127.0.0.1\t10004\t香蕉\t650\tkg", "127.0.0.1\t10005\t雪碧\t300\tpcs", "127.0.0.1\t10006\t鸡蛋\t1200\tpcs" }), Received("rd"));
      var export = new ScaleAPI().Send(new Hashtable { { "ips", Scale("RD") }, { "items", Goods() }, { "dzc_bs", "21" }, { "export", true } });
      // The export's Data is the path of a JSON list of PLU, which must hold all six goods.
      Assert.Equal(6, JsonConvert.DeserializeObject<List<PLU>>(File.ReadAllText((string)export.Data)).Count);
    }

    [Fact]
    public void TldNewFailsWhenALaterPageCannotBeWritten()
    {
      // With four goods and a page size of 2 the send spans two pages.
      BaseUtil.ini.SetValue("PRODUCT", "PAGESIZE", "2");
      // goods without a unit, as the first-run import gives scale goods that the store lacks
      Exec("insert into tb_shopsp_cc (id, bm, barcode, plu, mc, dj_ls, dj_tj, flag_czfs, yxq) values ('g4', 'A4', '10004', '10004', '散称', 5, 0, 1, 7)");

      // The send as a whole counts as failed.
      Assert.False(Send(Scale("TLDNew")).Single().success);
    }

    [Fact]
    public void SendBringsTheGoodsToACyScaleOverUdpAtItsSpecialPrice()
    {
      var start = new ProcessStartInfo("python3", $"\"{DirUtil.BaseDirectory}cyscale.py\"") { UseShellExecute = false, RedirectStandardOutput = true };
      using (var cy = Process.Start(start))
      {
        try
        {
          Assert.Equal("ready", cy.StandardOutput.ReadLine());

          var scale = Send(Scale("CY")).Single();

          Assert.True(scale.success, scale.info);
          // The record can appear after Send returns, so the file is polled for up to 2 s (20 ×
          // 100 ms).
          for (int i = 0; i < 20 && !File.Exists(Path.Combine(records, "cy.txt")); i++) Thread.Sleep(100);
          // 2500 is the special price 25 of 10003 in cents, sent instead of the regular 30.
          Assert.Equal(Expected("127.0.0.1", 2500), Received("cy"));
        }
        finally
        {
          // Killed in finally so the script stops even when an assertion fails.
          cy.Kill();
        }
      }
    }

    [Fact]
    public void GoodsTickedInTheMainWindowReachTheScaleWithTheirCode()
    {
      // A store good, not a row of tb_shopsp_cc, which the window lists in its grid.
      new Tb_ShopspBLL().AddItems(new List<Tb_Shopsp> { new Tb_Shopsp { id = "s1", id_sp = "s1", barcode = "20001", bm = "B1", mc = "香蕉", dw = "千克", flag_czfs = 1, dj_ls = 6.5m, flag_state = 1 } });
      File.WriteAllText(DirUtil.IPConfig, JsonConvert.SerializeObject(new[] { Scale("DH") }));
      using (var form = new FrmMain())
      {
        form.Show();
        ((IEnumerable<Tb_Shopsp>)((JalriMex.UI.DataGridViewEx)form.Controls.Find("dgvGoods", true).Single()).DataGridView.DataSource).Single().check = true;
        // Send is private on FrmMain, so it is invoked by reflection after the grid's only good is
        // ticked.
        typeof(FrmMain).GetMethod("Send", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);
      }
      // The ticked good arrives with its barcode, priced 6.5 per 千克 as 650 cents with unit kg.
      Assert.Equal(new[] { "127.0.0.1\t20001\t香蕉\t650\tkg" }, Received("dh"));
    }

    [Fact]
    public void ScaleApiSendsToOneScale()
    {
      // Without export the API sends straight to the given scale and reports through Success and
      // Message.
      var result = new ScaleAPI().Send(new Hashtable { { "ips", Scale("YS") }, { "items", Goods() }, { "dzc_bs", "21" } });

      Assert.True(result.Success, string.Join(",", result.Message));
      Assert.Equal(Expected("127.0.0.1", 3000), Received("ys"));
    }

    [Fact]
    public void YsSendsFromAProgramFolderWithChineseCharacters()
    {
      // The folder name holds Chinese characters and ends with '/', since file names are joined
      // directly onto it.
      string dir = Path.Combine(Path.GetTempPath(), "秤工具-" + Guid.NewGuid()) + "/";
      Directory.CreateDirectory(dir);
      foreach (var file in Directory.GetFiles(DirUtil.BaseDirectory).Where(f => new[] { ".dll", ".exe", ".config", ".so" }.Contains(Path.GetExtension(f))))
      {
        File.Copy(file, dir + Path.GetFileName(file));
      }
      // A separate AppDomain with this ApplicationBase makes its code see the Chinese-named copy
      // as the program folder.
      var domain = AppDomain.CreateDomain("ys", null, new AppDomainSetup { ApplicationBase = dir });
      try
      {
        // The callback returns nothing, so its result comes back through the domain's SetData and
        // GetData.
        domain.DoCallBack(SendToYs);
        Assert.Equal(true, domain.GetData("success"));
        Assert.Equal(new[] { "127.0.0.1\t10001\t苹果\t1280\tkg" }, Received("ys"));
      }
      finally
      {
        // Unloaded before the folder is deleted so that its assemblies are no longer in use.
        AppDomain.Unload(domain);
        Directory.Delete(dir, true);
      }
    }

    /// <summary>Sends one good to a YS scale from the program folder of the current domain.</summary>
    private static void SendToYs() => AppDomain.CurrentDomain.SetData("success", new ScaleAPI().Send(new Hashtable { { "ips", Scale("YS") }, { "dzc_bs", "21" },
      { "items", new List<Tb_Shopsp> { new Tb_Shopsp { plu = "10001", barcode = "10001", mc = "苹果", dw = "千克", dj_ls = 12.8m, flag_czfs = 1, yxq = 7 } } } }).Success);

    [Fact]
    public void EveryModelExportsItsPluFileWithoutAScale()
    {
      foreach (var model in Enum.GetNames(typeof(ScaleModel)))
      {
        Func<BaseResult> export = () => new ScaleAPI().Send(new Hashtable { { "ips", Scale(model, "198.51.100.1") }, { "items", Goods() }, { "dzc_bs", "21" }, { "export", true } });
        var first = export();
        string file = (string)first.Data;
        // The line count of the first export, compared after the second export to show the goods
        // are not written twice.
        int lines = File.ReadAllLines(file).Length;
        var again = export();

        Assert.True(first.Success && again.Success, model);
        Assert.Equal("导出成功", again.Message.Single());
        // Exports for SM models are read as gb2312, and those for every other model as UTF-8.
        string text = File.ReadAllText(file, model.StartsWith("SM") ? System.Text.Encoding.GetEncoding("gb2312") : System.Text.Encoding.UTF8);
        Assert.All(new[] { "10001", "10002", "10003", "苹果" }, code => Assert.Contains(code, text));
        Assert.True(lines == File.ReadAllLines(file).Length, model + " exports the goods once");
      }
      // No stub recorded anything, so exporting sent nothing to a scale for any model.
      Assert.Empty(Directory.GetFiles(records));
    }

    [Fact]
    public void UnknownModelsAndUnreachableScalesAreRefused()
    {
      File.WriteAllText(DirUtil.IPConfig, JsonConvert.SerializeObject(new[] { Scale("XY") }));
      // XY is not a model the tool knows, so SendBLL refuses the list with a single message.
      Assert.Equal("未开通此品牌", new SendBLL().Send().Message.Single());

      // 198.51.100.1 (TEST-NET-2) is kept for documentation: nothing answers there
      var scale = Send(Scale("HH", "198.51.100.1")).Single();
      Assert.False(scale.success);
      // The info names the address that could not be reached.
      Assert.Equal("无法连接198.51.100.1", scale.info);

      var api = new ScaleAPI();
      // Without dzc_bs the API reports missing parameters and sends nothing.
      Assert.Equal("缺少必要参数", api.Send(new Hashtable { { "ips", Scale("HH") }, { "items", Goods() } }).Message.Single());
      Assert.False(api.Send(new Hashtable { { "ips", Scale("XY") }, { "items", Goods() }, { "dzc_bs", "21" } }).Success);
      // None of the refused or failed sends reached a stub.
      Assert.Empty(Directory.GetFiles(records));
    }
  }
}
