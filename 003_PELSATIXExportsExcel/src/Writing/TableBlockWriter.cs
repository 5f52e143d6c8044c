/*
 * Writes a TableBlock into a ClosedXML worksheet, cell by cell, at offsets from the block's seed
 * address. ExcelDocumentWriter selects it through CanWrite and then calls Write. For each cell the
 * content is written first and the style is applied after it. Blank cells without a style are
 * skipped, so they are never touched in the worksheet.
 */
using System.Globalization;
using PELSATIX.Exports.Excel.Models;
using ClosedXML.Excel;

namespace PELSATIX.Exports.Excel.Writing;

internal sealed class TableBlockWriter : IExcelBlockWriter
{
    public bool CanWrite(IExcelBlock block) => block is TableBlock;

    public void Write(IXLWorksheet worksheet, IExcelBlock block)
    {
        ArgumentNullException.ThrowIfNull(worksheet);

        if (block is not TableBlock table)
        {
            throw new ArgumentException(
                $"Blocks of type {block.GetType().FullName} are not supported.",
                nameof(block));
        }

        // The seed address is set by the worksheet's placement strategy, so Write must not be
        // called on a block that has not been placed.
        ExcelCellAddress seedAddress = table.SeedCellAddress
            ?? throw new InvalidOperationException("The block must be placed before it can be written.");

        for (int row = 0; row < table.RowCount; row++)
        {
            for (int column = 0; column < table.ColumnCount; column++)
            {
                ExcelCell cell = table.Cells[row, column];

                // Skipping these leaves the worksheet cell uncreated instead of writing an empty
                // styled cell.
                if (cell.Content is ExcelCellContent.Blank && cell.Style is null)
                {
                    continue;
                }

                // Offsets are added to the seed: with seed row 3, column 2, table cell [1, 0]
                // lands at worksheet row 4, column 2.
                IXLCell target = worksheet.Cell(seedAddress.Row + row, seedAddress.Column + column);
                WriteContent(target, cell.Content);
                ApplyStyle(target, cell.Style);
            }
        }
    }

    private static void WriteContent(IXLCell target, ExcelCellContent content)
    {
        switch (content)
        {
            case ExcelCellContent.Blank:
                return;
            // This case must precede the general Formula case, which catches every other notation
            // and treats it as R1C1.
            case ExcelCellContent.Formula { Notation: ExcelFormulaNotation.A1 } formula:
                target.FormulaA1 = formula.Expression;
                return;
            case ExcelCellContent.Formula formula:
                target.FormulaR1C1 = formula.Expression;
                return;
            case ExcelCellContent.Value { Data: var value }:
                WriteValue(target, value);
                return;
        }
    }

    private static void WriteValue(IXLCell target, object value) =>
        target.Value = value switch
        {
            string text => text,
            bool boolean => boolean,
            DateTime dateTime => dateTime,
            TimeSpan timeSpan => timeSpan,
            _ => Convert.ToDouble(value, CultureInfo.InvariantCulture)
        };

    /// <summary>
    /// Each style property left null keeps the cell's existing setting, so only explicitly set
    /// properties change.
    /// </summary>
    private static void ApplyStyle(IXLCell target, ExcelCellStyle? style)
    {
        if (style is null)
        {
            return;
        }

        if (style.Bold is { } bold)
        {
            target.Style.Font.Bold = bold;
        }

        if (style.FontSize is { } fontSize)
        {
            target.Style.Font.FontSize = fontSize;
        }

        if (style.FontColor is { } fontColor)
        {
            target.Style.Font.FontColor = XLColor.FromColor(fontColor);
        }

        if (style.FillColor is { } fillColor)
        {
            // The same colour is used for pattern and background under a solid pattern; the
            // resulting nonzero FillId is what the writer's post-processing marks with ApplyFill.
            XLColor xlFillColor = XLColor.FromColor(fillColor);
            target.Style.Fill.PatternType = XLFillPatternValues.Solid;
            target.Style.Fill.PatternColor = xlFillColor;
            target.Style.Fill.BackgroundColor = xlFillColor;
        }

        if (style.NumberFormat is not null)
        {
            target.Style.NumberFormat.Format = style.NumberFormat;
        }

        if (style.HorizontalAlignment is { } horizontalAlignment)
        {
            // Each library value is mapped one to one, and an enum value outside the listed
            // members throws ArgumentOutOfRangeException.
            target.Style.Alignment.Horizontal = horizontalAlignment switch
            {
                ExcelHorizontalAlignment.General => XLAlignmentHorizontalValues.General,
                ExcelHorizontalAlignment.Left => XLAlignmentHorizontalValues.Left,
                ExcelHorizontalAlignment.Center => XLAlignmentHorizontalValues.Center,
                ExcelHorizontalAlignment.Right => XLAlignmentHorizontalValues.Right,
                ExcelHorizontalAlignment.Fill => XLAlignmentHorizontalValues.Fill,
                ExcelHorizontalAlignment.Justify => XLAlignmentHorizontalValues.Justify,
                ExcelHorizontalAlignment.CenterContinuous => XLAlignmentHorizontalValues.CenterContinuous,
                ExcelHorizontalAlignment.Distributed => XLAlignmentHorizontalValues.Distributed,
                _ => throw new ArgumentOutOfRangeException(nameof(style))
            };
        }

        if (style.VerticalAlignment is { } verticalAlignment)
        {
            // Unlike horizontal alignment there is no General member here; any unlisted value
            // throws.
            target.Style.Alignment.Vertical = verticalAlignment switch
            {
                ExcelVerticalAlignment.Top => XLAlignmentVerticalValues.Top,
                ExcelVerticalAlignment.Center => XLAlignmentVerticalValues.Center,
                ExcelVerticalAlignment.Bottom => XLAlignmentVerticalValues.Bottom,
                ExcelVerticalAlignment.Justify => XLAlignmentVerticalValues.Justify,
                ExcelVerticalAlignment.Distributed => XLAlignmentVerticalValues.Distributed,
                _ => throw new ArgumentOutOfRangeException(nameof(style))
            };
        }

        if (style.WrapText is { } wrapText)
        {
            target.Style.Alignment.WrapText = wrapText;
        }
    }
}
