using System.Diagnostics.CodeAnalysis;

namespace PELSATIX.Exports.Excel.Models
{
    /// <summary>
    /// Represents a rectangular chunk of Excel cells.
    /// </summary>
    public interface IExcelBlock
    {
        /// <summary>
        /// The number of rows in the block.
        /// </summary>
        public int RowCount { get; }

        /// <summary>
        /// The number of columns in the block.
        /// </summary>
        public int ColumnCount { get; }

        /// <summary>
        /// The first cell address of the block.
        /// </summary>
        [SuppressMessage("Usage", "CA2227:Collection properties should be read only", Justification="To be set by a block placement strategy instance.")]
        public ExcelCellAddress? SeedCellAddress { get; set; }
    }
}
