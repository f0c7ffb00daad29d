using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.Linq;

namespace Utility
{
    /// <summary>
    /// 小票排版：收集各行内容，按纸宽排版后画到图片或打印页上（单位：磅，1/72 英寸）
    /// </summary>
    public abstract class PaperPrinter : IPrinter
    {
        /// <summary>
        /// 打印机的点密度（点/英寸），图片按此输出
        /// </summary>
        public const float Dpi = 203f;

        /// <summary>
        /// A cell holds text, a dashed line or an image; Render checks Line first, then Image, then
        /// Text.
        /// </summary>
        protected class Cell
        {
            public string Text;
            public float Size;
            public StringAlignment Align;
            /// <summary>
            /// Width and Offset are fractions of the printable width.
            /// </summary>
            public float Width = 1f;
            public float Offset;
            public bool Bold;
            public bool Padding = true;
            public string Family;
            public FontStyle Style;
            public bool Line;
            public Image Image;
            public int W;
            public int H;
        }

        /// <summary>
        /// Each inner list is one printed row; cells in a row share its vertical space and may
        /// overlap.
        /// </summary>
        protected readonly List<List<Cell>> rows = new List<List<Cell>>();
        protected readonly PaperWidth width;
        protected readonly string fontFamily;

        /// <summary>
        /// Mono 的打印页把以磅计的字号放大了 96/72 倍，这里缩回
        /// </summary>
        private static readonly float printFontScale = Type.GetType("Mono.Runtime") != null ? 72f / 96 : 1f;

        /// <summary>
        /// Guards the shared measuring Graphics, which GDI+ does not allow several threads to use
        /// at once.
        /// </summary>
        private static readonly object locker = new object();
        private static Graphics measure;

        protected PaperPrinter(PaperWidth width, string fontFamily)
        {
            this.width = width;
            // The default family is resolved once; a per-cell family is resolved again in
            // PrintText.
            this.fontFamily = Family(fontFamily);
        }

        /// <summary>
        /// 可打印宽度（毫米）
        /// </summary>
        protected float PrintableMm
        {
            // 48, 64 and 72 mm printable for 58, 76 and 80 mm paper.
            get { return width == PaperWidth._58 ? 48f : (width == PaperWidth._76 ? 64f : 72f); }
        }

        public void NewRow()
        {
            rows.Add(new List<Cell>());
        }

        private List<Cell> Row
        {
            get
            {
                // Cells added before any NewRow go into an implicit first row.
                if (rows.Count == 0)
                {
                    NewRow();
                }
                return rows[rows.Count - 1];
            }
        }

        public void PrintText(string text, float fontSize, StringAlignment alignment = StringAlignment.Near, float width = 1f, float offset = 0f, bool bold = false,
            bool padding = true, string fontFamily = "", FontStyle fontStyle = FontStyle.Regular, bool isShow = true)
        {
            if (!isShow)
            {
                return;
            }
            Row.Add(new Cell
            {
                Text = text ?? "", Size = fontSize > 0 ? fontSize : 9, Align = alignment, Width = width, Offset = offset, Bold = bold, Padding = padding,
                Family = string.IsNullOrEmpty(fontFamily) ? this.fontFamily : Family(fontFamily), Style = fontStyle
            });
        }

        public void PrintLine(float fontSize = 9)
        {
            Row.Add(new Cell { Line = true, Size = fontSize });
        }

        public void PrintImage(Image image, StringAlignment alignment, int width, int height)
        {
            // When width or height is at or below zero, the image's own pixel size is used, so
            // image is read here.
            Row.Add(new Cell { Image = image, Align = alignment, W = width > 0 ? width : image.Width, H = height > 0 ? height : image.Height });
        }

        public abstract void Finish(string param = "");

