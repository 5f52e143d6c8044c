/*
 * Writes an ExcelDocument to an .xlsx file by building the workbook in a temporary file beside the
 * destination, then replacing or moving it into place. Input is checked first: the path, at least
 * one worksheet, an existing destination directory, and non-blank worksheet names that are unique
 * ignoring case. For each worksheet, the placement strategy runs before the block writers, and
 * widths and view options are applied after the content. After saving, a post-processing action
 * runs on the temporary file. By default it reopens the file with the Open XML SDK and sets
 * ApplyFill on styled cell formats.
 */
using System.IO;
using PELSATIX.Exports.Excel.Models;
using ClosedXML.Excel;

namespace PELSATIX.Exports.Excel.Writing;

public sealed class ExcelDocumentWriter
{
    /// <summary>
    /// Writers are tried in list order, and the first whose CanWrite accepts a block writes it.
    /// </summary>
    private readonly IReadOnlyList<IExcelBlockWriter> _blockWriters =
    [
        new TableBlockWriter()
    ];
    /// <summary>
    /// Runs on the saved temporary file before it is moved into place; the internal constructor
    /// lets tests or callers supply another step.
    /// </summary>
    private readonly Action<string> _postProcess;

    public ExcelDocumentWriter()
        : this(EnsureFillFormatsApplied)
    {
    }

    internal ExcelDocumentWriter(Action<string> postProcess)
    {
        ArgumentNullException.ThrowIfNull(postProcess);
        _postProcess = postProcess;
    }

    public void Write(ExcelDocument document, string filePath)
    {
        ArgumentNullException.ThrowIfNull(document);

        if (string.IsNullOrWhiteSpace(filePath))
        {
            throw new ArgumentException("A destination file path is required.", nameof(filePath));
        }

        if (document.Worksheets.Count == 0)
        {
            throw new ArgumentException("An Excel document must contain at least one worksheet.", nameof(document));
        }

        // Resolving the full path first makes GetDirectoryName return a real directory even for a
        // bare file name, resolved against the current directory.
        string fullPath = Path.GetFullPath(filePath);
        string directoryPath = Path.GetDirectoryName(fullPath)!;

        if (!Directory.Exists(directoryPath))
        {
            throw new DirectoryNotFoundException($"The destination directory does not exist: {directoryPath}");
        }

        ValidateWorksheetNames(document.Worksheets);

        // For "report.xlsx" this gives ".report.xlsx.<32 hex digits>.tmp.xlsx" in the same
        // directory, so the final move or replace stays within that directory.
        string temporaryFilePath = Path.Combine(directoryPath, $".{Path.GetFileName(fullPath)}.{Guid.NewGuid():N}.tmp.xlsx");

        try
        {
            WriteWorkbook(document, temporaryFilePath);

            // File.Replace needs an existing destination, and File.Move without overwrite fails on
            // one, hence the two branches; the null argument keeps no backup copy.
            if (File.Exists(fullPath))
            {
                File.Replace(temporaryFilePath, fullPath, null);
                return;
            }

            File.Move(temporaryFilePath, fullPath);
        }
        finally
        {
            // After a successful move or replace the temporary file no longer exists, so this only
            // removes it when saving, post-processing or moving threw.
            if (File.Exists(temporaryFilePath))
            {
                File.Delete(temporaryFilePath);
            }
        }
    }

