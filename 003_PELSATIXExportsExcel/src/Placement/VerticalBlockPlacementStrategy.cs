/*
 * Stacks blocks down one column, giving each block its seed address in order and leaving a fixed
 * gap of empty rows between blocks. Placement stops with an exception at the first block that
 * would cross the worksheet limits, and blocks already placed keep their new addresses.
 */
using PELSATIX.Exports.Excel.Models;

namespace PELSATIX.Exports.Excel.Placement;

public sealed class VerticalBlockPlacementStrategy : IExcelBlockPlacementStrategy
{
    private readonly int _rowGap;

    public VerticalBlockPlacementStrategy(int rowGap)
    {
        if (rowGap < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(rowGap));
        }

        _rowGap = rowGap;
    }

    public void Place(IReadOnlyList<IExcelBlock> blocks, ExcelCellAddress startingAddress)
    {
        ArgumentNullException.ThrowIfNull(blocks);

        // A long keeps the running row and end sums from overflowing int before they are checked
        // against the limits.
        long nextRow = startingAddress.Row;
        foreach (var block in blocks)
        {
            ArgumentNullException.ThrowIfNull(block);
            // A block with no rows or columns is checked as one cell, so a block of 4 rows
            // starting at row 1048574 ends at 1048577 and is rejected.
            var endingRow = nextRow + Math.Max(block.RowCount - 1, 0);
            var endingColumn = (long)startingAddress.Column + Math.Max(block.ColumnCount - 1, 0);
            // After several gaps, nextRow alone can pass the limit, even for a block with no rows.
            if (nextRow > ExcelCellAddress.MaximumRow
                || endingRow > ExcelCellAddress.MaximumRow
                || endingColumn > ExcelCellAddress.MaximumColumn)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(blocks),
                    "The placed block would exceed Excel worksheet bounds.");
            }

            block.SeedCellAddress = new ExcelCellAddress((int)nextRow, startingAddress.Column);
            // With 3 rows and a gap of 2, a block at row 10 puts the next one at row 15. A block with
            // no rows still holds its seed row.
            nextRow += Math.Max(block.RowCount, 1) + _rowGap;
        }
    }
}