        public void FinishImage(string name)
        {
            float mm = PrintableMm;
            // A first pass with no Graphics only measures the height, so the bitmap can be sized.
            float height = Render(null, false, 0, mm * 72 / 25.4f);
            // e.g. 48 mm gives 383 px wide; a 100 pt layout plus 9 pt of padding gives 307 px
            // high.
            using (var bmp = new Bitmap((int)(mm / 25.4f * Dpi), (int)((height + 9) * Dpi / 72)))
            {
                bmp.SetResolution(Dpi, Dpi);
                using (var g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.White);
                    g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                    // Scaled by 203/72 so layout in points lands on 203 dpi pixels; pixel-unit
                    // fonts then come out at their size in points.
                    g.ScaleTransform(Dpi / 72, Dpi / 72);
                    Render(g, false, 0, mm * 72 / 25.4f);
                }
                // Saved beside the executable, replacing any existing file with that name.
                bmp.Save(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name + ".png"), ImageFormat.Png);
            }
        }

        /// <summary>
        /// 画出各行（g 为空时只计算），返回总高度（磅）。
        /// print：打印页（字号以磅计）；否则为图片（已按点密度缩放，字号以像素计）
        /// </summary>
        protected float Render(Graphics g, bool print, float left, float paper)
        {
            float y = 0;
            foreach (var row in rows)
            {
                // An empty row takes the height of one size-9 line, 12.15 pt.
                float h = row.Count == 0 ? LineHeight(9) : 0;
                foreach (var cell in row)
                {
                    if (cell.Line)
                    {
                        if (g != null)
                        {
                            using (var pen = new Pen(Color.Black, 0.8f) { DashStyle = DashStyle.Dash })
                            {
                                // Drawn through the vertical middle of its line height.
                                g.DrawLine(pen, left, y + LineHeight(cell.Size) / 2, left + paper, y + LineHeight(cell.Size) / 2);
                            }
                        }
                        h = Math.Max(h, LineHeight(cell.Size));
                    }
                    else if (cell.Image != null)
                    {
                        // Image width in points is capped at the paper width, and the height is
                        // scaled by the same factor to keep the aspect ratio.
                        float w = Math.Min(cell.W * 72 / Dpi, paper), ih = cell.H * 72 / Dpi * w / (cell.W * 72 / Dpi);
                        float x = left + (cell.Align == StringAlignment.Near ? 0 : (cell.Align == StringAlignment.Center ? (paper - w) / 2 : paper - w));
                        g?.DrawImage(cell.Image, x, y, w, ih);
                        h = Math.Max(h, ih);
                    }
                    else
                    {
                        // Offset clamped to [0, 1] of the paper width.
                        float x0 = left + paper * Math.Max(0, Math.Min(cell.Offset, 1));
                        // At least 1 pt wide, and never past the right edge of the paper.
                        float w = Math.Max(1, Math.Min(paper * cell.Width, left + paper - x0));
                        FontStyle style = cell.Style | (cell.Bold ? FontStyle.Bold : FontStyle.Regular);
                        var lines = Layout(cell.Text, cell.Family, cell.Size, style, w, cell.Padding);
                        if (g != null)
                        {
                            // Print pages use point fonts corrected by printFontScale; images use
                            // pixel fonts under the 203/72 transform.
                            using (var font = print ? new Font(cell.Family, cell.Size * printFontScale, style, GraphicsUnit.Point) : new Font(cell.Family, cell.Size, style, GraphicsUnit.Pixel))
                            {
                                for (int i = 0; i < lines.Count; i++)
                                {
                                    // Measure works in points in both modes, so dx matches the
                                    // layout width.
                                    float lw = Measure(lines[i], cell.Family, cell.Size, style);
                                    float dx = cell.Align == StringAlignment.Near ? 0 : (cell.Align == StringAlignment.Center ? (w - lw) / 2 : w - lw);
                                    // A negative dx is clamped to 0, so text wider than the cell
                                    // starts at its left edge rather than before it.
                                    g.DrawString(lines[i], font, Brushes.Black, x0 + Math.Max(0, dx), y + i * LineHeight(cell.Size), StringFormat.GenericTypographic);
                                }
                            }
                        }
                        // The row is as tall as its tallest cell.
                        h = Math.Max(h, lines.Count * LineHeight(cell.Size));
                    }
                }
                y += h;
            }
            return y;
        }

        private static float LineHeight(float size)
        {
            // e.g. size 9 gives 12.15 pt per line.
            return size * 1.35f;
        }

        /// <summary>
        /// 文字按列宽分行：padding 时折行，否则截去超出部分
        /// </summary>
        private static List<string> Layout(string text, string family, float size, FontStyle style, float width, bool padding)
        {
            var lines = new List<string>();
            foreach (var part in text.Replace("\r", "").Split('\n'))
            {
                string line = "";
                foreach (char c in part)
                {
                    // The line.Length check keeps at least one char per line, even when a single
                    // char is wider than width.
                    if (line.Length > 0 && Measure(line + c, family, size, style) > width)
                    {
                        lines.Add(line);
                        line = "";
                        // Without padding the overflowing char and the rest of the part are
                        // dropped.
                        if (!padding)
                        {
                            break;
                        }
                    }
                    line += c;
                }
                if (padding || lines.Count == 0)
                {
                    lines.Add(line);
                }
            }
            // Without padding only the first line is returned.
            return padding ? lines : lines.Take(1).ToList();
        }

        /// <summary>
        /// 文字宽度（磅）
        /// </summary>
        private static float Measure(string text, string family, float size, FontStyle style)
        {
            lock (locker)
            {
                if (measure == null)
                {
                    measure = Graphics.FromImage(new Bitmap(1, 1));
                    // Same 203/72 scale as FinishImage, so pixel-unit fonts measure in points.
                    measure.ScaleTransform(Dpi / 72, Dpi / 72);
                }
                using (var font = new Font(family, size, style, GraphicsUnit.Pixel))
                {
                    return measure.MeasureString(text, font, PointF.Empty, StringFormat.GenericTypographic).Width;
                }
            }
        }

        /// <summary>
        /// 本机没有的字体（如 宋体、微软雅黑）换成已装的中文字体
        /// </summary>
        private static string Family(string name)
        {
            // Installed fonts are listed again on every call.
            var installed = new InstalledFontCollection().Families.Select(f => f.Name).ToList();
            if (!string.IsNullOrEmpty(name) && installed.Contains(name))
            {
                return name;
            }
            // An empty or missing name falls back to the first WenQuanYi or CJK family, or else to
            // generic sans serif.
            return installed.FirstOrDefault(n => n.Contains("WenQuanYi") || n.Contains("CJK")) ?? FontFamily.GenericSansSerif.Name;
        }
    }
}
