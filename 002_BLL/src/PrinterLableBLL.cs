/*
 * Prints product labels through a System.Drawing PrintDocument, placing one product per label on a
 * sheet laid out as a grid of columns and rows. The constructor takes the items and an optional
 * label format; without a format it loads the template named by print config 400 and fills in zero
 * print counts. Calling print runs ParamInit, which builds the shared parameter model, sizes the
 * sheet, picks the printer and attaches the page handler. PrintDocument then calls the page
 * handler once per page, and a shared item index carries progress from page to page.
 */
using Model;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Drawing.Text;
using System.Linq;
using Utility;

namespace BLL
{
    /// <summary>
    /// 标签打印
    /// </summary>
    public class PrinterLableBLL : BaseBLL
    {
        /// <summary>
        /// 标签数据
        /// </summary>
        List<Tb_Shopsp_Query> _print_items = new List<Tb_Shopsp_Query>();
        /// <summary>
        /// 标签数据
        /// </summary>
        Tb_Shopsp_Query _print_item = new Tb_Shopsp_Query();
        /// <summary>
        /// 打印类
        /// </summary>
        private PrintDocument _doc = new PrintDocument();
        /// <summary>
        /// 标签格式
        /// </summary>
        private Ts_LabelFormat _labelformat = null;
        /// <summary>
        /// Loads the label format by template id and converts each label field into text for the
        /// page handler.
        /// </summary>
        private Ts_LabelFormatBLL ts_LabelFormatBLL = new Ts_LabelFormatBLL();
        /// <summary>
        /// 商品
        /// </summary>
        private Tb_ShopspBLL tb_ShopspBLL = new Tb_ShopspBLL();
        /// <summary>
        /// Reads the print configuration; both the constructor and ParamInit look up the row with
        /// id 400.
        /// </summary>
        private Ts_Print_ConfigBLL _ConfigBLL = new Ts_Print_ConfigBLL();

        /// <summary>
        /// Built by ParamInit and passed to ConvertFormat for every text field, so ParamInit must
        /// run before any page is drawn.
        /// </summary>
        private ParameterModel _local;

        /// <summary>
        /// When a format is passed in, the print config is not read and the items' print counts are
        /// left as they are.
        /// </summary>
        public PrinterLableBLL(List<Tb_Shopsp_Query> print_items, Ts_LabelFormat labelformat = null)
        {
            _print_items = print_items;
            _labelformat = labelformat;
            if(_labelformat == null)//当界面没有的时候
            {
                // Takes only the first config row for key 400; if there is none, _labelformat
                // stays null and ParamInit later returns false.
                var print_config = _ConfigBLL.Get(400).FirstOrDefault();//查询当前是哪种打印方式

                if (print_config != null && print_config.id_template != "")
                {
                    foreach (var item in _print_items)
                    {
                        // Only items with a count of 0 get the configured default count; items
                        // that already have a count keep it.
                        if (item.print_count == 0)//个数为0赋值
                        {
                            item.print_count = print_config.print_count;
                        }
                    }
                    // The template id from the config selects which stored label format is loaded.
                    _labelformat = ts_LabelFormatBLL.GetItemById(print_config.id_template);

                }
            }
           
            
        }

