/*
 * Base for list pages: a toolbar with title, search box and button above a read-only, single-row
 * grid. Subclasses pass "property:header" column specs and implement Rows. RefreshData reads Rows
 * and keeps each row where any listed property's text contains the trimmed search text, then binds
 * the result. It runs on the search button, on Enter through AcceptButton, and whenever the page
 * becomes visible.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Utility;

namespace UI
{
    /// <summary>
    /// 列表页面：标题、查询框与表格；每次显示时从本机库重读，查询框按任一列包含的文字筛选
    /// </summary>
    public abstract class ListPage<T> : FormBase
    {
        /// <summary>
        /// Protected so subclasses can add controls; FrmOrderList adds its accept button here and a
        /// column to grid.
        /// </summary>
        protected readonly FlowLayoutPanel toolbar;
        protected readonly TextBox txtSearch;
        protected readonly DataGridView grid;
        /// <summary>
        /// Property names from the column specs; the search looks them up on T by reflection.
        /// </summary>
        private readonly string[] fields;

        protected ListPage(string title, params string[] columns)
        {
            Font font = new Font(PublicUtil.DefaultFontName, PublicUtil.DefaultFontSizeMedium, GraphicsUnit.Pixel);
            toolbar = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 48, Padding = new Padding(8, 8, 8, 0) };
            Label lblTitle = new Label { Text = title, Font = new Font(font.FontFamily, PublicUtil.DefaultFontSize18, FontStyle.Bold, GraphicsUnit.Pixel), AutoSize = true, Margin = new Padding(0, 6, 20, 0) };
            txtSearch = new TextBox { Name = "txtSearch", Font = font, Width = 220 };
            Button btnSearch = new Button { Name = "btnSearch", Text = "查询", Font = font, Size = new Size(80, 30) };
            btnSearch.Click += (s, e) => RefreshData();
            toolbar.Controls.AddRange(new Control[] { lblTitle, txtSearch, btnSearch });
            grid = new DataGridView
            {
                Name = "grid", Dock = DockStyle.Fill, Font = font, ReadOnly = true, AutoGenerateColumns = false, AllowUserToAddRows = false,
                AllowUserToDeleteRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false, RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, BackgroundColor = Color.White
            };
            // 列为 "属性:标题"
            fields = columns.Select(t => t.Split(':')[0]).ToArray();
            // Each spec needs a ':' because Split(':')[1] is read as the header.
            foreach (string column in columns)
            {
                grid.Columns.Add(new DataGridViewTextBoxColumn { Name = column.Split(':')[0], DataPropertyName = column.Split(':')[0], HeaderText = column.Split(':')[1] });
            }
            // The grid is added before the toolbar, so the Top toolbar is docked first and the
            // Fill grid takes the rest.
            Controls.Add(grid);
            Controls.Add(toolbar);
            AcceptButton = btnSearch;
            BackColor = Color.White;
            Text = title;
        }

        /// <summary>
        /// 本机库中的全部行
        /// </summary>
        protected abstract IEnumerable<T> Rows();

        public void RefreshData()
        {
            string key = txtSearch.Text.Trim();
            // An empty key keeps every row. Contains is case-sensitive, and a name that is not a
            // property of T, or a null value, simply fails for that field. Example: key "138"
            // keeps a row whose phone is "13800001111".
            grid.DataSource = Rows().Where(row => key == "" || fields.Any(f => typeof(T).GetProperty(f)?.GetValue(row)?.ToString().Contains(key) == true)).ToList();
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            // Reloads on each show, so returning to the page picks up changes made elsewhere.
            if (Visible)
            {
                RefreshData();
            }
        }
    }
}
