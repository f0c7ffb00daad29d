using System.Drawing;

namespace Utility
{
    /// <summary>
    /// 小票打印机：按行排版，NewRow 开新行，PrintText/PrintLine/PrintImage 向当前行添加内容，
    /// Finish 送打印机，FinishImage 输出为程序目录下的 PNG 图片
    /// </summary>
    public interface IPrinter
    {
        void NewRow();

        /// <summary>
        /// 打印文字
        /// </summary>
        /// <param name="width">所占纸宽的比例（0~1）</param>
        /// <param name="offset">左边起点占纸宽的比例（0~1）</param>
        /// <param name="padding">true：超出列宽时在列内折行；false：超出部分截去</param>
        /// <param name="fontFamily">字体，空为模板字体</param>
        /// <param name="isShow">false：不打印</param>
        void PrintText(string text, float fontSize, StringAlignment alignment = StringAlignment.Near, float width = 1f, float offset = 0f, bool bold = false,
            bool padding = true, string fontFamily = "", FontStyle fontStyle = FontStyle.Regular, bool isShow = true);

        /// <summary>
        /// 打印虚线
        /// </summary>
        void PrintLine(float fontSize = 9);

        /// <summary>
        /// 打印图片，width/height 为打印的像素（203 点/英寸）
        /// </summary>
        void PrintImage(Image image, StringAlignment alignment, int width, int height);

        /// <summary>
        /// 送打印机
        /// </summary>
        /// <param name="param">无驱打印的端口（host:port 或设备文件），空为默认端口</param>
        void Finish(string param = "");

        /// <summary>
        /// 输出图片：程序目录下的 name.png
        /// </summary>
        void FinishImage(string name);
    }
}