        /// <summary>
        /// 设置打印参数
        /// </summary>
        /// <returns></returns>
        private bool ParamInit()
        {
            // With no format from either the caller or the config there is nothing to lay out, so
            // printing is refused.
            if (_labelformat == null)
            {
                Log.Info("未配置标签打印");
                return false;
            }

            //参数
            var ts_Locals = new Ts_LocalBLL().Get();

            // Local settings are looked up by their bm key; a missing key gives null instead of an
            // error.
            string dzc_code = ts_Locals.FirstOrDefault(t => t.bm == "dzc_code")?.value;
            string shop_name = LogonModel.shop?.mc;
            if(shop_name==null)
            {
                // Falls back to the stored shop record when no shop is held by the logged-on
                // model.
                shop_name = new Tb_ShopBLL().GetItem()?.mc;
            }
            string user_name = LogonModel.user?.name;
            string unit_type = ts_Locals.FirstOrDefault(t => t.bm == "unit_type")?.value;
            string unit_type_cc = ts_Locals.FirstOrDefault(t => t.bm == "cc_unit_type")?.value;


            _local = new ParameterModel()
            {
                dzc_code = dzc_code,
                mc_shop = shop_name,
                bm_user = user_name,
                dj_digit = 2,
                unit_type = unit_type,
                cc_unit_type = unit_type_cc,
            };


            //纸张宽度
            int.TryParse(_labelformat.Width, out int width);
            // A width, height or margin that fails to parse becomes 0.
            int.TryParse(_labelformat.Height, out int height);

            //边距
            int.TryParse(_labelformat.Left_margin, out int left);
            int.TryParse(_labelformat.Right_margin, out int right);
            int.TryParse(_labelformat.Top_margin, out int top);
            int.TryParse(_labelformat.Bottom_margin, out int bottom);

            string printerName = _doc.PrinterSettings.PrinterName;
            // Decimal strings are rounded to whole numbers, and Max keeps at least one column and
            // one row.
            var columnNum = Math.Max(1, Convert.ToInt32(Convert.ToDecimal(_labelformat.Column_num)));
            var rowNum = Math.Max(1, Convert.ToInt32(Convert.ToDecimal(_labelformat.Row_num)));
            var paperWidth = width;
            var paperHeight = height;
            if (columnNum > 1 || rowNum > 1)
            {
                var spacingWidth = Convert.ToInt32(Convert.ToDecimal(_labelformat.Column_spacing));
                var spacingHeight = Convert.ToInt32(Convert.ToDecimal(_labelformat.Row_spacing));
                // Worked example: labels 40 wide in 2 columns with spacing 2 give a sheet 40*2+2 =
                // 82 wide; a single label uses width and height unchanged.
                paperWidth = width * columnNum + spacingWidth;
                paperHeight = height * rowNum + spacingHeight;
            }

            var print_config = _ConfigBLL.GetList().Where(a => a.id == "400").FirstOrDefault();
            string print_style_value = print_config?.printername;
            // Style "0" turns label printing off, even though the sheet size has already been
            // worked out.
            if (print_config?.style == "0")//无需标签打印
            {
                return false;
            }
            if (!string.IsNullOrEmpty(print_style_value))
            {
                // A printer name in the config overrides the document's default printer.
                printerName = print_style_value;
            }
            // PaperSize and Margins are given in hundredths of an inch, so label sizes are read in
            // those units.
            _doc.DefaultPageSettings.PaperSize = new PaperSize("Custum", paperWidth, paperHeight);

            _doc.PrinterSettings.PrinterName = printerName;
            _doc.DocumentName = _doc.PrinterSettings.MaximumCopies.ToString();
            _doc.PrintController = new StandardPrintController();
            // With OriginAtMargins set, the page's drawing origin sits at the top-left margin, so
            // label X and Y are measured from there.
            _doc.OriginAtMargins = true;//设置边距 
            _doc.DefaultPageSettings.Margins = new Margins(left, right, top, bottom);

            // 打印 
            _doc.PrintPage -= new PrintPageEventHandler(PrintDocument_PrintPage);
            // Removing the handler before adding it keeps exactly one subscription when print is
            // called more than once on the same instance.
            _doc.PrintPage += new PrintPageEventHandler(PrintDocument_PrintPage);
            return true;
        }


        /// <summary>
        /// 打印
        /// </summary>
        public bool print()
        {
            // ParamInit runs first because it sets up the printer, the paper and the parameters
            // the page handler reads.
            if (!ParamInit())
            {
                return false;
            }
            if (_print_items == null)
            {
                Log.Info("打印商品数据为null则不打印");
                return false;
            }

            _print_index = 0;
            try
            {
                // Print raises PrintPage once per page, and keeps doing so while the handler sets
                // HasMorePages.
                _doc.Print();
            }
            catch (InvalidPrinterException)
            {
                // Only an invalid printer is turned into a false result; other exceptions from
                // Print reach the caller.
                return false;
            }

            Log.Info("打印结束");
            return true;
        }

