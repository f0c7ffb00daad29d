using System.Drawing;
using ZXing;
using ZXing.Common;

namespace Utility
{
    /// <summary>
    /// 单号条码（Code 128，下有单号文字）
    /// </summary>
    public static class ZXingHelper
    {
        public static Bitmap Generate(string text, int width, int height)
        {
            var writer = new BarcodeWriter
            {
                Format = BarcodeFormat.CODE_128,
                Options = new EncodingOptions { Width = width, Height = height, Margin = 2 }
            };
            return writer.Write(text);
        }
    }
}
