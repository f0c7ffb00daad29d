/*
 * Tests the first-run import from a point-of-sale store. SettingBLL.SetNetPosInitData reads the
 * store's tables, UISetting.ini and the Ref driver folders, and writes items_cc.json, the scale
 * list, ini values and driver copies under SCALE. The constructor calls Dispose first to clear
 * what an earlier test left, then sets [DB] PATH again, because base.Dispose nulls it. Dispose
 * clears NETPOS, the key that marks the import done, so each test imports afresh.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JalriMex.CcTool.BLL;
using JalriMex.CcTool.Model;
using JalriMex.CcTool.Utility;
using Xunit;

namespace JalriMex.Tests.CcTool
{
  public class SettingTests : StoreTest
  {
    private string uiSetting => DirUtil.BaseDirectory + "UISetting.ini";
    private string refDir => DirUtil.BaseDirectory + "Ref";
    private string scaleDir => DirUtil.DllDir + "SCALE";

    public SettingTests()
    {
      Dispose();
      BaseUtil.ini.SetValue("DB", "PATH", Db);
    }

    public override void Dispose()
    {
      base.Dispose();
      BaseUtil.ini.SetValue("REMEMBER", "NETPOS", null);
      foreach (var dir in new[] { refDir, scaleDir })
      {
        if (Directory.Exists(dir)) Directory.Delete(dir, true);
      }
      File.Delete(uiSetting);
    }

    /// <summary>The point of sale's store: its settings, scale goods (tb_dzc), scales and goods.</summary>
    private static void PosStore(string baseTjScale)
    {
      // The ? fills base_tj_scale, the one setting copied again once the import is done. Scale row
      // a1 shares its id with store good a1, while x9 matches no good.
      Exec(@"create table ts_local (bm varchar(40), value varchar(200)); insert into ts_local values ('base_tj_scale', ?);
        create table tb_dzc (id nvarchar(50), zh nvarchar(50), rj nvarchar(50), plu nvarchar(50), pz nvarchar(50), dw nvarchar(50), mc nvarchar(100), gg nvarchar(50), ccj decimal(18), dj_ls decimal(18), dj_tj decimal(18), mc_spfl nvarchar(50), bm_spfl nvarchar(50), yxq nvarchar(50), cd nvarchar(50), bz nvarchar(200), flag_czfs nvarchar(50));
        insert into tb_dzc (id, zh, rj, pz, ccj, dj_tj, mc_spfl, yxq, flag_czfs) values ('a1', '01', '1', '0', 12.8, 9.9, '水果', '7', '称重'), ('x9', '02', '2', '0', 3, 0, '', '', '计件');
        create table tb_dzc_address (id nvarchar(50), ch nvarchar(200), zh nvarchar(200), xingh nvarchar(200), cm nvarchar(200), ip nvarchar(200), port nvarchar(200), xcrj nvarchar(200), bz nvarchar(200), flag_dj nvarchar(200), pp varchar(100));
        insert into tb_dzc_address (id, zh, xingh, cm, ip, port, xcrj, pp) values ('1', '01', '8442', '1号秤', '127.0.0.1', '3001', '1', 'A001'), ('2', '02', '', '2号秤', '127.0.0.2', '', '0', 'A999');
        insert into tb_shopsp (id, barcode, bm, mc, dw, flag_czfs, dj_ls) values ('a1', '2000001', 'A001', '红富士苹果', '千克', 1, 13);", baseTjScale);
    }

    [Fact]
    public void FirstRunImportsScalesAndGoodsFromThePosStoreOnce()
    {
      PosStore("1");
      // transfer_bs 22 and encoding gb2312 are expected back under PRODUCT as DZCBS and dzcenc.
      File.WriteAllText(uiSetting, "[UISetting]\r\ntransfer_bs=22\r\ntransfer_gj=1\r\n[dzc]\r\nencoding=gb2312\r\n");
      Directory.CreateDirectory(Path.Combine(refDir, "DH"));
      // Only a DH driver folder exists, yet the assertions expect copies under both SCALE/DH and
      // SCALE/DH_en.
      File.WriteAllText(Path.Combine(refDir, "DH", "DHDATASEND.dll"), "dh");

      new SettingBLL().SetNetPosInitData();

      var items = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Tb_Shopsp>>(File.ReadAllText(DirUtil.ItemsDir + "items_cc.json"));
      Assert.Equal(2, items.Count);
      var apple = items[0];
      // The first item joins scale row a1 with store good a1: price 12.8 from ccj, the store's 13
      // as dj_yj, special 9.9, shelf life 7 and the weighing name from flag_czfs.
      Assert.Equal(("01", "2000001", "2000001", "红富士苹果", 12.8m, 13m, 9.9m, 7, "称重"),
        (apple.spzh, apple.barcode, apple.plu, apple.mc, apple.dj_ls, apple.dj_yj, apple.dj_tj, apple.yxq, apple.mc_czfs));
      // x9 has no store good, so its name stays null.
      Assert.Null(items[1].mc);

      var scales = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Ts_IpAddress>>(File.ReadAllText(DirUtil.IPConfig));
      // Scale 1 is expected as model DH, with type tld8442 for xingh 8442 and xcrj 1 read as true.
      Assert.Equal(("DH", "tld8442", true, "1号秤", "127.0.0.1", "01"), (scales[0].bm_dzc, scales[0].bm_type, scales[0].xcrj, scales[0].name, scales[0].ip, scales[0].bm_zh));
      // Scale 2, with pp A999, an empty xingh and xcrj 0, becomes model NULL with an empty type
      // and false.
      Assert.Equal(("NULL", "", false), (scales[1].bm_dzc, scales[1].bm_type, scales[1].xcrj));

      var ini = BaseUtil.ini;
      Assert.Equal(("1", "02", "22", "1", "gb2312", "DONE"), (ini.GetValue("REMEMBER", "SENDTJ"), ini.GetValue("REMEMBER", "SPGROUP"),
        ini.GetValue("PRODUCT", "DZCBS"), ini.GetValue("REMEMBER", "CONVERTTOKG"), ini.GetValue("PRODUCT", "dzcenc"), ini.GetValue("REMEMBER", "NETPOS")));
      Assert.Equal("dh", File.ReadAllText(Path.Combine(scaleDir, "DH", "DHDATASEND.dll")));
      Assert.True(File.Exists(Path.Combine(scaleDir, "DH_en", "DHDATASEND.dll")));

      // once done, only the price-area setting is copied again
      Exec("delete from tb_dzc; delete from tb_dzc_address; update ts_local set value = '0'");
      new SettingBLL().SetNetPosInitData();
      Assert.Equal(2, Newtonsoft.Json.JsonConvert.DeserializeObject<List<Tb_Shopsp>>(File.ReadAllText(DirUtil.ItemsDir + "items_cc.json")).Count);
      // Both files keep their two entries, so the emptied tables were not read again.
      Assert.Equal(2, Newtonsoft.Json.JsonConvert.DeserializeObject<List<Ts_IpAddress>>(File.ReadAllText(DirUtil.IPConfig)).Count);
      // SENDTJ follows base_tj_scale: 1 on the first run, 0 now.
      Assert.Equal("0", ini.GetValue("REMEMBER", "SENDTJ"));
    }

    [Fact]
    public void EachScaleFolderGetsTheDriverOfItsOwnFolder()
    {
      foreach (var dir in new[] { "DH", "DH_en" })
      {
        Directory.CreateDirectory(Path.Combine(refDir, dir));
        // Each driver file holds its folder's name, so every copy shows which source it came from.
        File.WriteAllText(Path.Combine(refDir, dir, "dhplunet.dll"), dir);
      }

      new SettingBLL().SetNetPosInitData();

      // With its own source present, DH_en gets that file rather than a copy of DH's.
      Assert.Equal(("DH", "DH_en"), (File.ReadAllText(Path.Combine(scaleDir, "DH", "dhplunet.dll")), File.ReadAllText(Path.Combine(scaleDir, "DH_en", "dhplunet.dll"))));
    }
  }
}
