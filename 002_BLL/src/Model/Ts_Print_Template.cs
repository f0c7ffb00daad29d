namespace Model
{
    /// <summary>
    /// 本机打印模板（ts_print_template）。id 即打印类别（Printtype），也记在 printtype 中；
    /// 在线模板（flag_online 1）的内容在 tb_print_template 中，按 id_online 取
    /// </summary>
    public class Ts_Print_Template
    {
        public string id { get; set; }

        /// <summary>
        /// 模板编码，即 id
        /// </summary>
        public string Bm { get { return id; } set { id = value; } }

        public string name { get; set; }
        public string printtype { get; set; }

        /// <summary>
        /// 1 结账单，2 挂单
        /// </summary>
        public int id_kind { get; set; }

        /// <summary>
        /// "0" 不打印，"1" 驱动打印，"2" 无驱打印
        /// </summary>
        public string Style { get; set; }

        public string PrintName { get; set; }

        /// <summary>
        /// 纸宽 58/76/80
        /// </summary>
        public int Size { get; set; }

        public int Count { get; set; }

        /// <summary>
        /// 联与联之间的间隔（秒）
        /// </summary>
        public int Sleep { get; set; }

        /// <summary>
        /// 末尾空行数
        /// </summary>
        public int Blank { get; set; }

        public string FontFamily { get; set; }

        /// <summary>
        /// 模板项（JSON）
        /// </summary>
        public string Attribute { get; set; }

        /// <summary>
        /// 无驱打印的端口（host:port 或设备文件）
        /// </summary>
        public string Param { get; set; }

        public int flag_online { get; set; }
        public string id_online { get; set; }
        public string id_lang { get; set; }
    }
}
