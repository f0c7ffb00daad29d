/*
 * A borderless pad that collects mouse strokes. When 800 ms pass after a stroke ends, it hands all
 * strokes to Handwriting.Recognize and inserts the text into TextBox. Finished strokes are kept as
 * point arrays in strokes, while the stroke being drawn grows in stroke. Each pen-down stops the
 * timer, so recognition waits until writing pauses.
 */
using JalriMex.AI.Stubs;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace JalriMex.AI
{
    /// <summary>
    /// 手写输入：在手写板上用鼠标写字，停笔片刻后识别，结果写入 TextBox 的光标处；不抢输入框的焦点
    /// </summary>
    public class FrmHandwritten : Form
    {
        /// <summary>写入的输入框</summary>
        public TextBox TextBox { get; set; }

        private readonly List<Point[]> strokes = new List<Point[]>();//已写的笔画
        private List<Point> stroke;//正在写的笔画
        private readonly Timer timer = new Timer { Interval = 800 };//停笔后识别
        /// <summary>
        /// Mouse position inside the title bar when dragging began.
        /// </summary>
        private Point drag;

        /// <param name="move">可拖动标题栏移动窗口</param>
        public FrmHandwritten(bool move)
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            var title = new Label { Text = "手写", Dock = DockStyle.Top, Height = 24, BackColor = Color.SteelBlue, ForeColor = Color.White, TextAlign = ContentAlignment.MiddleCenter };
            var pad = new Panel { Name = "pad", Dock = DockStyle.Fill, BackColor = Color.White };
            if (move)
            {
                title.MouseDown += (s, e) => drag = e.Location;
                title.MouseMove += (s, e) =>
                {
                    if (e.Button == MouseButtons.Left)
                    {
                        // The window moves by the cursor's offset from the press point: pressed at
                        // (10,5) and dragged to (30,8), it moves 20 right and 3 down.
                        Location += (Size)e.Location - (Size)drag;
                    }
                };
            }
            pad.MouseDown += (s, e) =>
            {
                timer.Stop();
                stroke = new List<Point> { e.Location };
            };
            pad.MouseMove += (s, e) =>
            {
                if (stroke != null)
                {
                    stroke.Add(e.Location);
                    pad.Invalidate();
                }
            };
            pad.MouseUp += (s, e) =>
            {
                if (stroke != null)
                {
                    strokes.Add(stroke.ToArray());
                    stroke = null;
                    timer.Start();
                }
            };
            pad.Paint += (s, e) =>
            {
                // The stroke in progress is drawn from a copy, so the finished strokes list stays
                // unchanged.
                foreach (var line in stroke == null ? strokes : new List<Point[]>(strokes) { stroke.ToArray() })
                {
                    // DrawLines needs at least two points, so a single click is not drawn.
                    if (line.Length > 1)
                    {
                        e.Graphics.DrawLines(Pens.Black, line);
                    }
                }
            };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                string text = Handwriting.Recognize(strokes);
                if (text != "")
                {
                    // SelectedText inserts at the caret and replaces any selection; TextBox must
                    // be set before any text is recognized.
                    TextBox.SelectedText = text;
                }
                // Strokes are cleared even when nothing was recognized, so each pause starts a new
                // input.
                strokes.Clear();
                pad.Invalidate();
            };
            Controls.Add(pad);
            Controls.Add(title);
            Disposed += (s, e) => timer.Dispose();
        }

        protected override bool ShowWithoutActivation => true;

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= 0x08000000;//WS_EX_NOACTIVATE：点手写板时输入框不失焦点
                return cp;
            }
        }
    }
}
