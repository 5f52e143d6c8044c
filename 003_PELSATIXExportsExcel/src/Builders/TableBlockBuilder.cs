using System;
using System.Collections.Generic;
using System.Linq;
using PELSATIX.Exports.Excel.Models;

namespace PELSATIX.Exports.Excel.Builders
{
    /// <summary>
    /// Builder for dynamically building instances of <see cref="TableBlock"/>.
    /// </summary>
    public sealed class TableBlockBuilder
    {
        /// <summary>
        /// Adds a new, inner row to the table block.
        /// </summary>
        /// <param name="data"> The row data to add. </param>
        /// <param name="style"> The <see cref="ExcelCellStyle"/> to apply to each cell in the row before adding it. </param>
        /// <returns> The current instance. </returns>
        public TableBlockBuilder AddNewRow(IEnumerable<ExcelCell> data, ExcelCellStyle? style = null)
        {
            ArgumentNullException.ThrowIfNull(data);

            var cells = data
                .Select(cell =>
                {
                    var copy = cell.Copy();
                    // The style is set on the result of Copy rather than on the caller's cell.
                    copy.Style = ExcelCellStyle.Merge(style, copy.Style);
                    return copy;
                })
                .ToList();

            _rows.Add(cells);
            return this;
        }

        /// <summary>
        /// Modifies an existing inner column of the table block, potentially adding it to the table if it doesn't already exist.
        /// </summary>
        /// <param name="columnIndex"> The index of the column to modify (or add). </param>
        /// <param name="data"> The column data to add. </param>
        /// <param name="overwriteExistingData"> Whether or not to overwrite existing cell data in the column. </param>
        /// <param name="style"> The <see cref="ExcelCellStyle"/> to apply to each cell in the column before introducing or modifying it in the table. </param>
        /// <returns> The current instance. </returns>
        /// <exception cref="ArgumentOutOfRangeException"> <paramref name="columnIndex"/> was out of range. </exception>
        public TableBlockBuilder ModifyColumn(int columnIndex, IEnumerable<ExcelCell> data, bool overwriteExistingData, ExcelCellStyle? style = null)
        {
            if (columnIndex < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(columnIndex));
            }

            ArgumentNullException.ThrowIfNull(data);

            var cells = data.Select(cell => cell.Copy()).ToList();

            // A column longer than the table appends empty rows. Rows past the end of the data are
            // left untouched, so rows may differ in length.
            while (_rows.Count < cells.Count)
            {
                _rows.Add([]);
            }

            for (var i = 0; i < cells.Count; i++)
            {
                var currentRow = _rows[i];

                // Pads a short row with blank cells up to columnIndex so the index is valid. For
                // example, a row of 1 cell with columnIndex 3 gets 3 blanks.
                while (currentRow.Count <= columnIndex)
                {
                    currentRow.Add(ExcelCell.Blank());
                }

                // Without overwrite, only blank cells take the new value. Non-blank content is
                // kept, and those cells get neither the new cell's style nor the style argument.
                if (overwriteExistingData || currentRow[columnIndex].Content is ExcelCellContent.Blank)
                {
                    var existingStyle = currentRow[columnIndex].Style;

                    var newCell = cells[i];
                    newCell.Style = ExcelCellStyle.Merge(existingStyle, newCell.Style, style);
                    currentRow[columnIndex] = newCell;
                }
            }

            return this;
        }

        /// <summary>
        /// Applies styling properties to a row.
        /// </summary>
        /// <param name="rowIndex"> The index of the row to modify. </param>
        /// <param name="style"> The <see cref="ExcelCellStyle"/> to apply. </param>
        /// <returns> The current instance. </returns>
        /// <exception cref="ArgumentOutOfRangeException"> <paramref name="rowIndex"/> was out of range. </exception>
        public TableBlockBuilder SetRowStyle(int rowIndex, ExcelCellStyle style)
        {
            ArgumentNullException.ThrowIfNull(style);

            if (rowIndex < 0 || rowIndex >= _rows.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(rowIndex));
            }

            // Styles only cells the row holds now. Blanks added later by ModifyColumn or by Build
            // do not get this style.
            foreach (var cell in _rows[rowIndex])
            {
                cell.Style = ExcelCellStyle.Merge(cell.Style, style);
            }

            return this;
        }

        /// <summary>
        /// Builds the current state of the builder into an instance of <see cref="TableBlock"/>.
        /// </summary>
        /// <returns> The built <see cref="TableBlock"/>. </returns>
        public TableBlock Build()
        {
            var rowCount = _rows.Count;
            // Max throws on an empty sequence, so an empty builder builds a 0 by 0 table.
            var columnCount = _rows.Count == 0 ? 0 : _rows.Max(row => row.Count);

            // fill any holes in the inner list
            var cells = new ExcelCell[rowCount, columnCount];

            for (var rowIndex = 0; rowIndex < rowCount; rowIndex++)
            {
                for (var columnIndex = 0; columnIndex < columnCount; columnIndex++)
                {
                    // Rows shorter than the longest row are padded with blanks here, which makes
                    // the table rectangular.
                    cells[rowIndex, columnIndex] = columnIndex < _rows[rowIndex].Count
                        ? _rows[rowIndex][columnIndex].Copy()
                        : ExcelCell.Blank();
                }
            }

            return new TableBlock(cells);
        }

        private readonly List<List<ExcelCell>> _rows = [];
    }
}
