using System.Collections.Generic;
using PELSATIX.Exports.Excel.Placement;

namespace PELSATIX.Exports.Excel.Models
{
    /// <summary>
    /// Represents a worksheet to be written out: its name, blocks and options.
    /// </summary>
    /// <param name="Name"> The name of the worksheet. </param>
    /// <param name="Blocks"> The <see cref="IExcelBlock"/>s to be placed into the worksheet. </param>
    /// <param name="PlacementStrategy"> The <see cref="IExcelBlockPlacementStrategy"/> to use for positioning the blocks. </param>
    /// <param name="StartingAddress"> The upper-left-most cell address of the worksheet to start writing the blocks to. </param>
    /// <param name="Options"> Optional settings for formatting the worksheet. </param>
    public sealed record ExcelWorksheetDefinition(
        string Name,
        IReadOnlyList<IExcelBlock> Blocks,
        IExcelBlockPlacementStrategy PlacementStrategy,
        ExcelCellAddress StartingAddress,
        ExcelWorksheetOptions? Options = null);
}
