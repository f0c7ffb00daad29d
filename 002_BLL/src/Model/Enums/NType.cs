/*
 * Barcode kinds with explicit numbers, so stored values stay stable.
 */
namespace Model.Enums
{
    /// <summary>
    /// 条码类型
    /// </summary>
    public enum NType
    {
        CODE_128 = 0,
        EAN_13 = 1,
        QR_CODE = 2,
    }
}
