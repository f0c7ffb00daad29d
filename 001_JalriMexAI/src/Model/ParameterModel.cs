using System.Drawing;

namespace JalriMex.AI
{
    /// <summary>
    /// AI及电子秤参数（Setting.ini 同名键，见 FrmMain.LoadParameters）
    /// </summary>
    public class ParameterModel
    {
        /// <summary>单位转换 公斤:0 转吨:1 转斤:2</summary>
        public int conver_units { get; set; }

        /// <summary>转斤时 500g:1 公斤:2</summary>
        public int unit { get; set; }

        /// <summary>是否启用AI识别(0否1是)</summary>
        public int enable_identify { get; set; }

        /// <summary>起重识别取置信度前几个</summary>
        public int ai_qz_limit { get; set; }

        /// <summary>稳定识别结果展示前几个</summary>
        public int ai_wz_limit { get; set; }

        /// <summary>置信度</summary>
        public decimal ai_sim { get; set; }

        /// <summary>置信度差值</summary>
        public decimal ai_sim_diff { get; set; }

        /// <summary>起重识别置信度</summary>
        public decimal ai_sim_qz { get; set; }

        /// <summary>起重识别重量（kg）</summary>
        public decimal identify_qz_weight { get; set; }

        /// <summary>重量小数位</summary>
        public int zl_digit { get; set; }

        /// <summary>归零值</summary>
        public decimal return_zero { get; set; }

        /// <summary>是否启用自动识别(0否1是)</summary>
        public int auto_identify { get; set; }

        /// <summary>是否启用起重稳定识别(0否1是)</summary>
        public int identify_qz { get; set; }

        /// <summary>手动查询时不自动识别(0否1是)</summary>
        public int search_not_identify { get; set; }

        /// <summary>销售时未归零重量是否不能销售（0否1是）</summary>
        public int weigh_to_zero { get; set; }

        /// <summary>摄像头名称</summary>
        public string camera { get; set; }

        /// <summary>电子秤品牌（CAS，其他为天沃协议）</summary>
        public string dzc_pp { get; set; }

        /// <summary>电子秤串口</summary>
        public string dzc_port { get; set; }

        /// <summary>图片裁剪区域</summary>
        public Rectangle rectangle { get; set; }
    }
}
