namespace Utility
{
    /// <summary>
    /// 按模板的打印方式取打印机：Style "2" 无驱打印（ESC/POS 直送端口），其余为驱动打印
    /// </summary>
    public class PrinterFactory
    {
        /// <param name="printerName">驱动打印的打印机名</param>
        /// <param name="port">无驱打印的端口，空时由 Finish 的参数或默认端口决定</param>
        /// <param name="style">模板的打印方式</param>
        /// <param name="fontFamily">模板字体</param>
        public IPrinter GetPrinter(string printerName, PaperWidth width, string port = null, string style = "1", string fontFamily = null)
        {
            if (style == "2")
            {
                return new NoDriverPrint(width, port);
            }
            return new DriverPrint(printerName, width, fontFamily);
        }
    }
}
