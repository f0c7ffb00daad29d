/*
 * Builds a barcode or QR image with ZXing.Net at a requested final size and rotation. It returns a
 * new Bitmap that the caller must dispose.
 */
using Model.Enums;
using System.Drawing;
using ZXing;
using ZXing.Common;

namespace Utility
{
    /// <summary>
    /// 条码图片（ZXing.Net）
    /// </summary>
    public static class BarcodeUtil
    {
        /// <summary>
        /// 生成条码图片
        /// </summary>
        /// <param name="angle">旋转角度：90、180、270</param>
        /// <param name="margin">留白</param>
        /// <param name="showText">1：条码下显示内容</param>
        public static Image Builder(NType type, string content, int width, int height, int angle, int margin, int showText)
        {
            // Only EAN_13 and QR_CODE map directly; any other NType value falls back to CODE_128.
            var format = type == NType.EAN_13 ? BarcodeFormat.EAN_13 : (type == NType.QR_CODE ? BarcodeFormat.QR_CODE : BarcodeFormat.CODE_128);
            // For 90 or 270 degrees the writer gets width and height swapped, so the image ends up
            // at the requested size after rotation. For example, width 200, height 60 and angle 90
            // are written as 60x200 and rotated to 200x60.
            bool rotate = angle == 90 || angle == 270;
            var writer = new BarcodeWriter
            {
                Format = format,
                Options = new EncodingOptions { Width = rotate ? height : width, Height = rotate ? width : height, Margin = margin, PureBarcode = showText != 1 }
            };
            Bitmap bmp = writer.Write(content);
            // Angles other than 90, 180 and 270 leave the image as drawn.
            bmp.RotateFlip(angle == 90 ? RotateFlipType.Rotate90FlipNone : (angle == 180 ? RotateFlipType.Rotate180FlipNone : (angle == 270 ? RotateFlipType.Rotate270FlipNone : RotateFlipType.RotateNoneFlipNone)));
            return bmp;
        }
    }
}