    private void WriteWorkbook(ExcelDocument document, string filePath)
    {
        using var workbook = new XLWorkbook();

        foreach (ExcelWorksheetDefinition worksheetDefinition in document.Worksheets)
        {
            IXLWorksheet worksheet = workbook.AddWorksheet(worksheetDefinition.Name);
            // Placement must come first because TableBlockWriter reads each block's seed address
            // and throws if it is still unset.
            worksheetDefinition.PlacementStrategy.Place(worksheetDefinition.Blocks, worksheetDefinition.StartingAddress);

            foreach (IExcelBlock block in worksheetDefinition.Blocks)
            {
                IExcelBlockWriter? blockWriter = _blockWriters.FirstOrDefault(candidate => candidate.CanWrite(block));

                if (blockWriter is null)
                {
                    throw new NotSupportedException(
                        $"No writer is registered for blocks of type {block.GetType().FullName}.");
                }

                blockWriter.Write(worksheet, block);
            }

            // Auto-fitting runs before the options so that explicit ColumnWidths override the
            // fitted widths.
            worksheet.ColumnsUsed().AdjustToContents();
            ApplyWorksheetOptions(worksheet, worksheetDefinition.Options);
        }

        // Recalculating before saving stores computed values alongside the formulas.
        workbook.RecalculateAllFormulas();
        workbook.SaveAs(filePath);
        _postProcess(filePath);
    }

    /// <summary>
    /// Only cell formats whose FillId is present and not 0 are marked; fill 0 and formats without a
    /// FillId are left as they are, and a file without a stylesheet or cell formats is not changed.
    /// </summary>
    private static void EnsureFillFormatsApplied(string filePath)
    {
        using DocumentFormat.OpenXml.Packaging.SpreadsheetDocument spreadsheetDocument =
            DocumentFormat.OpenXml.Packaging.SpreadsheetDocument.Open(filePath, true);

        DocumentFormat.OpenXml.Spreadsheet.Stylesheet? stylesheet =
            spreadsheetDocument.WorkbookPart?.WorkbookStylesPart?.Stylesheet;

        DocumentFormat.OpenXml.Spreadsheet.CellFormats? cellFormats = stylesheet?.CellFormats;

        if (stylesheet is null || cellFormats is null)
        {
            return;
        }

        foreach (DocumentFormat.OpenXml.Spreadsheet.CellFormat cellFormat in cellFormats.Elements<DocumentFormat.OpenXml.Spreadsheet.CellFormat>())
        {
            DocumentFormat.OpenXml.UInt32Value? fillIdValue = cellFormat.FillId;

            if (fillIdValue is not null && fillIdValue.Value != 0)
            {
                cellFormat.ApplyFill = true;
            }
        }

        // The edited stylesheet part must be saved explicitly before the document is disposed, or
        // the ApplyFill changes are lost.
        stylesheet.Save();
    }

    private static void ApplyWorksheetOptions(IXLWorksheet worksheet, ExcelWorksheetOptions? options)
    {
        if (options is null)
        {
            return;
        }

        worksheet.ShowGridLines = !options.HideGridlines;

        // A count of zero or less leaves the sheet view unfrozen.
        if (options.FrozenRowCount > 0)
        {
            worksheet.SheetView.FreezeRows(options.FrozenRowCount);
        }

        if (options.ColumnWidths is null)
        {
            return;
        }

        // Column indexes go straight to ClosedXML, which numbers columns from 1.
        foreach ((int columnIndex, double columnWidth) in options.ColumnWidths)
        {
            worksheet.Column(columnIndex).Width = columnWidth;
        }
    }

    private static void ValidateWorksheetNames(IReadOnlyList<ExcelWorksheetDefinition> worksheets)
    {
        if (worksheets.Any(worksheet => string.IsNullOrWhiteSpace(worksheet.Name)))
        {
            throw new ArgumentException(
                "Worksheet names cannot be null or whitespace.",
                nameof(worksheets));
        }

        // The case-insensitive grouping makes "Sales" and "SALES" collide, and only the first
        // duplicated name found is reported.
        IGrouping<string, ExcelWorksheetDefinition>? duplicateName = worksheets
            .GroupBy(worksheet => worksheet.Name, StringComparer.OrdinalIgnoreCase)
            .FirstOrDefault(group => group.Count() > 1);

        if (duplicateName is not null)
        {
            throw new ArgumentException(
                $"The worksheet name '{duplicateName.Key}' is duplicated.",
                nameof(worksheets));
        }
    }
}
