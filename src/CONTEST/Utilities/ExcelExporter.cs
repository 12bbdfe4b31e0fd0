/*
 * Writes an UltraGrid's contents to the given file with the grid library's Excel exporter at
 * default settings.
 */
namespace CONTEST.Utilities
{
    using Infragistics.Win.UltraWinGrid;
    using Infragistics.Win.UltraWinGrid.ExcelExport;

    public class ExcelExporter
    {
        public static void Export(UltraGrid grid, string file)
        {
            var exporter = new UltraGridExcelExporter();
            exporter.Export(grid, file);
        }
    }
}
