using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using JalriMex.AI;
using JalriMex.AI.Enums;
using Xunit;

namespace JalriMex.Tests.AI
{
  /// <summary>
  /// Recognition, learning, AI service and licence through FrmMain as its host drives it, with the
  /// AI engine stand-in, the stand-in camera and a goods store.
  /// </summary>
  [Collection("AI")]
  public class RecognitionTests : IDisposable
  {
    // as FrmMain names it (under xunit the base directory has no trailing separator)
    private static readonly string IniPath = AppDomain.CurrentDomain.BaseDirectory + "AI/Config/Setting.ini";
    private static readonly Color Red = Color.FromArgb(255, 0, 0), Green = Color.FromArgb(0, 255, 0), Blue = Color.FromArgb(0, 0, 255);
    private readonly AiEngine engine = new AiEngine();
    private readonly BlockingCollection<BaseResult> results = new BlockingCollection<BaseResult>();
    private ScaleLine scale;
    private FrmMain ai;
    private string store;

    public void Dispose()
    {
      ai?.Dispose();
      scale?.Dispose();
      engine.Dispose();
      if (store != null)
      {
        File.Delete(store);
      }
    }

    /// <summary>A fresh ini with these lines (the first of a key counts), pointing at the engine and a store of
    /// these goods, then FrmMain as the host starts it.</summary>
    private void Start(string[] goods, params string[] lines)
    {
      store = AiEngine.Goods(goods);
      Directory.CreateDirectory(Path.GetDirectoryName(IniPath));
      File.WriteAllText(IniPath, "[AI]\r\n" + string.Join("\r\n", lines.Concat(new[] { "enable_identify=1", "auto_identify=0", "ai_host=" + engine.Host, "db_path=" + store })) + "\r\n");
      Global._VideoCaptureDevice = null;//a new process's camera
      ai = new FrmMain();
      var handle = ai.Handle;
      ai.AIReceived += br => results.Add(br);
      ai.LoadParameters();
    }

    /// <summary>The next AIReceived, pumping the host's messages meanwhile.</summary>
    private BaseResult Next()
    {
      var end = DateTime.Now.AddSeconds(10);
      BaseResult br;
      while (!results.TryTake(out br, 10))
      {
        Application.DoEvents();
        Assert.True(DateTime.Now < end, "no AIReceived");
      }
      return br;
    }

    private static string Names(BaseResult br)
    {
      Assert.True(br.Success, string.Join(",", br.Message));
      return string.Join(" ", ((AIResult)br.Data).items.Select(t => t.name));
    }

    /// <summary>Runs the action on the first dialog of that type that shows.</summary>
    private static void OnDialog<T>(Action<T> action) where T : Form
    {
      EventHandler idle = null;
      idle = (s, e) =>
      {
        var form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
        if (form != null)
        {
          Application.Idle -= idle;
          action(form);
        }
      };
      Application.Idle += idle;
    }

    private static string Text(Form form, string name) => form.Controls.Find(name, true)[0].Text;

    /// <summary>Learns the picture as the goods in the learning dialog.</summary>
    private void Learn(string name, params (Color, int)[] bands)
    {
      AiEngine.Picture(bands);
      string state = null;
      OnDialog<FrmReinforce>(f =>
      {
        ((Button)f.Controls.Find("study", true)[0]).PerformClick();
        state = Text(f, "state");
        f.Close();
      });
      Assert.True(ai.Recognize(name).Success);
      Assert.Equal("已学习1次", state);
    }

