/*
 * Exercises SendBLL, Tb_ShopspBLL, SysUpdateBLL and SettingBLL against CloudStandIn or a small
 * HttpListener. The constructor gives every test the user shop1, its encrypted password and store
 * code S01. Each test seeds a store, calls the tool, and checks the result's messages, the ini
 * values the tool wrote and what the server kept. StoreTest supplies the local database helpers
 * Exec and Count. Dispose resets the ini keys and files these tests touch, so each test starts
 * from the same settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using JalriMex.CcTool.BLL;
using JalriMex.CcTool.DAL;
using JalriMex.CcTool.Model;
using JalriMex.CcTool.Utility;
using Xunit;

namespace JalriMex.Tests.CcTool.Cloud
{
  public class CloudTests : StoreTest
  {
    /// <summary>
    /// These ESLSETTING keys are nulled in Dispose, whichever of them a test wrote.
    /// </summary>
    private static readonly string[] Keys = { "APPID", "APPSECRET", "USERCODE", "PASSWORD", "STORESCODE", "ESLSHOP", "BRAND", "CERTIFICATE", "DOMAIN" };
    private readonly SendBLL bll = new SendBLL();
    private static IniUtil ini => BaseUtil.ini;

    /// <summary>
    /// xUnit creates a new instance per test, so these values are rewritten before each test.
    /// </summary>
    public CloudTests()
    {
      ini.SetValue("ESLSETTING", "USERCODE", "shop1");
      ini.SetValue("ESLSETTING", "PASSWORD", Encrypt("123456"));
      ini.SetValue("ESLSETTING", "STORESCODE", "S01");
    }

    public override void Dispose()
    {
      // Base cleanup runs first, then the ini keys and the scale and update files are cleared.
      base.Dispose();
      foreach (var key in Keys) ini.SetValue("ESLSETTING", key, null);
      foreach (var key in new[] { "ID_MASTERUSER", "STOREID", "ID_USER", "TICKET" }) ini.SetValue("REMEMBER", key, null);
      foreach (var key in new[] { "APPNAME", "FILENAME", "PRODUCTNAME", "VERSION", "DOWNLOAD" }) ini.SetValue("UPDATE", key, null);
      ini.SetValue("PRODUCT", "DZCBS", null);
      File.Delete(DirUtil.IPConfig);
      File.Delete(DirUtil.AuxiliaryToolUpdate);
    }

    /// <summary>A password as the settings keep it (what EncryptUtil.MD5Decrypt reads).</summary>
    private static string Encrypt(string text)
    {
      // Builds the password text the tool decrypts: DES with key and IV both set to the first 8
      // characters of EncryptUtil.Md5 of a fixed string, output as uppercase hex with
      // BitConverter's dashes removed. For example "123456" is 6 bytes, is padded to one 8-byte
      // block, and gives 16 hex characters.
      using (var des = new DESCryptoServiceProvider())
      {
        des.Key = des.IV = Encoding.ASCII.GetBytes(EncryptUtil.Md5("JalriMex").Substring(0, 8));
        var data = Encoding.UTF8.GetBytes(text);
        return BitConverter.ToString(des.CreateEncryptor().TransformFinalBlock(data, 0, data.Length)).Replace("-", "");
      }
    }

    /// <summary>
    /// The store's only user, shop1 with password 123456, matches the credentials the constructor
    /// writes.
    /// </summary>
    private static CloudStandIn Cloud() => new CloudStandIn(new { users = new { shop1 = "123456" } });

    /// <summary>
    /// The barcode is also used as bm, and flag_czfs 1 makes each good weighed. AddRang stores the
    /// goods and queues them as labels, which Async later sends.
    /// </summary>
    private static void Goods(params (string barcode, decimal price)[] goods) =>
      new Tb_ShopspBLL().AddRang(goods.Select(t => new Tb_Shopsp { barcode = t.barcode, bm = t.barcode, mc = "苹果" + t.barcode, dw = "千克", flag_czfs = 1, dj_ls = t.price, flag_state = 1 }).ToList());

    [Fact]
    public void CheckGetsTheUsersKeysFromTheCloudAndKeepsThem()
    {
      using (var cloud = Cloud())
      {
        ini.SetValue("ESLSETTING", "PASSWORD", Encrypt("654321"));
        var refused = bll.Check();
        // With the wrong password the failure message comes back and APPID stays empty, so
        // rejected keys are never saved.
        Assert.Equal((false, "用户名或密码错误", ""), (refused.Success, refused.Message.Single(), ini.GetValue("ESLSETTING", "APPID")));

        ini.SetValue("ESLSETTING", "PASSWORD", Encrypt("123456"));
        var key = (AppIdModel)bll.Check().Data;
        // The server stores each issued key under apps by AppID, with the user and secret it
        // handed out.
        var app = cloud.Read()["apps"][key.AppID];
        Assert.Equal(("shop1", key.AppSecret), ((string)app["user"], (string)app["secret"]));
        Assert.Equal((key.AppID, key.AppSecret), (ini.GetValue("ESLSETTING", "APPID"), ini.GetValue("ESLSETTING", "APPSECRET")));
      }
    }

    [Fact]
    public void CheckShopRegistersTheShopAndTakesTheCloudsCode()
    {
      // With no store code, CheckShop treats the shop as the master shop.
      ini.SetValue("ESLSETTING", "STORESCODE", null);
      using (var cloud = Cloud())
      {
        var key = (AppIdModel)bll.Check().Data;
        Assert.True(bll.CheckShop(key).Success);
        // a shop without a code is the master shop; the cloud gives it one
        Assert.Equal("1000", ini.GetValue("ESLSETTING", "ESLSHOP"));
        // Shops are kept per AppID and then per shop code; the master shop received code 1000.
        Assert.Equal(1, (int)cloud.Read()["shops"][key.AppID]["1000"]["flag_master"]);
      }
    }

    [Fact]
    public void RequestsSignedWithAnotherSecretAreRefused()
    {
      using (var cloud = Cloud())
      {
        var key = (AppIdModel)bll.Check().Data;
        // Appending one character to the secret changes the signature. The server refuses the
        // request and records no shop, which is why the null-conditional is needed when shops is
        // absent.
        var refused = bll.CheckShop(new AppIdModel { AppID = key.AppID, AppSecret = key.AppSecret + "0" });
        Assert.Equal((false, "同步门店信息失败"), (refused.Success, refused.Message.Single()));
        Assert.Null(cloud.Read()["shops"]?[key.AppID]);
      }
    }

    [Fact]
    public void AsyncSendsQueuedLabelsToTheCloudOnceAndDeleteClearsThem()
    {
      using (var cloud = Cloud())
      {
        Goods(("2000001", 12.8m), ("2000002", 6.5m));
        var result = bll.Async();
        // The message carries the count of labels sent, here 2.
        Assert.Equal((true, "同步电子价签系统成功2条"), (result.Success, result.Message.Single()));
        var goods = cloud.Read()["goods"][ini.GetValue("ESLSETTING", "APPID")]["S01"];
        Assert.Equal((12.8m, 6.5m), ((decimal)goods["2000001"]["dj_ls"], (decimal)goods["2000002"]["dj_ls"]));
        // The queue was marked as sent, so a second Async finds nothing to send.
        Assert.Equal("没有商品同步到价签系统", bll.Async().Message.Single());

        // a changed price is queued for the shop the cloud knows, and only it is sent
        Goods(("2000001", 11m));
        // This selects label rows that are not in tb_shopsp_esl_tmp, meaning not yet sent. Only
        // the repriced good remains, tagged with the shop S01.
        Assert.Equal("S01", new BaseDAL().Get("select id_shop from tb_shopsp_esl a where not exists (select 1 from tb_shopsp_esl_tmp c where c.id = a.id)"));
        Assert.Equal("同步电子价签系统成功1条", bll.Async().Message.Single());
        Assert.Equal(11m, (decimal)cloud.Read()["goods"][ini.GetValue("ESLSETTING", "APPID")]["S01"]["2000001"]["dj_ls"]);

        Assert.True(bll.DeleteAsyncData().Success);
        // DeleteAsyncData empties both the label queue and its sent-marker table.
        Assert.Equal((0, 0), (Count("tb_shopsp_esl"), Count("tb_shopsp_esl_tmp")));
      }
    }

    [Fact]
    public void AsyncSendsLabelsToTheVendorsCloudWhenItIsTheBrand()
    {
      ini.SetValue("ESLSETTING", "BRAND", "HANSHOWESL");
      using (var cloud = Cloud())
      {
        Goods(("2000001", 12.8m));
        Assert.Equal("同步电子价签系统成功1条", bll.Async().Message.Single());
        var item = cloud.Read()["vendor"]["S01"]["2000001"];
        // The vendor format uses itemName and price1, and a weighed good is sent with saleMode 称重.
        Assert.Equal(("苹果2000001", 12.8m, "称重"), ((string)item["itemName"], (decimal)item["price1"], (string)item["saleMode"]));
        Assert.Null(cloud.Read()["goods"]);
      }
    }

    /// <summary>The e-label vendor's cloud at DOMAIN: answers each batch with the next result code, after onBatch has run.</summary>
    private static IDisposable Vendor(Action onBatch, params int[] codes)
    {
      // Same port reservation as CloudStandIn, so HttpListener can take the port.
      var tcp = new TcpListener(IPAddress.Loopback, 0);
      tcp.Start();
      string url = $"http://127.0.0.1:{((IPEndPoint)tcp.LocalEndpoint).Port}/";
      tcp.Stop();
      var http = new HttpListener();
      http.Prefixes.Add(url);
      http.Start();
      // Overrides the DOMAIN that CloudStandIn would set, so label batches come to this listener.
      ini.SetValue("ESLSETTING", "DOMAIN", url + "esl");
      // Serves exactly one request per code. onBatch runs before the reply, so a test can change
      // the database while an upload is in progress.
      new Thread(() =>
      {
        try
        {
          foreach (var code in codes)
          {
            var context = http.GetContext();
            onBatch();
            // The reply JSON holds resultCode and a message equal to the code.
            var reply = Encoding.UTF8.GetBytes($"{{\"resultCode\": {code}, \"message\": \"{code}\"}}");
            context.Response.OutputStream.Write(reply, 0, reply.Length);
            context.Response.Close();
          }
        }
        catch (Exception)
        {
          // stopped before all batches came
        }
      }) { IsBackground = true }.Start();
      // Disposing the returned listener stops it. If batches are still expected, GetContext throws
      // and the catch ends the thread.
      return http;
    }

    [Fact]
    public void AsyncToTheVendorStopsAtARefusedBatchAndKeepsItsGoodsQueued()
    {
      ini.SetValue("ESLSETTING", "BRAND", "HANSHOWESL");
      // The recursive CTE inserts 1001 label rows, ids e1 to e1001 and barcodes 2000001 to
      // 2001001. The listener answers a first request with 1002 and a second with 1001.
      Exec(@"with recursive n(i) as (select 1 union all select i + 1 from n where i < 1001)
        insert into tb_shopsp_esl (id, barcode, mc, dj_ls, flag_czfs) select 'e' || i, 2000000 + i, '苹果', 1, 1 from n");
      using (Vendor(() => { }, 1002, 1001))
      {
        Assert.False(bll.Async().Success);
      }
      // No row was marked as sent, so all 1001 goods stay queued for the next attempt.
      Assert.Equal(0, Count("tb_shopsp_esl_tmp"));
    }

    [Fact]
    public void GoodsQueuedWhileAnUploadRunsStayQueued()
    {
      ini.SetValue("ESLSETTING", "BRAND", "HANSHOWESL");
      Goods(("2000001", 12.8m));
      // A good added during the upload must not be marked as sent along with the batch that was
      // already read.
      using (Vendor(() => Goods(("2000002", 6.5m)), 1001))
      {
        Assert.Equal("同步电子价签系统成功1条", bll.Async().Message.Single());
      }
      // Only 2000002 remains unsent after the upload.
      Assert.Equal("2000002", new BaseDAL().Get("select barcode from tb_shopsp_esl a where not exists (select 1 from tb_shopsp_esl_tmp c where c.id = a.id)"));
    }

    [Fact]
    public void AsyncToTheVendorsCloudSaysWhyItsRequestFailed()
    {
      ini.SetValue("ESLSETTING", "BRAND", "HANSHOWESL");
      // A temp file with non-certificate text is set as CERTIFICATE. The request fails before
      // anything reaches the vendor, and the message is prefixed with HanshowEslBLL=>.
      var certificate = Path.GetTempFileName();
      File.WriteAllText(certificate, "not a certificate");
      ini.SetValue("ESLSETTING", "CERTIFICATE", certificate);
      using (var cloud = Cloud())
      {
        Goods(("2000001", 12.8m));
        var result = bll.Async();
        Assert.False(result.Success);
        Assert.StartsWith("HanshowEslBLL=>", result.Message.Single());
        Assert.Null(cloud.Read()["vendor"]);
      }
      File.Delete(certificate);
    }

    [Fact]
    public void ScaleListGoesToTheCloudAndComesBackWithItsIds()
    {
      // These two values form the key m1/1 under which the server keeps the scale list.
      ini.SetValue("REMEMBER", "ID_MASTERUSER", "m1");
      ini.SetValue("REMEMBER", "STOREID", "1");
      // The second scale has no port and no mc_zh, so the values sent for it come from defaults.
      File.WriteAllText(DirUtil.IPConfig, Newtonsoft.Json.JsonConvert.SerializeObject(new[]
      {
        new Ts_IpAddress { xh = 1, check = false, bm_zh = "02", mc_zh = "02", bm_dzc = "DH", bm_type = "tld8442", name = "1号秤", ip = "127.0.0.1", port = "4001", xcrj = true },
        new Ts_IpAddress { xh = 2, check = true, bm_zh = "01", bm_dzc = "TLD", name = "2号秤", ip = "127.0.0.2" },
      }), Encoding.UTF8);
      using (var cloud = Cloud())
      {
        Assert.True(bll.SetConfig().Success);
        var scales = cloud.Read()["scales"]["m1/1"];
        // Per the stored list: the DH scale got brand_val 1 and kept port 4001; the TLD scale got
        // brand_val 9 and port 3001.
        Assert.Equal(("1号秤", 1, "4001", "2号秤", 9, "3001"), ((string)scales[0]["mc"], (int)scales[0]["brand_val"], (string)scales[0]["port_val"],
          (string)scales[1]["mc"], (int)scales[1]["brand_val"], (string)scales[1]["port_val"]));

        // GetConfig reads the list back and rewrites the local IPConfig. The server's ids are
        // added, while local fields such as check, bm_zh, xcrj, ip and port are kept.
        Assert.Equal(2, ((List<ScaleConfig>)bll.GetConfig().Data).Count);
        var local = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Ts_IpAddress>>(File.ReadAllText(DirUtil.IPConfig));
        Assert.Equal(((string)scales[0]["id"], "DH", false, "02", true, "4001"), (local[0].id, local[0].bm_dzc, local[0].check, local[0].bm_zh, local[0].xcrj, local[0].port));
        Assert.Equal(((string)scales[1]["id"], "TLD", true, "127.0.0.2"), (local[1].id, local[1].bm_dzc, local[1].check, local[1].ip));
      }
    }

    [Fact]
    public void LicenceCheckIsRefused()
    {
      using (Cloud())
      {
        // Check must run first so the keys exist. The seeded store has no licence data, so
        // CheckService gets the refusal message.
        bll.Check();
        var result = bll.CheckService();
        Assert.Equal((false, "该门店未开启服务权限，请联系经销商！"), (result.Success, result.Message.Single()));
      }
    }

    [Fact]
    public void GoodsArePulledFromAnotherPc()
    {
      var rnd = new Random();
      var host = $"127.{rnd.Next(1, 255)}.{rnd.Next(1, 255)}.{rnd.Next(1, 255)}";
      var tool = new Tb_ShopspBLL();
      // The local good 9000001 is absent after the pull, so the two pulled goods replace the local
      // list.
      Goods(("9000001", 1m));
      var feed = new[] { ("a1", "2000001", 12.8m), ("b1", "2000002", 6.5m) }
        .Select(t => new Tb_Shopsp { id = t.Item1, barcode = t.Item2, bm = t.Item2, mc = "苹果", dw = "千克", flag_czfs = 1, dj_ls = t.Item3, flag_state = 1 });
      using (new CloudStandIn(new { feed }, host))
      {
        var result = tool.Async(host);
        Assert.Equal((true, "上捞成功2条"), (result.Success, result.Message.Single()));
        Assert.Equal(new[] { ("2000001", 12.8m), ("2000002", 6.5m) }, tool.GetList().Select(t => (t.barcode, t.dj_ls)).OrderBy(t => t.barcode));
      }
      // The server is gone after Dispose, so the same call reports a failed connection.
      var down = tool.Async(host);
      Assert.Equal((false, "连接不成功"), (down.Success, down.Message.Single()));
    }

    [Fact]
    public void UpdateIsStagedOnlyWhenTheServerHasANewerVersion()
    {
      var file = Path.GetTempFileName();
      File.WriteAllText(file, "new version");
      // Updates are keyed by program name, each with a version and the path of the file to serve.
      var updates = new Dictionary<string, object> { { "JalriMex.CcTool", new { version = "20250701", file } } };
      using (var cloud = new CloudStandIn(new { updates }))
      {
        var update = new SysUpdateBLL();
        // The local version is older than the server's, so ExecUpdate returns true. It writes the
        // given bytes to AuxiliaryToolUpdate and stores the download URL in UPDATE/DOWNLOAD.
        ini.SetValue("UPDATE", "VERSION", "20250601");
        Assert.True(update.ExecUpdate(new byte[] { 1, 2 }));
        Assert.Equal(new byte[] { 1, 2 }, File.ReadAllBytes(DirUtil.AuxiliaryToolUpdate));
        var url = ini.GetValue("UPDATE", "DOWNLOAD");
        Assert.Equal(cloud.Address + "/update/JalriMex.CcTool", url);
        var target = Path.GetTempFileName();
        // The target is deleted so Download starts from no file.
        File.Delete(target);
        new Tb_ShopspBLL().Download(url, target);
        Assert.Equal("new version", File.ReadAllText(target));
        File.Delete(target);

        File.Delete(DirUtil.AuxiliaryToolUpdate);
        // With equal versions nothing is staged and no file is written.
        ini.SetValue("UPDATE", "VERSION", "20250701");
        Assert.False(update.ExecUpdate(new byte[] { 1, 2 }));
        Assert.False(File.Exists(DirUtil.AuxiliaryToolUpdate));
      }
      File.Delete(file);
    }

    [Fact]
    public void DownloadFinishesAPartFileAndReplacesALongerOne()
    {
      var file = Path.GetTempFileName();
      var target = Path.GetTempFileName();
      File.WriteAllText(file, "new version");
      var updates = new Dictionary<string, object> { { "JalriMex.CcTool", new { version = "20250701", file } } };
      using (var cloud = new CloudStandIn(new { updates }))
      {
        // The first case is a prefix of the served file, and Download completes it. The second is
        // longer than the file, and Download replaces it instead of appending.
        foreach (var before in new[] { "new ver", "the older, longer version" })
        {
          File.WriteAllText(target, before);
          new Tb_ShopspBLL().Download(cloud.Address + "/update/JalriMex.CcTool", target);
          Assert.Equal("new version", File.ReadAllText(target));
        }
      }
      File.Delete(file);
      File.Delete(target);
    }

    [Fact]
    public void AFreshInstallAsksWithTheProgramsOwnVersion()
    {
      // With no UPDATE/VERSION in the ini, the request uses the program's own version, which
      // ExecUpdate then writes into the ini.
      var updates = new Dictionary<string, object> { { "JalriMex.CcTool", new { version = "20990101", file = "" } } };
      using (var cloud = new CloudStandIn(new { updates }))
      {
        Assert.True(new SysUpdateBLL().ExecUpdate(new byte[] { 1 }));
        Assert.Equal(("20250601", cloud.Address + "/update/JalriMex.CcTool"), (ini.GetValue("UPDATE", "VERSION"), ini.GetValue("UPDATE", "DOWNLOAD")));
      }
    }

    [Fact]
    public void PlatformIsAskedOfTheGivenServer()
    {
      // The store holds ticket T1, and the ini ticket must match it. The server address is passed
      // in the Hashtable's Url instead of coming from the ini.
      using (var cloud = new CloudStandIn(new { ticket = "T1" }))
      {
        ini.SetValue("REMEMBER", "TICKET", "T1");
        Assert.True(new SettingBLL().GetPlatform(new Hashtable { { "Url", cloud.Address } }).Success);
      }
    }
  }
}
