using System.Collections.Generic;
using PELSATIX.Exports.Excel.Models;

namespace PELSATIX.Exports.Excel.Placement
{
    /// <summary>
    /// Represents a strategy for arranging <see cref="IExcelBlock"/> instances in preparation for writing them to an Excel worksheet.
    /// </summary>
    public interface IExcelBlockPlacementStrategy
    {
        /// <summary>
        /// Places the blocks along the worksheet.
        /// </summary>
        /// <param name="blocks"> The blocks to place. </param>
        /// <param name="startingAddress"> The absolute upper-left cell address of the worksheet to start placing the blocks at. </param>
        public void Place(IReadOnlyList<IExcelBlock> blocks, ExcelCellAddress startingAddress);
    }
}