    [Fact]
    public void GoodsBeforeTheCameraAreRecognisedAsyncSyncAndAgain()
    {
      scale = new ScaleLine();
      Start(new[] { "苹果", "青菜", "西瓜" }, "dzc_port=" + scale.Port);
      Learn("苹果", (Red, 100));
      Learn("青菜", (Green, 100));

      // no weight: the code's message and no recognition
      AiEngine.Picture((Red, 100));
      string message = null;
      OnDialog<Messages>(f =>
      {
        message = f.Controls.OfType<Label>().First().Text;
        f.Close();
      });
      ai.Identify_Click(IdentifyType.Start);
      Assert.Equal("无重量不识别", message);
      OnDialog<Messages>(f => f.Close());
      var failed = ai.Identify_Click(IdentifyType.Start, 0);
      Assert.False(failed.Success);
      Assert.Contains("无重量不识别", failed.Message);
      for (var end = DateTime.Now.AddSeconds(3); DateTime.Now < end; System.Threading.Thread.Sleep(10))
      {
        Application.DoEvents();
      }
      Assert.Empty(results);

      scale.Send("\x01\x02S001.00031\x03\x04\r\n");
      for (var i = 0; i < 100 && ai._Weight == 0; i++)
      {
        Application.DoEvents();
        System.Threading.Thread.Sleep(20);
      }
      ai.Identify_Click(IdentifyType.Start);
      var br = Next();
      Assert.Equal("苹果", Names(br));
      Assert.True(((AIResult)br.Data).items[0].sim > 0.9M);

      AiEngine.Picture((Green, 100));
      Assert.Equal("青菜", Names(ai.Identify_Click(IdentifyType.Start, 1)));
      Next();

      AiEngine.Picture((Red, 100));
      ai.Identify();
      Assert.Equal("苹果", Names(Next()));

      // nothing learned looks like it: no goods
      AiEngine.Picture((Blue, 100));
      ai.Identify_Click(IdentifyType.Start);
      Assert.Equal("", Names(Next()));
    }

    [Fact]
    public void RecognitionStartsAsTheWeightRisesAndAgainWhenItSettles()
    {
      scale = new ScaleLine();
      Start(new[] { "苹果" }, "auto_identify=1", "identify_qz=1", "dzc_port=" + scale.Port);
      Learn("苹果", (Red, 100));

      scale.Send("\x01\x02U000.50031\x03\x04\r\n");
      Assert.Equal("苹果", Names(Next()));
      scale.Send("\x01\x02S000.50031\x03\x04\r\n");
      Assert.Equal("苹果", Names(Next()));
    }

    [Fact]
    public void ConfidenceThresholdDifferenceAndLimitsFilterTheRanking()
    {
      Start(new[] { "苹果", "番茄", "柿子" }, "ai_sim=0.8", "ai_sim_qz=0.5", "ai_sim_diff=0.15", "identify_qz=1", "ai_qz_limit=3");
      Learn("苹果", (Red, 100));
      Learn("番茄", (Red, 90), (Green, 10));
      Learn("柿子", (Red, 70), (Green, 30));

      // similar to 1.0, 0.9, 0.7: the one more than the difference below the best is dropped
      AiEngine.Picture((Red, 100));
      Assert.Equal("苹果 番茄", Names(ai.Identify_Click(IdentifyType.Start, 3)));
      // all three at 0.6: over the start threshold, under the threshold of the others
      AiEngine.Picture((Red, 60), (Blue, 40));
      Assert.Equal(3, Names(ai.Identify_Click(IdentifyType.Start, 3)).Split(' ').Length);
      Assert.Equal("", Names(ai.Identify_Click(IdentifyType.Again, 3)));
      // the count asked for limits a start recognition
      AiEngine.Picture((Red, 100));
      Assert.Equal("苹果", Names(ai.Identify_Click(IdentifyType.Start, 1)));

      // a difference of 0 keeps every one over the threshold
      new JalriMex.CcTool.Utility.IniUtil(IniPath).SetValue("AI", "ai_sim_diff", "0");
      ai.LoadParameters();
      Assert.Equal("苹果 番茄 柿子", Names(ai.Identify_Click(IdentifyType.Start, 3)));
    }

