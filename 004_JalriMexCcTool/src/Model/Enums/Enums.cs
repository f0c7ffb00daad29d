/*
 * Defines the enums for message level, service state, bill choices, scale brands and product type;
 * the Description attributes give display text that ReflectUtil.GetEnumDescription uses as keys.
 */
using System.ComponentModel;

namespace JalriMex.CcTool.Model.Enums
{
    /// <summary>
    /// 提示级别
    /// </summary>
    public enum ErrorLevel
    {
        Info = 0,
        Warning = 1,
        Error = 2
    }

    /// <summary>
    /// 服务返回状态（0 为失败，缺省即失败）
    /// </summary>
    public enum ServiceState
    {
        Fail = 0,
        Done = 1
    }

    /// <summary>
    /// 可选单据（名称为描述，编码为枚举名）
    /// </summary>
    public enum BILLTYPE
    {
        [Description("特价单")]
        BTNTJD = 1,
        [Description("促销单")]
        BTNCXD = 2
    }

    /// <summary>
    /// 秤品牌（枚举名即驱动类 ScaleModel{名}BLL，数值为云端 brand_val）
    /// </summary>
    public enum ScaleModel
    {
        CY = 0,
        DH = 1,
        DhEn = 2,
        HH = 3,
        RD = 4,
        SH = 5,
        SM110 = 6,
        SM110N = 7,
        SM120 = 8,
        TLD = 9,
        TLDNew = 10,
        YS = 11
    }

    /// <summary>
    /// 产品类型
    /// </summary>
    public enum PTYPE
    {
        [Description("传秤工具")]
        CCTOOL = 1,
        /// <summary>
        /// Has no Description, so GetEnumDescription keys it by its own name, "BSJ".
        /// </summary>
        BSJ = 2
    }
}
