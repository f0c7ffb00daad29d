using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using JalriMex.CcTool.BLL;
using JalriMex.CcTool.Model;
using JalriMex.CcTool.UI;
using JalriMex.CcTool.Utility;
using JalriMex.Tests.CcTool.Cloud;
using MQTTnet;
using MQTTnet.Core.Client;
using Xunit;

namespace JalriMex.Tests.CcTool.Mqtt
{
  /// <summary>
  /// The tool with [ESLSETTING] MQTT=1 against its own mosquitto on a free loopback port and the cloud
  /// stand-in, whose registration hands out that broker and the topic esl/app1/S01.
  /// </summary>
  public class MqttTests : StoreTest
  {
    private const string Topic = "esl/app1/S01";
    /// <summary>
    /// Every ESLSETTING key the constructor writes; Dispose sets each of them back to null.
    /// </summary>
    private static readonly string[] Keys = { "APPID", "APPSECRET", "STORESCODE", "MQTT" };
    private readonly int port;
    private readonly Process broker;
    private readonly CloudStandIn cloud;
    private readonly DateTime stored;
    /// <summary>
    /// Set only when a test opens the window, which is why Dispose checks it for null.
    /// </summary>
    private FrmMain form;

    public MqttTests()
    {
      // Port 0 lets the OS pick a free loopback port; the listener is stopped at once so the
      // broker can bind that port.
      var tcp = new TcpListener(IPAddress.Loopback, 0);
      tcp.Start();
      port = ((IPEndPoint)tcp.LocalEndpoint).Port;
      tcp.Stop();
      broker = Process.Start(new ProcessStartInfo("mosquitto", "-p " + port) { UseShellExecute = false, RedirectStandardError = true });
      // Polls until a TCP connect succeeds, so no test starts before the broker accepts
      // connections; each refused attempt throws SocketException and is retried within Wait's 20 s
      // limit.
      Wait(() => { try { new TcpClient("127.0.0.1", port).Close(); return true; } catch (SocketException) { return false; } });
      // app1 and s1 match the APPID and APPSECRET written just below.
      cloud = new CloudStandIn(new { apps = new { app1 = new { secret = "s1", user = "shop1" } }, mqtt_host = "127.0.0.1:" + port });
      foreach (var (key, value) in new[] { ("APPID", "app1"), ("APPSECRET", "s1"), ("STORESCODE", "S01"), ("MQTT", "1") })
        BaseUtil.ini.SetValue("ESLSETTING", key, value);
      // Two weighed goods (flag_czfs 1) priced 10, whose dj_ls the message tests change.
      new Tb_ShopspBLL().AddRang(new[] { "2000001", "2000002" }.Select(b => new Tb_Shopsp { barcode = b, bm = b, mc = "苹果", dw = "千克", flag_czfs = 1, dj_ls = 10m, flag_state = 1 }).ToList());
      // Messages dated a day after this time count as newer, and those an hour before it count as
      // older.
      stored = Convert.ToDateTime(new Tb_ShopspBLL().GetList().First().rq_create);
    }

    public override void Dispose()
    {
      foreach (var key in Keys) BaseUtil.ini.SetValue("ESLSETTING", key, null);
      if (form != null)
      {
        // its reconnect loops wake every 30 s until connected or stopped
        typeof(MQTTBLL).GetField("_stop", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Bll(), true);
        // A test that already closed the form has disposed it, so Close is skipped then.
        if (!form.IsDisposed)
          form.Close();
        form.Dispose();
      }
      cloud.Dispose();
      broker.Kill();
      broker.WaitForExit();
      // mqttMsgs is static, so anything left in it would otherwise carry into the next test.
      while (QueueUtil.mqttMsgs.TryDequeue(out _)) { }
      base.Dispose();
    }

    /// <summary>
    /// Checks the condition, then pumps window messages with DoEvents and sleeps 50 ms, so the form
    /// keeps handling events while the test waits. After the limit it checks once more and fails
    /// the test if the condition still does not hold.
    /// </summary>
    private static void Wait(Func<bool> done, int seconds = 20)
    {
      var watch = Stopwatch.StartNew();
      while (!done() && watch.Elapsed.TotalSeconds < seconds)
      {
        Application.DoEvents();
        Thread.Sleep(50);
      }
      Assert.True(done());
    }

