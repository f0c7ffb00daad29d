/*
 * Drives FrmMain's speech and handwriting input against a plain host form holding two text boxes,
 * with box focused first so that typed text lands there. Each test calls FrmMain, finds the window
 * it opens among Application.OpenForms and checks its bounds. It then pumps messages with Until
 * until the expected box text or CallbackReceived value appears. Handwriting strokes reach the pad
 * by calling its protected mouse handlers through reflection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using JalriMex.AI;
using Xunit;

namespace JalriMex.Tests.AI
{
  /// <summary>
  /// Speech and handwriting input as the host calls them (see 001_JalriMexAI/example): into a box of
  /// the host's window, with the microphone, speech and handwriting engines of stubs/ behind them.
  /// </summary>
  [Collection("AI")]
  public class InputTests : IDisposable
  {
    private readonly FrmMain ai = new FrmMain();
    private readonly Form host = new Form();
    private readonly TextBox box = new TextBox { Dock = DockStyle.Top };
    private readonly TextBox other = new TextBox { Dock = DockStyle.Top };
    private readonly List<object> callbacks = new List<object>();
    private readonly string speaker = Path.GetTempFileName();

    public InputTests()
    {
      var handle = ai.Handle;
      ai.CallbackReceived += obj => callbacks.Add(obj);
      host.Controls.Add(box);
      host.Controls.Add(other);
      host.Show();
      box.Focus();
    }

    public void Dispose()
    {
      // Clearing SPEECH_TEXT leaves no recording device for the next test, because the speech stub
      // counts one only while that file exists.
      Environment.SetEnvironmentVariable("SPEECH_TEXT", null);
      File.Delete(speaker);
      host.Dispose();
      ai.Dispose();
    }

    private static void Until(Func<bool> done)
    {
      // Pumps messages for up to five seconds, then asserts once more, so a timeout fails the
      // test.
      for (var end = DateTime.Now.AddSeconds(5); !done() && DateTime.Now < end;)
      {
        Application.DoEvents();
      }
      Assert.True(done());
    }

    /// <summary>
    /// Calls Control's protected OnMouseDown, OnMouseMove or OnMouseUp directly, so the pad's
    /// handlers run without real pointer input.
    /// </summary>
    private static void Mouse(Control c, string what, int x, int y) =>
      typeof(Control).GetMethod("OnMouse" + what, BindingFlags.Instance | BindingFlags.NonPublic)
        .Invoke(c, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });

    private static void Stroke(Control pad, Point from, Point to)
    {
      Mouse(pad, "Down", from.X, from.Y);
      Mouse(pad, "Move", (from.X + to.X) / 2, (from.Y + to.Y) / 2);
      Mouse(pad, "Move", to.X, to.Y);
      Mouse(pad, "Up", to.X, to.Y);
    }

    [Fact]
    public void SpeechIsTypedIntoTheBoxAndReportedOnClose()
    {
      var br = ai.SpeechToText(10, 20, 300, 100, box);
      Assert.False(br.Success);
      Assert.Equal(new[] { "未检测到录音设备" }, br.Message);
      Assert.Empty(Application.OpenForms.OfType<FrmWave>());

      // The speech stub trims the file's text, so the trailing newline never reaches the box.
      File.WriteAllText(speaker, "苹果\n");
      Environment.SetEnvironmentVariable("SPEECH_TEXT", speaker);
      box.Text = "梨";
      Assert.True(ai.SpeechToText(10, 20, 300, 100, box).Success);
      Assert.Equal(new Rectangle(10, 20, 300, 100), Application.OpenForms.OfType<FrmWave>().Single().Bounds);

      Until(() => callbacks.Contains(1));
      Until(() => box.Text == "苹果");
    }

    [Fact]
    public void HandwritingIsWrittenAtTheCaretAndClosesWithTheBoxFocus()
    {
      box.Text = "12";
      box.Select(1, 0);
      Assert.True(ai.Handwritten(10, 20, 300, 200, box).Success);
      var panel = Application.OpenForms.OfType<FrmHandwritten>().Single();
      Assert.Equal(new Rectangle(10, 20, 300, 200), panel.Bounds);
      var pad = panel.Controls.Find("pad", true).Single();

      // A 180-wide, 10-high stroke counts as horizontal and a 10-wide, 140-high one as vertical;
      // one of each gives 十, inserted at the caret between 1 and 2.
      Stroke(pad, new Point(20, 60), new Point(200, 70));
      Stroke(pad, new Point(110, 10), new Point(100, 150));
      Until(() => box.Text == "1十2");
      Assert.Empty(callbacks);

      other.Focus();
      Until(() => callbacks.Contains(2));
      Assert.Empty(Application.OpenForms.OfType<FrmHandwritten>());
    }
  }
}
