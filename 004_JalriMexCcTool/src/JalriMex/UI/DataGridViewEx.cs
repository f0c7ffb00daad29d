/*
 * Extends a base grid with a generic Fill that binds a list, builds and configures its columns
 * from model property attributes, and restores column widths and order saved earlier. When the
 * user resizes or moves a column, ColumnChanged records it in the shared StyleUtil._dgv_style_list
 * and writes that list as JSON to DirUtil.DgvConfig. Fill reads the same list back, keyed by the
 * parent form name plus the grid name. A column named "check" gets a painted header check box
 * whose state is the static CheckBoxState.check, shared by every grid, and CellClick keeps rows
 * and header in step.
 */
using JalriMex.CcTool.Model;
using JalriMex.CcTool.Utility;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Model;
using System.Windows.Forms.Utility;

namespace JalriMex.UI
{
    /// <summary>
    /// 继承DataGridView
    /// </summary>
    public class DataGridViewEx : System.Windows.Forms.DataGridViewEx
    {
        /// <summary>
        /// 整体赋值
        /// </summary>
        private bool init = false;

        /// <summary>
        /// 点击整行表格时整行选中
        /// </summary>
        public bool EveryCellSelect { get; set; }

        /// <summary>
        /// 绑定表格数据源并自动添加列
        /// </summary>
        /// <param name="list">表格数据源</param>
        /// <param name="comboBoxs">下拉列表</param>
        /// <param name="buttons">按钮列</param>
        /// <param name="hideColumns">需要隐藏的列名</param>
        public void Fill<T>(List<T> list, bool edit = false, List<DataGridViewComboBoxColumn> comboBoxs = null, List<DataGridViewButtonColumn> buttons = null, string hideColumns = "")
        {
            try
            {
                // Each of these early returns skips the finally block's effect only in that init
                // was never raised; the grid keeps whatever it showed before.
                if (dgv.IsDisposed)
                    return;

                if (list == null)
                    return;

                init = true;
                dgv.AllowUserToOrderColumns = true; //允许调整列顺序    
                dgv.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None; //手动设置列宽
                dgv.DataSource = null;
                dgv.Columns.Clear();
                dgv.DataSource = new SortBindingList<T>(list);

                // Combo box and button columns are added after binding, so they follow the
                // generated columns in the collection.
                if (comboBoxs != null)
                {
                    foreach (DataGridViewComboBoxColumn column in comboBoxs)
                    {
                        dgv.Columns.Add(column);
                    }
                }
                if (buttons != null)
                {
                    foreach (DataGridViewButtonColumn button in buttons)
                    {
                        dgv.Columns.Add(button);
                    }
                }
                for (int i = 0; i < dgv.Rows.Count; i++)
                {
                    for (int j = 0; j < dgv.Columns.Count; j++)
                    {
                        if (dgv.Rows[i].Cells[j] is DataGridViewComboBoxCell cell)
                        {
                            // Each combo cell takes its starting value from the cell in the same
                            // row whose column name equals the combo's ValueMember, so a bound
                            // property with that exact name must exist. The cell is editable only
                            // when edit is true.
                            cell.Value = dgv.Rows[i].Cells[cell.ValueMember].Value;
                            dgv[j, i].ReadOnly = !edit;
                        }
                    }
                }
                // Every column that is not a combo box column, button columns included, starts
                // hidden. The attribute loop below shows only the properties it configures, so a
                // bound property without a model attribute stays hidden.
                for (int i = 0; i < dgv.ColumnCount; i++)
                {
                    if (!(dgv.Columns[i] is DataGridViewComboBoxColumn))
                    {
                        dgv.Columns[i].Visible = false;
                    }
                }

                // Each attributed property is matched to the generated column of the same name. It
                // gets its frozen state, read-only state, localized header, alignment, visibility
                // and width from the attribute. The serial number column "xh" is excluded from
                // sorting because DataGridView_Sorted renumbers it.
                foreach (var item in ReflectUtil.GetModelAttribute<T>())
                {
                    var prop = item.Key;
                    var att = item.Value;
                    var column = dgv.Columns[prop.Name];
                    if (prop.Name.ToLower().Equals("xh"))
                    {
                        column.SortMode = DataGridViewColumnSortMode.NotSortable; //禁用排序功能
                    }
                    if (att.Frozen)
                    {
                        column.Frozen = true;
                        column.Resizable = DataGridViewTriState.False;
                        column.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;//不允许调整自动宽度
                    }
                    // A column is editable only when all three hold: Fill was called with edit
                    // true, the attribute is not ReadOnly, and the property is not the primary
                    // key. For example, with edit false every attributed column becomes read-only.
                    if (!att.ReadOnly & edit && !att.IsPKey)
                    {
                        column.ReadOnly = false;
                    }
                    else
                    {
                        column.ReadOnly = true;
                    }
                    column.HeaderCell.Value = att.Name.ToLang();
                    column.DefaultCellStyle.Alignment = att.Alignment;
                    column.Visible = att.Visible;
                    column.Width = att.Width;
                }

                // 恢复 ColumnChanged 保存的列宽与列顺序
                string id = (ParentForm?.Name + Name).ToLower();
                // Saved entries are applied in ascending DisplayIndex order. A column is matched
                // by DataPropertyName, and an entry is skipped when its index no longer fits: a
                // saved index 7 is ignored on a grid with 5 columns.
                foreach (var style in StyleUtil._dgv_style_list.Where(t => t.Id == id).OrderBy(t => t.DisplayIndex))
                {
                    var column = dgv.Columns.Cast<DataGridViewColumn>().FirstOrDefault(t => t.DataPropertyName == style.ColumnName);
                    if (column != null && style.DisplayIndex < dgv.Columns.Count)
                    {
                        column.Width = style.ColumnWidth;
                        column.DisplayIndex = style.DisplayIndex;
                    }
                }

                // Names are matched with a comma on each side, so the list must also start and end
                // with a comma. For example, ",id,code," hides "id" and "code", while "id,code"
                // hides neither.
                if (!string.IsNullOrEmpty(hideColumns))
                {
                    for (int i = 0; i < dgv.ColumnCount; i++)
                    {
                        if (hideColumns.Contains("," + dgv.Columns[i].Name + ","))
                        {
                            dgv.Columns[i].Visible = false;
                        }
                    }
                }

                // The header text reads the localized "全不选" unless some row has a false check
                // value, in which case it reads "全选". When check is a checkbox column, the block
                // below replaces this header cell, so this text remains only for check columns of
                // another type.
                if (dgv.Rows.Count > 0 && dgv.Columns.Contains("check"))
                {
                    dgv.Columns["check"].HeaderCell.Value = "全不选".ToLang();
                    for (int i = 0; i < dgv.Rows.Count; i++)
                    {
                        // Only a false check value counts as unticked here and in the loop below;
                        // a null one (the new row) is passed over.
                        if (false.Equals(dgv.Rows[i].Cells["check"].Value))
                        {
                            dgv.Columns["check"].HeaderCell.Value = "全选".ToLang();
                            break;
                        }
                    }
                }

                if (dgv.Columns.Contains("check"))
                {
                    if (dgv.Columns["check"] is DataGridViewCheckBoxColumn checkBoxColumn)
                    {
                        // A new header cell that paints a check box replaces the original one. Its
                        // value is set to blanks so that no caption is drawn under the glyph.
                        checkBoxColumn.HeaderCell = new DataGridViewCheckBoxHeaderCell();
                        checkBoxColumn.HeaderCell.Value = "      ";
                        checkBoxColumn.Width = 60;

                        bool check = true;
                        foreach (DataGridViewRow item in dgv.Rows)
                        {
                            if (false.Equals(item.Cells["check"].Value))
                            {
                                check = false;
                                break;
                            }
                        }

                        // The header shows checked only when the grid has rows and none of them is
                        // false; an empty grid always shows unchecked.
                        CheckBoxState.check = check && dgv.Rows.Count > 0;
                        dgv.InvalidateCell(dgv.Columns["check"].HeaderCell);
                    }
                }

                try
                {
                    // The visible column widths are added up. This decides whether the grid is
                    // wide enough to stretch the columns, and it records each width by column
                    // name.
                    int width = 0;
                    List<DataGridViewStyle> styles = new List<DataGridViewStyle>();
                    foreach (DataGridViewColumn item in dgv.Columns)
                    {
                        if (item.Visible)
                        {
                            width += item.Width;
                            styles.Add(new DataGridViewStyle { ColumnWidth = item.Width, ColumnName = item.Name });
                        }
                    }

                    // Fill mode is chosen only when the grid is more than 20 pixels wider than the
                    // total. For example, 800 wide against a total of 600 gives Fill (800 > 620),
                    // while a total of 790 keeps None (800 > 810 is false).
                    dgv.AutoSizeColumnsMode = dgv.Width > width + 20 ? DataGridViewAutoSizeColumnsMode.Fill : DataGridViewAutoSizeColumnsMode.None;
                    // After switching to Fill, each visible column is given back the width
                    // recorded before the switch.
                    if (styles.Any() && dgv.AutoSizeColumnsMode == DataGridViewAutoSizeColumnsMode.Fill)
                    {
                        foreach (DataGridViewColumn item in dgv.Columns)
                        {
                            var style = styles.FirstOrDefault(t => t.ColumnName == item.Name);
                            if (style != null)
                            {
                                item.Width = style.ColumnWidth;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                init = false;
            }

        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public DataGridViewEx()
        {
            // An empty DataError handler counts as a handler, so the grid does not show its
            // default error dialog for bad cell values.
            dgv.DataError += new DataGridViewDataErrorEventHandler((_o, _e) => { });
            // Selection colors are copied from the normal colors, so selected cells look the same
            // as unselected ones.
            dgv.CellFormatting += new DataGridViewCellFormattingEventHandler((_o, _e) =>
            {
                _e.CellStyle.SelectionForeColor = _e.CellStyle.ForeColor;
                _e.CellStyle.SelectionBackColor = _e.CellStyle.BackColor;
            });
            dgv.CellClick += DataGridView_CellClick;
            dgv.Sorted += DataGridView_Sorted;
            dgv.ColumnWidthChanged += DataGridView_ColumnWidthChanged;
            dgv.ColumnDisplayIndexChanged += DataGridView_ColumnDisplayIndexChanged;
            dgv.GridColor = Color.FromArgb(240, 240, 240);
        }


        /// <summary>
        /// 单列显示位置改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGridView_ColumnDisplayIndexChanged(object sender, DataGridViewColumnEventArgs e)
        {
            ColumnChanged(sender, e);
        }

        /// <summary>
        /// 单列宽度改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGridView_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            ColumnChanged(sender, e);
        }

        /// <summary>
        /// 列改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ColumnChanged(object sender, DataGridViewColumnEventArgs e)
        {
            try
            {
                // Changes made while Fill runs are not recorded.
                if (init)
                    return;

                // The id matches the one Fill builds, so the entry saved here is the one Fill
                // restores for the same form and grid.
                string id = (ParentForm.Name + Name).ToLower();
                DataGridViewStyle style = new DataGridViewStyle { Id = id, ColumnName = e.Column.DataPropertyName, ColumnWidth = e.Column.Width, DisplayIndex = e.Column.DisplayIndex };
                // Each grid and column pair holds at most one entry: the old one is removed before
                // the new width and display index are added. The whole list is then written out,
                // sorted by display index.
                var remove = StyleUtil._dgv_style_list.FirstOrDefault(t => t.Id == style.Id && t.ColumnName == style.ColumnName);
                if (remove != null)
                {
                    StyleUtil._dgv_style_list.Remove(remove);
                }
                StyleUtil._dgv_style_list.Add(style);
                TextUtil.WriteToFile(DirUtil.DgvConfig, JsonConvert.SerializeObject(StyleUtil._dgv_style_list.OrderBy(t => t.DisplayIndex)), true);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// 列排序
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGridView_Sorted(object sender, EventArgs e)
        {
            // After any sort, the "xh" cells are renumbered 1, 2, 3… in the rows' new order, so
            // the serial numbers always run top to bottom.
            if (dgv.Columns.Contains("xh"))
            {
                int index = 0;
                foreach (DataGridViewRow row in dgv.Rows)
                {
                    index++;
                    row.Cells["xh"].Value = index;
                }
            }
        }

        /// <summary>
        /// 点击单元格，切换复选列状态并同步表头复选框
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void DataGridView_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (dgv.Columns.Contains("check"))
            {
                // With EveryCellSelect set, clicking any cell of a row other than the check cell
                // toggles that row's check box. A null check value leaves the row unchanged, and
                // a row header click (column -1) toggles nothing.
                if (e.RowIndex >= 0 && e.ColumnIndex >= 0
                    //排除复选列
                    && dgv.Columns[e.ColumnIndex].Name != "check"
                    && EveryCellSelect == true)
                {
                    if (!dgv.Columns.Contains("check"))
                        return;

                    var cell = dgv.Rows[e.RowIndex].Cells["check"];
                    if (cell.Value == null)
                        return;
                    if (dgv.Columns[e.ColumnIndex].Name != dgv.Columns["check"].Name)
                    {
                        if (cell.Value.Equals(false))
                        {
                            cell.Value = true;
                        }
                        else if (cell.Value.Equals(true))
                        {
                            cell.Value = false;

                        }
                    }
                }

                // Clicking the check column's header flips the shared state, repaints the header
                // glyph, then sets every row's check value to the new state.
                if (e.RowIndex == -1 && e.ColumnIndex >= 0 && dgv.Columns["check"] is DataGridViewCheckBoxColumn && dgv.Columns[e.ColumnIndex].Name == "check")
                {
                    CheckBoxState.check = !CheckBoxState.check;
                    dgv.InvalidateCell(dgv.Columns["check"].HeaderCell);//刷新表头复选框状态

                    bool check = CheckBoxState.check;
                    foreach (var row in dgv.Rows)
                    {
                        ((DataGridViewRow)row).Cells["check"].Value = check;
                    }
                }
                //表格单选
                else if (e.RowIndex > -1)
                {
                    // After any row click, the header checkbox is recomputed: it is checked only
                    // when no row is unchecked (a null check value, e.g. the new row, is passed
                    // over), and it is repainted only when the state changes.
                    bool check = true;
                    foreach (var row in dgv.Rows)
                    {
                        if (false.Equals(((DataGridViewRow)row).Cells["check"].Value))
                        {
                            check = false;
                            break;
                        }
                    }
                    // The header is updated and repainted only when the recomputed value differs
                    // from the shared flag.
                    if (check && !CheckBoxState.check)
                    {
                        CheckBoxState.check = true;
                        dgv.InvalidateCell(dgv.Columns["check"].HeaderCell);//刷新表头复选框状态
                    }
                    else if (!check && CheckBoxState.check)
                    {
                        CheckBoxState.check = false;
                        dgv.InvalidateCell(dgv.Columns["check"].HeaderCell);//刷新表头复选框状态
                    }
                }
            }
        }
    }

    /// <summary>
    /// 表头复选框
    /// </summary>
    public class DataGridViewCheckBoxHeaderCell : DataGridViewColumnHeaderCell
    {
        System.Windows.Forms.VisualStyles.CheckBoxState checkBoxState = System.Windows.Forms.VisualStyles.CheckBoxState.UncheckedNormal;
        private Point checkBoxLocation;
        private Size checkBoxSize;
        private Point _cellLocation;

        /// <summary>
        /// Draws the normal header first, then a check box glyph centered in the cell. The glyph is
        /// checked or unchecked according to the static CheckBoxState.check, so every such header
        /// shows the same state.
        /// </summary>
        protected override void Paint(
            System.Drawing.Graphics graphics,
            System.Drawing.Rectangle clipBounds,
            System.Drawing.Rectangle cellBounds,
            int rowIndex,
            DataGridViewElementStates dataGridViewElementState,
            object value,
            object formattedValue,
            string errorText,
            DataGridViewCellStyle cellStyle,
            DataGridViewAdvancedBorderStyle advancedBorderStyle,
            DataGridViewPaintParts paintParts)
        {
            //重写Paint方法，使得DataGridView的列头显示复选框
            base.Paint(graphics, clipBounds, cellBounds,
                rowIndex, dataGridViewElementState, value,
                formattedValue, errorText, cellStyle,
                advancedBorderStyle, paintParts);
            //计算出复选框位置
            Point p = new Point();
            Size s = CheckBoxRenderer.GetGlyphSize(graphics, System.Windows.Forms.VisualStyles.CheckBoxState.UncheckedNormal);
            // Centering example: a cell at x 100 with width 60 and a 13 pixel glyph gives 100 + 30
            // - 6 - 1 = 123.
            p.X = cellBounds.Location.X +
                (cellBounds.Width / 2) - (s.Width / 2) - 1;
            p.Y = cellBounds.Location.Y +
                (cellBounds.Height / 2) - (s.Height / 2);
            _cellLocation = cellBounds.Location;
            checkBoxLocation = p;
            checkBoxSize = s;

            //全选
            if (CheckBoxState.check)
            {
                checkBoxState = System.Windows.Forms.VisualStyles.CheckBoxState.CheckedNormal;
            }
            else
            {
                checkBoxState = System.Windows.Forms.VisualStyles.CheckBoxState.UncheckedNormal;
            }
            CheckBoxRenderer.DrawCheckBox(graphics, checkBoxLocation, checkBoxState);
        }
    }

    /// <summary>
    /// 表头复选框状态
    /// </summary>
    public class CheckBoxState
    {
        /// <summary>
        /// Static, so a single value is shared by all grids and header cells in the process. Fill
        /// and CellClick write it, and the header Paint reads it.
        /// </summary>
        public static bool check { get; set; }
    }
}
