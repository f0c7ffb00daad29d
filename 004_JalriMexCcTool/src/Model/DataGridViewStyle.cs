/*
 * Holds one saved grid column layout: its name, width and display position, with an Id string.
 */
namespace JalriMex.CcTool.Model
{
  /// <summary>
  /// 表格列布局（DgvConfig 中保存）
  /// </summary>
  public class DataGridViewStyle
  {
    public string Id { get; set; }

    public string ColumnName { get; set; }

    public int ColumnWidth { get; set; }

    public int DisplayIndex { get; set; }
  }
}