    [Fact]
    public void SalesLearnNewGoodsReinforceSuggestedOnesAndSkipNotStudyGoods()
    {
      Start(new[] { "苹果", "西瓜" });
      AiEngine.Sql(store, "insert into notstudyshopspai (id) values ('2')");
      ai.LoadParameters();
      AiEngine.Picture((Red, 100));

      // not recognised: learnt as new goods; the sale is kept
      var model = (AIResult)ai.Identify_Click(IdentifyType.Start, 3).Data;
      Assert.Empty(model.items);
      model.sales_name = "苹果";
      ai.AddOrUpdate(model);
      Assert.Equal(new[] { "苹果 add" }, engine.Samples());
      Assert.Equal(1L, AiEngine.Sql(store, "select count(0) from saleshopspai where id = '1'"));

      // recognised and sold: reinforced, its picture kept
      model = (AIResult)ai.Identify_Click(IdentifyType.Start, 3).Data;
      Assert.Equal("苹果", model.items.Single().name);
      model.sales_name = "苹果";
      ai.AddOrUpdate(model);
      Assert.Equal(new[] { "苹果 add", "苹果 reinforce" }, engine.Samples());

      // goods marked not to learn: neither learnt by a sale nor shown when the engine knows them
      model.sales_name = "西瓜";
      ai.AddOrUpdate(model);
      Assert.Equal(2, engine.Samples().Count);
      Learn("西瓜", (Red, 100));
      Assert.Equal("苹果", Names(ai.Identify_Click(IdentifyType.Start, 3)));

      // the picture kept at the sale is offered for the goods' picture
      OnDialog<FrmPictures>(f => ((Button)f.Controls.OfType<FlowLayoutPanel>().Single().Controls[0]).PerformClick());
      var file = (string)ai.UpdatePicture("苹果").Data;
      Assert.Equal(Path.Combine(Global.AIPictureDirectory, "苹果"), Path.GetDirectoryName(file));
      Assert.True(File.Exists(file));
    }

    [Fact]
    public void DeleteForgetsTheGoodsSamples()
    {
      Start(new[] { "苹果", "青菜" });
      Learn("苹果", (Red, 100));
      Learn("青菜", (Green, 100));

      ai.Delete("苹果");
      for (var i = 0; i < 250 && engine.Samples().Count > 1; i++)
      {
        Application.DoEvents();
        System.Threading.Thread.Sleep(20);
      }
      Assert.Equal(new[] { "青菜 add" }, engine.Samples());
      Assert.True(ai.DeleteItem("青菜").Success);
      Assert.Empty(engine.Samples());
    }

    [Fact]
    public void AiServiceWarmsUpDropsGoodsNotSoldForLongAndReportsTheEngine()
    {
      Environment.SetEnvironmentVariable("WINDOWS_SERVICES", "Apache2.4");
      Start(new[] { "苹果", "青菜" });
      Learn("苹果", (Red, 100));
      Learn("青菜", (Green, 100));
      AiEngine.Sql(store, "insert into saleshopspai (id, rq_sale) values ('1', @p0), ('2', @p1)",
        DateTime.Now.AddDays(-31).ToString("yyyy-MM-dd HH:mm:ss"), DateTime.Now.AddDays(-29).ToString("yyyy-MM-dd HH:mm:ss"));

      ai.RunAiService();
      Assert.True(Next().Success);
      Assert.Equal(new[] { "青菜 add" }, engine.Samples());
      Assert.True(ai.CheckAiService().Success);
      Assert.False(ai.EnableAI());

      engine.Dispose();
      Assert.False(ai.CheckAiService().Success);
    }

    [Fact]
    public void LicenceCentreRefusesRegistrationAndActivation()
    {
      Start(new string[0]);

      var br = ai.CheckRegister("");
      Assert.False(br.Success);
      Assert.Contains("序列号不存在", br.Message);
      br = ai.CheckRegister("ABCD-1234");
      Assert.False(br.Success);
      Assert.Contains("授权码无效，激活失败", br.Message);
    }

    [Fact]
    public void SetAbilityOnTheChannelWritesTheParameters()
    {
      var listener = new TcpListener(IPAddress.Loopback, 0);
      listener.Start();
      var port = ((IPEndPoint)listener.LocalEndpoint).Port;
      listener.Stop();
      Start(new string[0], "listen_host=127.0.0.1:" + port);

      string answer = null;
      for (var i = 0; i < 50 && answer == null; i++)
      {
        try
        {
          answer = new WebClient().UploadString($"http://127.0.0.1:{port}/",
            "{\"method\":\"SetAbility\",\"order_id\":\"7\",\"param\":{\"ai\":{\"comm\":{\"ai_sim\":0.85,\"ai_qz_limit\":4}}}}");
        }
        catch (WebException)
        {
          System.Threading.Thread.Sleep(100);
        }
      }

      Assert.Contains("\"code\":0", answer);
      var ini = new JalriMex.CcTool.Utility.IniUtil(IniPath);
      Assert.Equal("0.85", ini.GetValue("AI", "ai_sim"));
      Assert.Equal("4", ini.GetValue("AI", "ai_qz_limit"));
    }
  }
}
