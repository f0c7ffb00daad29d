/*
 * Runs FrmMain in the order its host does: write a fresh Setting.ini, create the form, create its
 * handle, hook SerialPortReceived, then call LoadParameters. Each reading from the serial scale
 * line arrives through that event into a blocking queue. Weigh sends one frame and waits for the
 * reading it produces. Ini reads the file back, so tests can check the defaults FrmMain fills in
 * and the values its settings dialog saves. Dispose closes the scale line and the form after each
 * test.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Windows.Forms;
using JalriMex.AI;
using JalriMex.CcTool.Utility;
using Xunit;

namespace JalriMex.Tests.AI
{
  /// <summary>
  /// FrmMain driven as its host drives it (see 001_JalriMexAI/example), with the scale at the far
  /// end of a socat serial line. FrmMain keeps its settings in statics, so these run one at a time.
  /// </summary>
  [Collection("AI")]
  public class FrmMainTests : IDisposable
  {
    /// <summary>
    /// These two characters open each frame of the default scale format used here, ahead of the
    /// status letter (S, U or F) and the weight digits.
    /// </summary>
    private const string SOH = "\x01\x02";
    // as FrmMain names it (under xunit the base directory has no trailing separator)
    private static readonly string IniPath = AppDomain.CurrentDomain.BaseDirectory + "AI/Config/Setting.ini";
    private readonly ScaleLine scale = new ScaleLine();
    /// <summary>
    /// The event handler adds each reading here, so a test can wait for it with a timeout.
    /// </summary>
    private readonly BlockingCollection<(bool stable, decimal weight, string units, string ol)> weights =
      new BlockingCollection<(bool, decimal, string, string)>();
    private FrmMain ai;

    public void Dispose()
    {
      scale.Dispose();
      ai?.Dispose();
    }

    /// <summary>A fresh ini holding only the given lines, then FrmMain as the host starts it.</summary>
    private void Start(params string[] lines)
    {
      Directory.CreateDirectory(Path.GetDirectoryName(IniPath));
      File.WriteAllText(IniPath, "[AI]\r\n" + string.Join("\r\n", lines) + "\r\n");
      ai = new FrmMain();
      // Reading Handle creates the window handle before the event is hooked and the settings are
      // loaded.
      var handle = ai.Handle;
      // Hooked before LoadParameters, which opens the port, so the first reading is not missed.
      ai.SerialPortReceived += (stable, weight, units, ol) => weights.Add((stable, weight, units, ol));
      ai.LoadParameters();
    }

    private (bool stable, decimal weight, string units, string ol) Weigh(string frame)
    {
      scale.Send(frame);
      // Waits up to five seconds; a missing reading fails the test and names the frame that was
      // sent.
      Assert.True(weights.TryTake(out var w, 5000), "no weight for " + frame);
      return w;
    }

    /// <summary>
    /// Reads the key from the section FrmMain uses, after FrmMain has written its defaults there.
    /// </summary>
    private static string Ini(string key) => new IniUtil(IniPath).GetValue(JalriMex.AI.Global.IniKey, key);

    [Fact]
    public void FreshSettingsGetDefaultsAndThePortNamedThereIsOpened()
    {
      Start("enable_identify=1", "dzc_port=" + scale.Port, "ai_sim=0.9");

      Assert.Equal("2", Ini("ai_qz_limit"));
      Assert.Equal("3", Ini("ai_wz_limit"));
      Assert.Equal("0.03", Ini("ai_sim_diff"));
      Assert.Equal("0.65", Ini("ai_sim_qz"));
      Assert.Equal("0.009", Ini("identify_qz_weight"));
      Assert.Equal("3", Ini("zl_digit"));
      Assert.Equal("0.008", Ini("return_zero"));
      Assert.Equal("1", Ini("auto_identify"));
      Assert.Equal("1", Ini("identify_qz"));
      Assert.False(string.IsNullOrEmpty(Ini("ai_version")));
      Assert.Equal("0.9", Ini("ai_sim"));
      Assert.Equal(scale.Port, Ini("dzc_port"));
      // "S000.00531" is a stable frame with weight digits 000.005, so the reading is 0.005 kg.
      Assert.Equal(0.005M, Weigh(SOH + "S000.00531\x03\x04\r\n").weight);
    }

    [Fact]
    public void WithoutASettingTheComponentIsOffAndOpensNoPort()
    {
      Start("dzc_port=" + scale.Port);

      Assert.Equal("0", Ini("enable_identify"));
      scale.Send(SOH + "S001.00031\x03\x04\r\n");
      // Without enable_identify no port is opened, so nothing comes within a second.
      Assert.False(weights.TryTake(out _, 1000));
    }

    [Fact]
    public void TianWoFramesGiveWeightStabilityAndOverRange()
    {
      Start("enable_identify=1", "auto_identify=0", "dzc_port=" + scale.Port);

      Assert.Equal((true, 1.235M, "千克", ""), Weigh(SOH + "S001.23531\x03\x04\r\n"));
      Assert.Equal((false, 2.5M, "千克", ""), Weigh(SOH + "U002.50031\x03\x04\r\n"));
      // over range: no weight, flagged until the scale is back at a stable zero
      Assert.Equal((false, 0M, "千克", "超重"), Weigh(SOH + "F999.99931\x03\x04\r\n"));
      Assert.Equal((false, 1M, "千克", "超重"), Weigh(SOH + "U001.00031\x03\x04\r\n"));
      Assert.Equal((true, 0M, "千克", ""), Weigh(SOH + "S000.00031\x03\x04\r\n"));
      // a frame cut apart by noise on the line is put together with the next data
      var frame = SOH + "S003.00031\x03\x04\r\n";
      // The frame has 16 characters, and its first 14 stop just before \r\n. Together with the
      // leading noise, this gives no reading until the rest arrives; the next reading is then the
      // rejoined 3 kg frame.
      scale.Send("xx" + frame.Substring(0, 14));
      Assert.False(weights.TryTake(out _, 500));
      Assert.Equal(3M, Weigh(frame.Substring(14) + SOH + "S004.00031\x03\x04\r\n").weight);
    }

    [Fact]
    public void CasFramesGiveGramsAsKilogramsStabilityAndDropTenfoldJumps()
    {
      Start("enable_identify=1", "auto_identify=0", "dzc_pp=CAS", "dzc_port=" + scale.Port);

      // CAS weights are grams: 00123 is 123 g, reported as 0.123 kg.
      Assert.Equal((true, 0.123M, "千克", ""), Weigh("S00123\r\n"));
      Assert.Equal((false, 0.2M, "千克", ""), Weigh("U00200\r\n"));
      Weigh("S00500\r\n");
      // ten times the last weight is taken as an unstable misread
      Assert.Equal((false, 0M, "千克", ""), Weigh("S05000\r\n"));
    }

    [Fact]
    public void UnitsConvertToJinAndNotZeroedIsFlagged()
    {
      Start("enable_identify=1", "auto_identify=0", "conver_units=1", "unit=1", "weigh_to_zero=1", "dzc_port=" + scale.Port);

      // With conver_units=1 and unit=1, 1.235 kg is reported as 2.47 in 500 g units.
      Assert.Equal((true, 2.47M, "500g", ""), Weigh(SOH + "S001.23531\x03\x04\r\n"));
      Weigh(SOH + "S-00.02031\x03\x04\r\n");
      // A stable reading below zero came first, so with weigh_to_zero=1 the next weight is flagged
      // as not zeroed.
      Assert.Equal("未归零", Weigh(SOH + "S000.50031\x03\x04\r\n").ol);
    }

    [Fact]
    public void TareSendsTheTareCommandToTheScale()
    {
      Start("enable_identify=1", "auto_identify=0", "dzc_port=" + scale.Port);

      ai.Tare();

      // Reads the five characters the tare command writes to the scale.
      Assert.Equal("<TK>\t", scale.Receive(5));
    }

    [Fact]
    public void SettingsSavedInTheDialogAreLoadedAgain()
    {
      Start("enable_identify=1", "auto_identify=0", "dzc_port=" + scale.Port);
      var form = ai.Setting();
      // Setting hands back the same dialog on each call.
      Assert.Same(form, ai.Setting());
      form.Show();
      Application.DoEvents();
      Assert.Equal(scale.Port, form.Controls.Find("dzc_port", true)[0].Text);
      Assert.Equal("3", form.Controls.Find("zl_digit", true)[0].Text);

      form.Controls.Find("conver_units", true)[0].Text = "1";
      form.Controls.Find("unit", true)[0].Text = "2";
      // The zl_digit field is cleared, yet the file still holds 3 after saving.
      form.Controls.Find("zl_digit", true)[0].Text = "";
      ((Button)form.Controls.Find("save", true)[0]).PerformClick();
      form.Hide();

      Assert.Equal("1", Ini("conver_units"));
      Assert.Equal("3", Ini("zl_digit"));
      // unit=2 changes only the unit name; 1.5 kg stays 1.5.
      Assert.Equal((true, 1.5M, "公斤", ""), Weigh(SOH + "S001.50031\x03\x04\r\n"));
    }
  }
}
