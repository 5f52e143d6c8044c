/*
 * One-based row and column position, checked against the worksheet limits of 1048576 rows and
 * 16384 columns that placement code also compares against.
 */
namespace PELSATIX.Exports.Excel.Models;

public readonly record struct ExcelCellAddress
{
    public const int MaximumRow = 1048576;
    public const int MaximumColumn = 16384;

    public ExcelCellAddress(int row, int column)
    {
        if (row is < 1 or > MaximumRow)
        {
            throw new ArgumentOutOfRangeException(nameof(row));
        }

        if (column is < 1 or > MaximumColumn)
        {
            throw new ArgumentOutOfRangeException(nameof(column));
        }

        Row = row;
        Column = column;
    }

    public int Row { get; }

    public int Column { get; }
}
