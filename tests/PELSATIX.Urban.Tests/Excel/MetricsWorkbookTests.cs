/*
 * Builds metrics workbooks from hand-made scope data, writes them with ExcelDocumentWriter, and
 * reopens the file with ClosedXML to check sheet names, figures, number formats and refusals.
 * Figures are found by their label in column 1 and read from column 2, so the checks do not depend
 * on row positions. The writer tests use a placement strategy that places nothing to reach the
 * error paths.
 */
using System.Drawing;
using ClosedXML.Excel;
using PELSATIX.Exports.Excel.Models;
using PELSATIX.Exports.Excel.Placement;
using PELSATIX.Exports.Excel.Reports;
using PELSATIX.Exports.Excel.Writing;

namespace PELSATIX.Urban.Tests.Excel;

public class MetricsWorkbookTests
{
    /// <summary>
    /// Parcel area splits 1/4 to Retail and 3/4 to Public, which adds back to parcelArea. The
    /// footprint is halved between the two uses. All built area goes to Office.
    /// </summary>
    private static MetricsScopeData Scope(string name, double? zoneArea, double parcelArea, double footprint, double built) => new(
        name, zoneArea, parcelArea, footprint, built, 100, 1200, 2, 3, 4,
        [new ParcelUseData("Retail", Color.Red, 1, parcelArea / 4, 40, footprint / 2), new ParcelUseData("Public", Color.Blue, 2, parcelArea * 3 / 4, 80, footprint / 2)],
        [new BuiltPlateUseData("Office", Color.Purple, built)],
        [new TransitMetricData("Car", 12, 100, 1200, Color.Orange)]);

    /// <summary>
    /// Each call makes a new temp folder, so tests never share an output file.
    /// </summary>
    private static string TempFile() => Path.Combine(Directory.CreateTempSubdirectory().FullName, "metrics.xlsx");

    [Fact]
    public void BuiltWorkbookIsWrittenWithSheetsFiguresFormatsAndFormulas()
    {
        var data = new MetricsWorkbookData("Plan A", new DateTime(2026, 1, 2, 3, 4, 0),
            Scope("Plan A", null, 2000, 500, 1500), [Scope("North", 2500, 1000, 250, 750), Scope("north", 2500, 1000, 250, 750)]);
        var path = TempFile();

        new ExcelDocumentWriter().Write(MetricsWorkbookBuilder.Build(data), path);

        using var workbook = new XLWorkbook(path);
        Assert.Equal(["Project Overview", "Zone - North", "Zone - north (2)"], workbook.Worksheets.Select(w => w.Name));
        var sheet = workbook.Worksheet("Project Overview");
        Assert.Equal("Plan A", sheet.Cell("A1").GetString());
        // The export time is written as yyyy-MM-dd HH:mm.
        Assert.Equal("Exported: 2026-01-02 03:04", sheet.Cell("A2").GetString());
        var parcelRow = sheet.Column(1).CellsUsed().First(c => c.GetString() == "Parcel Area").Address.RowNumber;
        Assert.Equal(2000, sheet.Cell(parcelRow, 2).GetDouble());
        Assert.Equal("#,##0.00", sheet.Cell(parcelRow, 2).Style.NumberFormat.Format);
        var farRow = sheet.Column(1).CellsUsed().First(c => c.GetString() == "FAR").Address.RowNumber;
        // FAR = built 1500 / parcel area 2000 = 0.75.
        Assert.Equal(0.75, sheet.Cell(farRow, 2).GetDouble(), 6);
        // The first two rows, title and export time, are expected to be split off from the
        // scrolling area.
        Assert.Equal(2, sheet.SheetView.SplitRow);
        var zone = workbook.Worksheet("Zone - North");
        Assert.Contains(zone.Column(1).CellsUsed(), c => c.GetString() == "Assigned Parcel Area");
    }

    [Fact]
    public void EmptySectionsShowNoDataAndZeroParcelAreaGivesZeroCoverage()
    {
        // Every figure is zero and every list is empty.
        var empty = new MetricsScopeData("Empty", null, 0, 0, 0, 0, 0, 0, 0, 0, [], [], []);
        var path = TempFile();

        new ExcelDocumentWriter().Write(MetricsWorkbookBuilder.Build(new MetricsWorkbookData("Empty", DateTime.Now, empty, [])), path);

        using var workbook = new XLWorkbook(path);
        var sheet = workbook.Worksheet(1);
        // The test expects four sections to show "No data" in column 1.
        Assert.Equal(4, sheet.Column(1).CellsUsed().Count(c => c.GetString() == "No data"));
        var coverageRow = sheet.Column(1).CellsUsed().First(c => c.GetString() == "Coverage").Address.RowNumber;
        // A parcel area of zero yields a coverage of 0 instead of a division error.
        Assert.Equal(0, sheet.Cell(coverageRow, 2).GetDouble());
    }

    /// <summary>
    /// Place leaves every block without a position, which the writer has to refuse.
    /// </summary>
    private sealed class NoPlacement : IExcelBlockPlacementStrategy
    {
        public void Place(IReadOnlyList<IExcelBlock> blocks, ExcelCellAddress startingAddress) { }
    }

    [Fact]
    public void WriterRefusesUnplacedBlocksDuplicateNamesAndMissingDirectories()
    {
        var block = new TableBlock(new[,] { { ExcelCell.From(1) } });
        var unplaced = new ExcelDocument([new ExcelWorksheetDefinition("A", [block], new NoPlacement(), new ExcelCellAddress(1, 1))]);
        var path = TempFile();

        // The writer throws before anything is written, so neither the target file nor any other
        // file appears in the folder.
        Assert.Throws<InvalidOperationException>(() => new ExcelDocumentWriter().Write(unplaced, path));
        Assert.False(File.Exists(path));
        Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(path)!));

        var placed = new VerticalBlockPlacementStrategy(0);
        var duplicate = new ExcelDocument([
            new ExcelWorksheetDefinition("Sales", [block], placed, new ExcelCellAddress(1, 1)),
            new ExcelWorksheetDefinition("sales", [block], placed, new ExcelCellAddress(1, 1))]);
        // "Sales" and "sales" count as the same sheet name. The writer refuses them instead of
        // adding a suffix the way the workbook builder does.
        Assert.Throws<ArgumentException>(() => new ExcelDocumentWriter().Write(duplicate, path));
        // The writer does not create a missing directory.
        Assert.Throws<DirectoryNotFoundException>(() => new ExcelDocumentWriter().Write(duplicate, "/nonexistent-dir/x.xlsx"));
        // ExcelCell.From refuses a value type it does not handle.
        Assert.Throws<ArgumentException>(() => ExcelCell.From(new object()));
    }
}
