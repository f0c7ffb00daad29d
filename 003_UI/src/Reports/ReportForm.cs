/*
 * Builds a report page from column specs of the form "Property:Header", optionally with a third
 * part. The page has a toolbar (title, optional date range, filter box, buttons), a read-only grid
 * and a totals label. Whenever the form becomes visible or the search button is clicked,
 * RefreshData calls the subclass's Query and binds the result. It then hides rows whose formatted
 * cells do not contain the filter text and sums the marked columns over the rows still visible.
 * Subclasses add buttons through AddButton or AddPrintButton, and read the shown data through
 * Items, Selected, Sum and PrintData.
 */
using BLL;
using Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Utility;

namespace UI
{
    /// <summary>
    /// 报表窗体（嵌在 FrmReport 中）：日期范围、查询、按任一列的文字筛选、一张表格与合计；每次显示时重新查询。
    /// 列为 "属性:标题"，再加 ":sum" 的列在合计中求和。
    /// </summary>
    public abstract class ReportForm : FormBase
    {
        protected readonly DateTimePicker dtpBegin;
        protected readonly DateTimePicker dtpEnd;
        protected readonly TextBox txtSearch;
        protected readonly DataGridView grid;
        private readonly FlowLayoutPanel toolbar;
        private readonly Label lblTotal;
        private readonly Font font = new Font(PublicUtil.DefaultFontName, PublicUtil.DefaultFontSizeMedium, GraphicsUnit.Pixel);
        /// <summary>
        /// Columns whose spec has more than two colon-separated parts; the totals label lists them
        /// in spec order.
        /// </summary>
        private readonly List<DataGridViewColumn> sums = new List<DataGridViewColumn>();

        /// <summary>
        /// Each spec needs at least one colon, because the header is read from the second part.
        /// When byDate is false, the pickers and the "至" label are hidden, but Begin and End still
        /// read the pickers.
        /// </summary>
        protected ReportForm(string title, bool byDate, params string[] columns)
        {
            toolbar = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 48, Padding = new Padding(8, 8, 8, 0) };
            dtpBegin = new DateTimePicker { Name = "dtpBegin", Format = DateTimePickerFormat.Custom, CustomFormat = "yyyy-MM-dd", Font = font, Width = 130, Visible = byDate };
            dtpEnd = new DateTimePicker { Name = "dtpEnd", Format = DateTimePickerFormat.Custom, CustomFormat = "yyyy-MM-dd", Font = font, Width = 130, Visible = byDate };
            txtSearch = new TextBox { Name = "txtSearch", Font = font, Width = 160 };
            toolbar.Controls.AddRange(new Control[]
            {
                new Label { Text = title, Font = new Font(font.FontFamily, PublicUtil.DefaultFontSize18, FontStyle.Bold, GraphicsUnit.Pixel), AutoSize = true, Margin = new Padding(0, 6, 20, 0) },
                dtpBegin, new Label { Text = "至", Font = font, AutoSize = true, Margin = new Padding(0, 8, 0, 0), Visible = byDate }, dtpEnd, txtSearch
            });
            // Added after the filter box. Buttons added by a subclass constructor run after this
            // constructor, so they appear to the right of this one.
            AddButton("btnSearch", "查询", RefreshData);
            grid = new DataGridView
            {
                Name = "grid", Dock = DockStyle.Fill, Font = font, ReadOnly = true, AutoGenerateColumns = false, AllowUserToAddRows = false,
                AllowUserToDeleteRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false, RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, BackgroundColor = Color.White
            };
            // Shows up to three decimals and drops trailing zeros, so 12.500 displays as 12.5.
            grid.DefaultCellStyle.Format = "0.###";
            foreach (string[] column in columns.Select(t => t.Split(':')))
            {
                var col = new DataGridViewTextBoxColumn { Name = column[0], DataPropertyName = column[0], HeaderText = column[1] };
                grid.Columns.Add(col);
                // Any third part marks the column, not only the word "sum". For example,
                // "je:金额:sum" splits into three parts and is totalled.
                if (column.Length > 2)
                {
                    sums.Add(col);
                }
            }
            lblTotal = new Label { Name = "lblTotal", Dock = DockStyle.Bottom, Height = 36, Font = font, TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(8, 0, 0, 0) };
            // The filling grid is added before the bottom label and the top toolbar, so those two
            // take their edges first and the grid fills the space left between them.
            Controls.Add(grid);
            Controls.Add(lblTotal);
            Controls.Add(toolbar);
            // Pressing Enter anywhere in the form clicks the search button, which is found by name
            // in the toolbar.
            AcceptButton = (IButtonControl)toolbar.Controls["btnSearch"];
            FormBorderStyle = FormBorderStyle.None;
            BackColor = Color.White;
            Text = title;
        }

