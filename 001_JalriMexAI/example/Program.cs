/*
 * Sample host that drives FrmMain from a window of buttons. Each button calls one public FrmMain
 * method. Results, weight readings and callbacks go both to the console and to a log box. The top
 * text box supplies the names and text the calls use, and it also receives voice and handwriting
 * input. The constructor creates FrmMain's handle and loads its parameters before the window is
 * shown, and it disposes FrmMain when the host closes.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using JalriMex.AI.Enums;

namespace JalriMex.AI.Example
{
    /// <summary>
    /// 宿主示例：创建 FrmMain 及其句柄，订阅其事件并打印，加载参数，按钮调用其公开方法
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new FrmHost());
        }
    }

    internal class FrmHost : Form
    {
        private readonly FrmMain ai = new FrmMain();
        private readonly TextBox log = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
        private readonly TextBox input = new TextBox { Dock = DockStyle.Top };//商品名称，语音、手写输入
        private AIResult last;//最近的识别结果

        public FrmHost()
        {
            Text = "JalriMex.AI 示例";
            ClientSize = new Size(760, 480);
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            Add(buttons, "识别", () => ai.Identify());
            Add(buttons, "同步识别", () => Print(ai.Identify_Click(IdentifyType.Start, 0)));
            Add(buttons, "去皮", () => ai.Tare());
            Add(buttons, "销售学习", () =>
            {
                // The typed name becomes the sales_name of the last reported result, so the
                // product learned is whatever the user typed, not the recognized name.
                if (last != null)
                {
                    last.sales_name = input.Text;
                }
                ai.AddOrUpdate(last);
            });
            Add(buttons, "AI学习", () => Print(ai.Recognize(input.Text)));
            Add(buttons, "更新图片", () => Print(ai.UpdatePicture(input.Text)));
            Add(buttons, "删除", () => ai.Delete(input.Text));
            Add(buttons, "设置", () => ai.Setting().ShowDialog(this));
            Add(buttons, "AI服务", () =>
            {
                Write("EnableAI " + ai.EnableAI());
                ai.RunAiService();
                Print(ai.CheckAiService());
            });
            Add(buttons, "注册", () => Print(ai.CheckRegister(input.Text)));
            // Left and Bottom are the host's screen coordinates, so the voice box sits 20 px in
            // from the host's left edge and 220 px above its bottom; the handwriting box uses 320
            // for its taller height.
            Add(buttons, "语音", () => Print(ai.SpeechToText(Left + 20, Bottom - 220, 400, 180, input)));
            Add(buttons, "手写", () => Print(ai.Handwritten(Left + 20, Bottom - 320, 400, 280, input)));
            Controls.Add(log);
            Controls.Add(input);
            Controls.Add(buttons);

            ai.SerialPortReceived += (stable, weight, units, ol) => Write($"重量 {weight} {units} 稳定:{stable} {ol}");
            ai.AIReceived += br =>
            {
                // A report whose Data is not an AIResult keeps the previous result instead of
                // clearing it.
                last = br.Data as AIResult ?? last;
                Print(br);
            };
            ai.CallbackReceived += obj => Write("回调 " + obj);
            // Reading Handle creates FrmMain's window handle even though that form is never shown;
            // the value itself is not used.
            var handle = ai.Handle;
            ai.LoadParameters();
            FormClosed += (s, e) => ai.Dispose();
        }

        private static void Add(FlowLayoutPanel panel, string text, Action action)
        {
            var button = new Button { Text = text, AutoSize = true };
            button.Click += (s, e) => action();
            panel.Controls.Add(button);
        }

        private void Print(BaseResult br)
        {
            // items is null when Data is not an AIResult, and the join then falls back to an empty
            // array.
            var items = (br.Data as AIResult)?.items.Select(t => $"{t.name}({t.sim})");
            Write($"{(br.Success ? "成功" : "失败")} {string.Join(" ", br.Message)} {string.Join("、", items ?? new string[0])}");
        }

        private void Write(string text)
        {
            Console.WriteLine(text);
            // BeginInvoke queues the append on the UI thread, so Write may be called from any
            // thread; before the host's handle exists the text goes only to the console.
            if (IsHandleCreated)
            {
                BeginInvoke(new Action(() => log.AppendText(text + Environment.NewLine)));
            }
        }
    }
}
