// Stand-in for the handwriting recognition engine that FrmHandwritten hands its strokes to.
// Plainest rule: a stroke wider than high is a horizontal line (一), any other a vertical one (丨);
// the numbers of each pick the character made of just those lines, none when no such character is listed.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace JalriMex.AI.Stubs
{
    public static class Handwriting
    {
        //行：横画数，列：竖画数
        private static readonly string[] chars = { " 丨", "一十卄", "二干井", "三王" };

        /// <summary>笔画（每画为其经过的点）识别为文字</summary>
        public static string Recognize(IEnumerable<Point[]> strokes)
        {
            int h = strokes.Count(s => s.Max(p => p.X) - s.Min(p => p.X) > s.Max(p => p.Y) - s.Min(p => p.Y));
            int v = strokes.Count() - h;
            return h < chars.Length && v < chars[h].Length ? chars[h][v].ToString().Trim() : "";
        }
    }
}