        /// <summary>
        /// The pickers' dates as text; time of day is dropped.
        /// </summary>
        protected string Begin => dtpBegin.Value.ToString("yyyy-MM-dd");

        protected string End => dtpEnd.Value.ToString("yyyy-MM-dd");

        /// <summary>
        /// 报表的行：DataTable 或对象列表
        /// </summary>
        protected abstract object Query();

        protected void AddButton(string name, string text, Action click)
        {
            Button button = new Button { Name = name, Text = text, Font = font, Size = new Size(80, 30) };
            button.Click += (s, e) => click();
            toolbar.Controls.Add(button);
        }

        /// <summary>
        /// 打印类按钮：未打出时提示原因
        /// </summary>
        protected void AddPrintButton(string name, string text, Func<BaseResult> print)
        {
            AddButton(name, text, () =>
            {
                BaseResult br = print();
                if (!br.Success)
                {
                    new Messages(string.Join("\n", br.Message), showNow: true).Dispose();
                }
            });
        }

        /// <summary>
        /// 查询并按筛选文字显示行，合计显示的行
        /// </summary>
        public void RefreshData()
        {
            // Query may return a DataTable or an object list. Binding it replaces whatever rows
            // were shown before.
            grid.DataSource = Query();
            grid.CurrentCell = null;
            string key = txtSearch.Text.Trim();
            // An empty key shows every row. Otherwise a row shows when any cell's formatted text
            // contains the key (a case-sensitive match). Because of the "0.###" format, a value of
            // 3.50 is matched as "3.5", not "3.50".
            Func<DataGridViewRow, bool> shown = row => key == "" || row.Cells.Cast<DataGridViewCell>().Any(c => c.FormattedValue?.ToString().Contains(key) == true);
            // 当前位置的行不能隐藏：位置先移到第一个显示的行，没有显示的行时不再绑定
            DataGridViewRow first = grid.Rows.Cast<DataGridViewRow>().FirstOrDefault(shown);
            if (first == null)
            {
                // With no matching row the grid is unbound. The loop below then sees no rows, and
                // every total becomes 0.
                grid.DataSource = null;
            }
            else
            {
                // Moves the current row through the binding's currency manager, so the first
                // matching row becomes current before the others are hidden.
                BindingContext[grid.DataSource].Position = first.Index;
            }
            foreach (DataGridViewRow row in grid.Rows)
            {
                row.Visible = shown(row);
            }
            // For example, with summed columns 数量 and 金额 this gives "合计  数量：3  金额：12.5".
            lblTotal.Text = "合计  " + string.Join("  ", sums.Select(c => c.HeaderText + "：" + Sum(c.Name).ToString("0.###")));
        }

        protected decimal Sum(string column)
        {
            // Only visible rows count. DBNull and null count as 0; text that is not a number makes
            // Convert.ToDecimal throw.
            return Rows().Sum(r => Convert.ToDecimal(r.Cells[column].Value is DBNull ? 0 : r.Cells[column].Value ?? 0));
        }

        private IEnumerable<DataGridViewRow> Rows()
        {
            return grid.Rows.Cast<DataGridViewRow>().Where(r => r.Visible);
        }

        /// <summary>
        /// 显示的行（对象列表的报表）
        /// </summary>
        protected List<T> Items<T>()
        {
            // OfType drops items that are not T. A DataTable-bound report yields DataRowView
            // items, so it returns an empty list for an entity type.
            return Rows().Select(r => r.DataBoundItem).OfType<T>().ToList();
        }

        /// <summary>
        /// 选中行某列的值（表的报表）
        /// </summary>
        protected string Selected(string column)
        {
            // Returns null when there is no current row or when the report is bound to an object
            // list rather than a table.
            return (grid.CurrentRow?.DataBoundItem as DataRowView)?[column]?.ToString();
        }

        /// <summary>
        /// 报表打印的表头与行（Print_SY、Print_SpSaleTotal）
        /// </summary>
        protected Hashtable PrintData(object list)
        {
            // The print time goes under "date"; the picked range goes under "datebegin" and
            // "dateend" even when the pickers are hidden.
            return new Hashtable { { "title", Text }, { "date", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") }, { "datebegin", Begin }, { "dateend", End }, { "list", list } };
        }

        /// <summary>
        /// Querying on every show keeps a report that is embedded and shown again up to date.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (Visible)
            {
                RefreshData();
            }
        }
    }
}
