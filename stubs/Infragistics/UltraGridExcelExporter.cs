// Stand-in for Infragistics' Excel exporter (commercial, not served here): writes the grid's
// visible columns and rows to an .xlsx file through the MiniExcel package.
namespace Infragistics.Win.UltraWinGrid.ExcelExport
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;
    using MiniExcelLibs;

    public class UltraGridExcelExporter
    {
        public void Export(UltraGrid grid, string file)
        {
            var columns = grid.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).OrderBy(c => c.DisplayIndex).ToList();
            var rows = new List<Dictionary<string, object>>();
            foreach (DataGridViewRow row in grid.Rows)
            {
                if (row.Visible && !row.IsNewRow)
                {
                    rows.Add(columns.ToDictionary(c => c.HeaderText, c => row.Cells[c.Index].Value is DBNull ? null : row.Cells[c.Index].Value));
                }
            }

            MiniExcel.SaveAs(file, rows, overwriteFile: true);
        }
    }
}
