using System.Collections.Generic;

namespace PELSATIX.Exports.Excel.Models
{
    /// <summary>
    /// Optional settings for formatting an Excel worksheet.
    /// </summary>
    /// <param name="HideGridlines"> Whether or not gridlines should be hidden. </param>
    /// <param name="FrozenRowCount"> The number of rows to freeze at the top of the worksheet. </param>
    /// <param name="ColumnWidths"> The column widths of specific columns within the worksheet. </param>
    public sealed record ExcelWorksheetOptions(
        bool HideGridlines = false,
        int FrozenRowCount = 0,
        IReadOnlyDictionary<int, double>? ColumnWidths = null);
}
