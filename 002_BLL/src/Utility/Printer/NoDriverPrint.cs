/*
 * Turns the rows collected by the PaperPrinter base into one ESC/POS byte stream and writes it to
 * a network printer or a device file. Build walks each row: an image row becomes a raster image,
 * while a text row is laid out on a fixed grid of half-width columns. On that grid, each cell's
 * Offset and Width fractions become a column range, Wrap splits the text and Put places it, and
 * full-width characters take two columns. Finish resolves the port first, then calls Build and
 * sends the bytes in one write. Build is public, so the bytes can also be produced without
 * sending.
 */
using DAL;
using Model.Enums;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace Utility
{
    /// <summary>
    /// 无驱打印：排成 ESC/POS 指令（GBK 文字，每行按列数排版），直送端口。
    /// 端口为 host:port（网口打印机）或设备文件；Finish 的参数优先，其次为创建时的端口，再次为结账单模板（100）的 Param
    /// </summary>
    public class NoDriverPrint : PaperPrinter
    {
        /// <summary>
        /// Port given at construction; it is used only when Finish gets no param.
        /// </summary>
        private readonly string port;

        public NoDriverPrint(PaperWidth width, string port = null) : base(width, null)
        {
            this.port = port;
        }

        /// <summary>
        /// 每行的列数（半角字符）
        /// </summary>
        private int Columns
        {
            // 58 mm paper gives 32 columns, 76 mm gives 42, and any other width gives 48. These
            // are half-width columns, so a line holds half as many Chinese characters.
            get { return width == PaperWidth._58 ? 32 : (width == PaperWidth._76 ? 42 : 48); }
        }

        public override void Finish(string param = "")
        {
            // The template lookup runs only when both param and port are empty. A missing template
            // row yields null through ?. and ends in the exception below.
            string address = !string.IsNullOrEmpty(param) ? param : (!string.IsNullOrEmpty(port) ? port
                : new Ts_Print_TemplateDAL(FlagDbType.Self_SQLite).Get(new { id = "100" }).FirstOrDefault()?.Param);
            if (string.IsNullOrEmpty(address))
            {
                throw new Exception("未设置无驱打印端口");
            }
            // Bytes are built only once a port is known, so a missing port fails before any layout
            // work.
            byte[] data = Build();
            int colon = address.LastIndexOf(':');
            // The text after the last colon must parse as an int to count as a TCP port.
            // "printer:9100" opens a socket to printer on port 9100. "COM3" is written as a file,
            // and so is "C:\out.bin", whose colon is at index 1 but whose suffix is not a number.
            if (colon > 0 && int.TryParse(address.Substring(colon + 1), out int tcp))
            {
                using (var client = new TcpClient(address.Substring(0, colon), tcp))
                using (var stream = client.GetStream())
                {
                    stream.Write(data, 0, data.Length);
                }
            }
            else
            {
                // Append mode writes after any existing content, so an ordinary file collects
                // successive receipts.
                using (var stream = new FileStream(address, FileMode.Append, FileAccess.Write))
                {
                    stream.Write(data, 0, data.Length);
                }
            }
        }

        /// <summary>
        /// 排成 ESC/POS 指令
        /// </summary>
        public byte[] Build()
        {
            var gbk = Encoding.GetEncoding("GBK");
            // The stream starts with ESC @, which resets the printer to its defaults before the
            // first row.
            var buf = new List<byte> { 0x1B, 0x40 };
            foreach (var row in rows)
            {
                // A row with an image prints only its first image cell; text cells in that row are
                // not output.
                var image = row.FirstOrDefault(c => c.Image != null);
                if (image != null)
                {
                    buf.AddRange(new byte[] { 0x1B, 0x61, (byte)(image.Align == StringAlignment.Near ? 0 : (image.Align == StringAlignment.Center ? 1 : 2)) });
                    // The raster width limit is the printable width converted from millimetres to
                    // printer dots.
                    buf.AddRange(Raster(image.Image, image.W, image.H, (int)(PrintableMm / 25.4f * Dpi)));
                    // Alignment returns to left, because text rows are positioned by spaces within
                    // the grid and expect to start at the left edge.
                    buf.AddRange(new byte[] { 0x1B, 0x61, 0 });
                    continue;
                }
                // 大字（16 号以上）为倍宽倍高，每行列数减半
                int scale = row.Any(c => !c.Line && c.Size >= 16) ? 2 : 1;
                int cols = Columns / scale;
                var lines = new List<char[]>();
                foreach (var cell in row)
                {
                    if (cell.Line)
                    {
                        // A dashed-line cell fills the row's first line across every column,
                        // overwriting anything placed there by earlier cells.
                        Put(lines, 0, new string('-', cols), 0, cols, StringAlignment.Near, cols);
                        continue;
                    }
                    // Offset is clamped to 0..1. Math.Round rounds halves to even, so 0.25 of 42
                    // columns (10.5) starts at column 10.
                    int start = (int)Math.Round(Math.Max(0, Math.Min(cell.Offset, 1)) * cols);
                    // Width is capped to the columns left after start and kept at least 1. On 48
                    // columns, offset 0.5 and width 0.6 give start 24 and w = min(29, 24) = 24.
                    int w = Math.Max(1, Math.Min((int)Math.Round(cell.Width * cols), cols - start));
                    var parts = Wrap(cell.Text, w, cell.Padding);
                    for (int i = 0; i < parts.Count; i++)
                    {
                        // Wrapped pieces go on successive lines of the same row, so one two-line
                        // cell makes the whole row two lines tall.
                        Put(lines, i, parts[i], start, w, cell.Align, cols);
                    }
                }
                // A row that produced no lines still prints one empty line, keeping its vertical
                // space.
                if (lines.Count == 0)
                {
                    lines.Add(new char[0]);
                }
                // Bold is sent once per row, so one bold cell makes the whole row bold.
                bool bold = row.Any(c => c.Bold);
                // The size byte is 0x11 (double width and height) when scale is 2 and 0 otherwise;
                // the bold switch follows.
                buf.AddRange(new byte[] { 0x1D, 0x21, (byte)(scale == 2 ? 0x11 : 0), 0x1B, 0x45, (byte)(bold ? 1 : 0) });
                foreach (var line in lines)
                {
                    // Drops the '\0' markers that follow wide characters and the trailing spaces,
                    // then encodes in GBK. In GBK such characters take two bytes and print two
                    // columns wide. Each line ends with a line feed.
                    buf.AddRange(gbk.GetBytes(new string(line.Where(ch => ch != '\0').ToArray()).TrimEnd()));
                    buf.Add(0x0A);
                }
            }
            // Clears the size and bold settings left by the last row, feeds three lines and cuts
            // the paper.
            buf.AddRange(new byte[] { 0x1D, 0x21, 0, 0x1B, 0x45, 0, 0x1B, 0x64, 3, 0x1D, 0x56, 1 });
            return buf.ToArray();
        }

        /// <summary>
        /// 显示宽度：汉字等全角字符占两列
        /// </summary>
        private static int CharWidth(char c)
        {
            // Any character above U+2E7F, such as '中' (U+4E2D), counts as two columns; ASCII and
            // other lower characters count as one.
            return c > 0x2E7F ? 2 : 1;
        }

        /// <summary>
        /// Splits text at newlines after removing carriage returns, and breaks each piece where the
        /// next character would exceed width columns. With width 5, "总计金额" (8 columns) becomes "总计"
        /// and "金额". With padding false, only the first line of the first piece is kept. Null text
        /// gives one empty piece.
        /// </summary>
        private static List<string> Wrap(string text, int width, bool padding)
        {
            var parts = new List<string>();
            foreach (var part in (text ?? "").Replace("\r", "").Split('\n'))
            {
                var sb = new StringBuilder();
                int used = 0;
                foreach (char c in part)
                {
                    if (used + CharWidth(c) > width)
                    {
                        parts.Add(sb.ToString());
                        if (!padding)
                        {
                            return parts;
                        }
                        sb.Clear();
                        used = 0;
                    }
                    sb.Append(c);
                    used += CharWidth(c);
                }
                parts.Add(sb.ToString());
                if (!padding)
                {
                    break;
                }
            }
            return parts;
        }

        /// <summary>
        /// 把一段文字按对齐方式放到第 index 行的 [start, start+width) 列中；全角字符的第二列记为 '\0'
        /// </summary>
        private static void Put(List<char[]> lines, int index, string text, int start, int width, StringAlignment align, int cols)
        {
            while (lines.Count <= index)
            {
                lines.Add(Enumerable.Repeat(' ', cols).ToArray());
            }
            int len = text.Sum(CharWidth);
            // Center leaves (width - len) / 2 columns blank first, so text 8 columns wide in a
            // 24-column cell starts 8 columns in. Far aligns the text's right edge with the cell's
            // right edge.
            int pos = start + (align == StringAlignment.Near ? 0 : (align == StringAlignment.Center ? (width - len) / 2 : width - len));
            var line = lines[index];
            foreach (char c in text)
            {
                // A character that would fall outside the line is skipped, but pos still advances,
                // so the characters after it keep their places.
                if (pos >= 0 && pos + CharWidth(c) <= line.Length)
                {
                    line[pos] = c;
                    if (CharWidth(c) == 2)
                    {
                        // The second column of a wide character is marked '\0', so output can drop
                        // it; the character's two GBK bytes already fill both columns.
                        line[pos + 1] = '\0';
                    }
                }
                pos += CharWidth(c);
            }
        }

        /// <summary>
        /// 图片转为 GS v 0 光栅位图指令
        /// </summary>
        private static byte[] Raster(Image image, int width, int height, int max)
        {
            // An image wider than max is scaled down, keeping its aspect ratio. For example,
            // 600x200 with max 560 becomes 560x186 through integer division.
            if (width > max)
            {
                height = height * max / width;
                width = max;
            }
            using (var bmp = new Bitmap(image, new Size(width, height)))
            {
                // Each pixel row is packed 8 pixels to a byte, rounded up: a width of 560 gives 70
                // bytes and a width of 561 gives 71.
                int bytes = (width + 7) / 8;
                // This is the GS v 0 header in normal mode, followed by bytes per row and row
                // count as low/high byte pairs. For example, 70 bytes and 300 rows give 70,0 and
                // 44,1.
                var data = new List<byte> { 0x1D, 0x76, 0x30, 0, (byte)(bytes % 256), (byte)(bytes / 256), (byte)(height % 256), (byte)(height / 256) };
                for (int y = 0; y < height; y++)
                {
                    for (int b = 0; b < bytes; b++)
                    {
                        byte v = 0;
                        for (int bit = 0; bit < 8; bit++)
                        {
                            int x = b * 8 + bit;
                            // Bits past the image width stay 0, so the padding on the right prints
                            // white.
                            if (x < width)
                            {
                                var p = bmp.GetPixel(x, y);
                                // A pixel prints black only when it is mostly opaque (alpha over
                                // 127) and dark, meaning R+G+B below 384, an average under 128.
                                // Transparent pixels stay white.
                                if (p.A > 127 && p.R + p.G + p.B < 384)
                                {
                                    // The leftmost pixel of each group of 8 goes to the high bit.
                                    v |= (byte)(0x80 >> bit);
                                }
                            }
                        }
                        data.Add(v);
                    }
                }
                return data.ToArray();
            }
        }
    }
}