        /// <summary> 
        /// 打印页面的处理函数 
        /// </summary> 
        int _print_index = 0;
        /// <summary>
        /// Called once per page by PrintDocument. The field _print_index carries the next item index across
        /// pages, so each page resumes where the previous one stopped; print() resets it before
        /// each print.
        /// </summary>
        private void PrintDocument_PrintPage(object sender, PrintPageEventArgs e)
        {
            // Any error is logged and swallowed; HasMorePages then stays at its default of false,
            // so the job stops after that page.
            try
            {
                Log.Info("生成打印数据开始");
                var width = Convert.ToInt32(Convert.ToDecimal(_labelformat.Width));
                var height = Convert.ToInt32(Convert.ToDecimal(_labelformat.Height));
                var columnNum = Math.Max(1, Convert.ToInt32(Convert.ToDecimal(_labelformat.Column_num)));
                var rowNum = Math.Max(1, Convert.ToInt32(Convert.ToDecimal(_labelformat.Row_num)));
                // Labels per page equals columns times rows; a column or row count of 0 (or none)
                // counts as 1, as for the sheet size in ParamInit.
                var labelTotalCount = columnNum * rowNum;
                var spacingWidth = Convert.ToInt32(Convert.ToDecimal(_labelformat.Column_spacing));
                var spacingHeight = Convert.ToInt32(Convert.ToDecimal(_labelformat.Row_spacing));
                for (int j = 0; j < labelTotalCount; j++)
                {
                    //列
                    int labelColumn = j % columnNum;
                    //行
                    int labelRow = j / columnNum;

                    //获取根据标签格式数据设计的标签字段集合
                    var labelAttributeList = JsonConvert.DeserializeObject<List<Ts_LabelAttribute>>(_labelformat.Designfile);

                    // When the items run out partway through the grid, the last page is left
                    // partly filled.
                    if (_print_index >= _print_items.Count())
                    {
                        break;
                    }
                    // Worked example: column 1 with width 40 and spacing 2 gives offsetX = 1 +
                    // 1*(40+2) = 43; column 0 always gives 0, and rows work the same way with
                    // height.
                    var offsetX = labelColumn + labelColumn * (width + spacingWidth);
                    var offsetY = labelRow + labelRow * (height + spacingHeight);
                    foreach (var labelAttribute in labelAttributeList)
                    {

                        Graphics g = e.Graphics;
                        g.InterpolationMode = InterpolationMode.NearestNeighbor;//低质量，高速度
                        g.PixelOffsetMode = PixelOffsetMode.Half;
                        g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                        g.SmoothingMode = SmoothingMode.HighQuality;

                        // Every attribute of one label reads the same item, because the index only
                        // advances after all of them are drawn.
                        _print_item = _print_items[_print_index];
                        if (labelAttribute.LabelField.Contains("barcode"))
                        {
                            /*如果是90/270度需要设置成宽h = w，w = h*/
                            if (labelAttribute.Angle == 90 || labelAttribute.Angle == 270)
                            {
                                // The attributes are deserialized again for each label, so this
                                // change to Height does not carry over to the next label.
                                labelAttribute.Height = labelAttribute.Width;
                            }

                            // The barcode value comes from the product BLL rather than from the
                            // format, and the image is drawn at its natural size at the offset
                            // position.
                            var barcode = tb_ShopspBLL.GetBarcode(_print_item);
                            var barcodeImage = BarcodeUtil.Builder((Model.Enums.NType)labelAttribute.BarcodeFormat, barcode, labelAttribute.Width, labelAttribute.Height, labelAttribute.Angle, 4, 1);
                            g.DrawImage(barcodeImage, labelAttribute.X + offsetX, labelAttribute.Y + offsetY);

                        }
                        else
                        {
                            var text = string.Empty;
                            // An attribute with no field name prints its own LabelName as fixed
                            // text.
                            if (string.IsNullOrEmpty(labelAttribute.LabelField))//自定义字段
                            {
                                text = labelAttribute.LabelName;
                            }
                            else
                            {
                                text = ts_LabelFormatBLL.ConvertFormat(labelAttribute.LabelField, _print_item, _local);
                            }
                            //字体样式
                            FontStyle fs;
                            // Only "1" gives bold; any other value, including null, gives regular.
                            if (labelAttribute.FontStyle == "1")
                                fs = FontStyle.Bold;
                            else
                                fs = FontStyle.Regular;
                            //对齐方式
                            StringFormat format = new StringFormat()
                            {
                                Alignment = labelAttribute.TextAlign == 1 ? StringAlignment.Near : (labelAttribute.TextAlign == 2 ? StringAlignment.Far : StringAlignment.Center),//文字
                                LineAlignment = StringAlignment.Near
                            };
                            // TextAlign 1 aligns text to the near side and 2 to the far side; any
                            // other value centres it, and it is always top-aligned inside the
                            // attribute's rectangle.
                            using (SolidBrush txtBrush = new SolidBrush(Color.Black))
                            {
                                // Font size is taken in pixels, and the text wraps within the
                                // attribute's Width and Height, shifted by the label's grid
                                // offset.
                                g.DrawString(text, new Font(new FontFamily(labelAttribute.FontFamily), labelAttribute.FontSize, fs, GraphicsUnit.Pixel), txtBrush, new Rectangle(labelAttribute.X + offsetX, labelAttribute.Y + offsetY, labelAttribute.Width, labelAttribute.Height), format);
                            }
                        }

                    }
                    // One increment per label: each product takes up exactly one label cell,
                    // whatever its print_count.
                    _print_index = _print_index + 1;
                }

                // More pages are requested only while items remain; since _print_index only grows, the loop
                // ends once every item has been placed.
                if (_print_index == _print_items.Count())
                {
                    e.HasMorePages = false;
                }
                else
                {
                    e.HasMorePages = true;
                }
                Log.Info("生成打印数据结束");
            }
            catch (Exception ex)
            { Log.Error("打印出错：" + ex); }
        }
    }
}
