using System.Collections.Generic;

namespace PELSATIX.Exports.Excel.Models
{
    /// <summary>
    /// Represents an Excel document to be written out.
    /// </summary>
    /// <param name="Worksheets"> The worksheets in the document. </param>
    public sealed record ExcelDocument(IReadOnlyList<ExcelWorksheetDefinition> Worksheets);
}
