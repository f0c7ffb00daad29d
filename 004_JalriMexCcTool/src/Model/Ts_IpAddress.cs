/*
 * Defines scale models. Ts_IpAddress is one grid row of a scale address, loaded from the IP config
 * file. ScaleConfig is a scale record from the cloud, and PLU is a fixed-layout struct passed to
 * native scale code. FrmMain fills its scale grid from Ts_IpAddress rows and sends to, or exports
 * for, those rows.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms.Model;

namespace JalriMex.CcTool.Model
{
    /// <summary>
    /// 秤地址（Cache\IPConfig.json 的一行）
    /// </summary>
    public class Ts_IpAddress
    {
        /// <summary>
        /// FrmMain.Export uses the first row with check set, while Send is given every row.
        /// </summary>
        [Model(Name = "选择", Width = 60)]
        public bool check { get; set; }

        public int xh { get; set; }

        public string id { get; set; }

        [Model(Name = "秤名称", Width = 120)]
        public string name { get; set; }

        [Model(Name = "IP地址", Width = 120)]
        public string ip { get; set; }

        [Model(Name = "端口", Width = 60)]
        public string port { get; set; }

        [Model(Name = "品牌", Width = 80)]
        public string bm_dzc { get; set; }

        public string mc_dzc { get; set; }

        public string bm_type { get; set; }

        public string mc_type { get; set; }

        [Model(Name = "商品组", Width = 60)]
        public string bm_zh { get; set; }

        public string mc_zh { get; set; }

        public bool xcrj { get; set; }

        public string xcrj_str { get; set; }

        [Model(Name = "信息", Width = 200)]
        public string info { get; set; }

        public bool success { get; set; }
    }

    /// <summary>
    /// 云端秤具配置
    /// </summary>
    public class ScaleConfig
    {
        public string id { get; set; }

        public string mc { get; set; }

        /// <summary>
        /// The number of a ScaleModel member; for example, 4 is RD.
        /// </summary>
        public int brand_val { get; set; }

        public string mc_brand { get; set; }

        public string brand_type_val { get; set; }

        public string ip_address { get; set; }

        public string port_val { get; set; }

        public string identity_code { get; set; }

        public int plu_val { get; set; }

        public string id_masteruser { get; set; }

        public string id_shop { get; set; }

        public int flag_state { get; set; }

        public int flag_delete { get; set; }

        public int rownumber { get; set; }

        public string rq_create { get; set; }
    }

    /// <summary>
    /// 容大秤 PLU 记录（rtscaleTransferPLUCluster 的参数）
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct PLU
    {
        /// <summary>
        /// Fields are laid out in declaration order for the native call, so adding, removing or
        /// reordering any field breaks it. Name is an inline ANSI buffer of 40 bytes, so longer
        /// text is cut to 39 characters plus a terminator.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 40)]
        public string Name;
        public int LFCode;
        /// <summary>
        /// Code is a 16-byte inline buffer, so at most 15 characters fit.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string Code;
        public int BarCode;
        /// <summary>
        /// An int, so any fractional price must be converted to whole units before it is assigned.
        /// </summary>
        public int UnitPrice;
        public int WeightUnit;
        public int Deptment;
        public int Tare;
        public int ShlefTime;
        public int PackageType;
        public int PackageWeight;
        public int Tolerance;
        public int Message1;
        public int Reserved;
        public int Reserved1;
        public int Message2;
        public int Reserved2;
        public int MultiLabel;
        public int Rebate;
        public int Account;
    }
}
