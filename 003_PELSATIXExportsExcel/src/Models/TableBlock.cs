namespace PELSATIX.Exports.Excel.Models
{
    /// <summary>
    /// A rectangular block of cells, written row by row from its seed cell address.
    /// </summary>
    public sealed class TableBlock : IExcelBlock
    {
        public TableBlock(ExcelCell[,] cells)
        {
            Cells = cells ?? throw new ArgumentNullException(nameof(cells));
        }

        /// <summary>
        /// The cells of the block, indexed [row, column] from zero.
        /// </summary>
        public ExcelCell[,] Cells { get; }

        public int RowCount => Cells.GetLength(0);

        public int ColumnCount => Cells.GetLength(1);

        public ExcelCellAddress? SeedCellAddress { get; set; }
    }
}