    private FrmMain Open()
    {
      form = new FrmMain();
      form.Show();
      Application.DoEvents();
      return form;
    }

    private MQTTBLL Bll() => (MQTTBLL)typeof(FrmMain).GetField("mqttBLL", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

    /// <summary>
    /// Returns null until the tool has created its client, hence the ?. in the first wait.
    /// </summary>
    private MqttClient Client() => (MqttClient)typeof(MQTTBLL).GetField("mqtt", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Bll());

    /// <summary>
    /// Single throws unless exactly one row has the barcode.
    /// </summary>
    private static decimal Price(string barcode) => new Tb_ShopspBLL().GetList(new Hashtable { { "barcode", barcode } }).Single().dj_ls;

    /// <summary>A price message as the e-label system pushes it, kept by the broker for a later subscriber</summary>
    private void Publish(string barcode, decimal price, DateTime edited)
    {
      var file = Path.GetTempFileName();
      // The price goes out as text (12.5m becomes "12.5"), and rq_edit carries the edit time that
      // decides whether the price is newer than the stored one.
      File.WriteAllText(file, JsonConvert.SerializeObject(new Dictionary<string, string>
      {
        { "action", "update_sp" }, { "barcode", barcode }, { "bm", barcode }, { "mc", "苹果" }, { "dw", "千克" }, { "dj_ls", price + "" },
        { "flag_czfs", "1" }, { "rq_edit", edited.ToString("yyyy-MM-dd HH:mm:ss") },
      }));
      // -q 1 asks for at-least-once delivery and -f sends the temp file as the payload; a non-zero
      // exit code fails the test at once.
      using (var pub = Process.Start(new ProcessStartInfo("mosquitto_pub", $"-h 127.0.0.1 -p {port} -q 1 -r -t {Topic} -f \"{file}\"") { UseShellExecute = false }))
      {
        pub.WaitForExit();
        Assert.Equal(0, pub.ExitCode);
      }
      File.Delete(file);
    }

    [Fact]
    public void PricePublishedToTheBrokerReachesTheStoreOnlyWhenNewer()
    {
      Open();
      // One day past the stored time counts as newer, so the price moves from 10 to 12.5.
      Publish("2000001", 12.5m, stored.AddDays(1));
      Wait(() => Price("2000001") == 12.5m);

      // an older price is dropped: the message after it shows it was handled
      Publish("2000001", 9m, stored.AddHours(-1));
      Publish("2000002", 7m, stored.AddDays(1));
      // Also waiting for an empty queue means no message is still pending when 2000001 is checked.
      Wait(() => Price("2000002") == 7m && QueueUtil.mqttMsgs.IsEmpty);
      // The 12.5 from the first message stands, because the 9 dated an hour before the stored time
      // was not applied.
      Assert.Equal(12.5m, Price("2000001"));
    }

    [Fact]
    public void DroppedConnectionComesBackWithMqttOnAndClosingDisconnectsForGood()
    {
      Open();
      Wait(() => Client()?.IsConnected == true);

      // another client with the tool's id takes its connection; the tool registers and takes it back
      var other = new MqttClientFactory().CreateMqttClient();
      // The id is the MD5 of the local MAC address. ConnectAsync runs on a pool thread so that
      // Wait can keep pumping the form's messages.
      var taking = Task.Run(() => other.ConnectAsync(new MqttClientTcpOptions { Server = "127.0.0.1:" + port, ClientId = EncryptUtil.Md5(SystemUtil.GetMacLocal()) }));
      // Success means the other client was pushed off in turn once the tool came back with the
      // same id.
      Wait(() => taking.IsCompleted && !other.IsConnected && Client().IsConnected);
      // The other client's connect must have succeeded, not just finished.
      Assert.Null(taking.Exception);
      // A newer price arriving after the reconnect shows the tool subscribed again.
      Publish("2000001", 12.5m, stored.AddDays(1));
      Wait(() => Price("2000001") == 12.5m);

      // with MQTT off, closing disconnects and nothing reconnects
      BaseUtil.ini.SetValue("ESLSETTING", "MQTT", "0");
      form.Close();
      Wait(() => !Client().IsConnected);
      // Two seconds leaves time for any reconnect attempt before checking that the client stays
      // down.
      Thread.Sleep(2000);
      Assert.False(Client().IsConnected);
    }
  }
}
