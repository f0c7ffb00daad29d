/*
 * Builds the checkout line grid inside a given parent and keeps a separate total label in step
 * with it. The constructor creates five read-only columns bound by property name to Line fields.
 * Fill rebinds the grid to a copy of the lines and writes their summed je_ys to the label.
 */
using Model;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Utility;

namespace UI
{
    /// <summary>
    /// 收银行表格（品名、条码、数量、单价、金额）与合计
    /// </summary>
    public class LineTableBuild
    {
        public readonly DataGridView grid;
        private readonly Label _lblTotal;

        public LineTableBuild(Control parent, Label lblTotal)
        {
            _lblTotal = lblTotal;
            grid = new DataGridView
            {
                Name = "gridLines", Dock = DockStyle.Fill, ReadOnly = true, AutoGenerateColumns = false, AllowUserToAddRows = false, RowHeadersVisible = false,
                Font = new Font(PublicUtil.DefaultFontName, PublicUtil.DefaultFontSizeMedium, GraphicsUnit.Pixel),
                SelectionMode = DataGridViewSelectionMode.FullRowSelect, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, BackgroundColor = Color.White
            };
            // Each entry is "property:header"; the header text goes through LangUtil for
            // translation.
            foreach (var column in new[] { "mc:品名", "barcode:条码", "sl:数量", "dj:单价", "je_ys:金额" })
            {
                grid.Columns.Add(new DataGridViewTextBoxColumn { Name = column.Split(':')[0], DataPropertyName = column.Split(':')[0], HeaderText = LangUtil.GetLanguageText(column.Split(':')[1]) });
            }
            parent.Controls.Add(grid);
        }

        public void Fill(List<Line> lines)
        {
            // ToList binds a new list object, so the grid rebinds even when the same list is
            // passed again after changes.
            grid.DataSource = lines.ToList();
            // An empty list sums to 0 and shows "0.00"; for 1.5 and 2.25 it shows "3.75".
            _lblTotal.Text = lines.Sum(t => t.je_ys).ToString("0.00");
        }
    }
}
