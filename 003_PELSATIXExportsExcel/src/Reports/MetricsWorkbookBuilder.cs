/*
 * Builds an in-memory Excel workbook of project metrics, with one project worksheet followed by
 * one worksheet per zone. Build makes the project sheet, which ends with a zone comparison table,
 * then pairs each zone with a unique, sanitized sheet name and makes that zone's sheet. Each sheet
 * is written top to bottom by a WorksheetComposer, whose NextRow counter gives the 1-based row the
 * next row will occupy. The section methods read NextRow, or work forward from it, to build A1
 * formulas that refer to data rows and to total rows not yet written. The formulas assume the
 * block starts at row 1, which matches the start address passed for each sheet.
 */
using System.Drawing;
using PELSATIX.Exports.Excel.Builders;
using PELSATIX.Exports.Excel.Models;
using PELSATIX.Exports.Excel.Placement;

namespace PELSATIX.Exports.Excel.Reports;

public static class MetricsWorkbookBuilder
{
	/// <summary>
	/// Bands are padded to nine cells so their fill spans every report column, the widest table
	/// (zone comparison) and the nine configured column widths.
	/// </summary>
	private const int ReportColumnCount = 9;
	/// <summary>
	/// The project sheet name is also reserved when zone sheet names are resolved, so no zone sheet
	/// can take it.
	/// </summary>
	private const string ProjectWorksheetName = "Project Overview";
	private static readonly Color _reportBlue = Color.FromArgb(51, 60, 85);
	private static readonly ExcelCellStyle _reportTitleStyle =
		new(Bold: true, FontSize: 16, FontColor: Color.White, FillColor: _reportBlue, HorizontalAlignment: ExcelHorizontalAlignment.Left);
	private static readonly ExcelCellStyle _sectionTitleStyle =
		new(Bold: true, FontSize: 13, FontColor: Color.White, FillColor: _reportBlue, HorizontalAlignment: ExcelHorizontalAlignment.Left);
	private static readonly ExcelCellStyle _headerStyle =
		new(Bold: true, FontColor: Color.White, FillColor: _reportBlue, HorizontalAlignment: ExcelHorizontalAlignment.Center, VerticalAlignment: ExcelVerticalAlignment.Center, WrapText: true);
	private static readonly ExcelCellStyle _subtotalStyle =
		new(Bold: true, FillColor: Color.FromArgb(221, 235, 247));
	private static readonly ExcelCellStyle _totalStyle =
		new(Bold: true, FontColor: Color.White, FillColor: _reportBlue);
	private static readonly ExcelCellStyle _numberStyle = new(NumberFormat: "#,##0.00");
	private static readonly ExcelCellStyle _integerStyle = new(NumberFormat: "#,##0");
	private static readonly ExcelCellStyle _percentageStyle = new(NumberFormat: "0.0%");
	private static readonly ExcelCellStyle _ratioStyle = new(NumberFormat: "0.00");

	/// <summary>
	/// Throws on null data. The zone name list has one entry per zone in the same order, so Zip
	/// pairs each zone with its own name.
	/// </summary>
	public static ExcelDocument Build(MetricsWorkbookData data)
	{
		ArgumentNullException.ThrowIfNull(data);

		List<ExcelWorksheetDefinition> worksheets =
		[
			BuildWorksheet(
				data.ProjectName,
				data.ExportedAt,
				data.Project,
				ProjectWorksheetName,
				data.Zones)
		];
		// Names are resolved for all zones together so that duplicates, compared
		// case-insensitively, get numbered suffixes.
		List<string> zoneWorksheetNames = ResolveZoneWorksheetNames(
			data.Zones.Select(zone => zone.DisplayName));

		worksheets.AddRange(data.Zones.Zip(
			zoneWorksheetNames,
			(zone, name) => BuildWorksheet(
				zone.DisplayName,
				data.ExportedAt,
				zone,
				name,
				zones: null)));

		return new ExcelDocument(worksheets);
	}

	/// <summary>
	/// A non-null zones list marks the project sheet: it gets the "PROJECT SUMMARY" title and an
	/// extra comparison section. Zone sheets pass null.
	/// </summary>
	private static ExcelWorksheetDefinition BuildWorksheet(
		string title,
		DateTime exportedAt,
		MetricsScopeData data,
		string worksheetName,
		IReadOnlyList<MetricsScopeData>? zones)
	{
		WorksheetComposer composer = new();
		composer.AddBand(title, _reportTitleStyle);
		composer.AddBand($"Exported: {exportedAt:yyyy-MM-dd HH:mm}", null);
		composer.AddBlankRow();

		AddSummary(composer, data, zones is null ? "ZONE SUMMARY" : "PROJECT SUMMARY");
		composer.AddBlankRow();
		AddParcelUseSummary(composer, data.ParcelUses);
		composer.AddBlankRow();
		AddBuiltPlateUseSummary(composer, data.BuiltPlateUses);
		composer.AddBlankRow();
		AddTransitSummary(composer, data.TransitMetrics);
		if (zones is not null)
		{
			composer.AddBlankRow();
			AddZoneComparison(composer, zones);
		}

		// Freezing two rows keeps the title band and export-time band in view while scrolling.
		return new ExcelWorksheetDefinition(
			worksheetName,
			[composer.Build()],
			new VerticalBlockPlacementStrategy(0),
			new ExcelCellAddress(1, 1),
			new ExcelWorksheetOptions(
				FrozenRowCount: 2,
				ColumnWidths: new Dictionary<int, double>
				{
					[1] = 28,
					[2] = 18,
					[3] = 18,
					[4] = 20,
					[5] = 17,
					[6] = 26,
					[7] = 27,
					[8] = 17,
					[9] = 17
				}));
	}

	/// <summary>
	/// AddMetric returns the absolute address of each value cell, so the Coverage and FAR formulas
	/// can refer to rows placed earlier on the same sheet. The IF guards yield 0 instead of a
	/// divide-by-zero error when parcel area is 0.
	/// </summary>
	private static void AddSummary(WorksheetComposer composer, MetricsScopeData data, string sectionTitle)
	{
		composer.AddBand(sectionTitle, _sectionTitleStyle);
		composer.AddRow([ExcelCell.From("Metric"), ExcelCell.From("Value"), ExcelCell.From("Unit")], _headerStyle);
		// The boundary row appears only when a boundary area exists, and its presence also
		// switches the parcel label to "Assigned Parcel Area".
		if (data.ZoneBoundaryArea is { } zoneBoundaryArea)
		{
			composer.AddMetric("Zone Boundary Area", zoneBoundaryArea, "units²", _numberStyle);
		}
		string parcelAreaCell = composer.AddMetric(
			data.ZoneBoundaryArea is null ? "Parcel Area" : "Assigned Parcel Area",
			data.ParcelArea,
			"units²",
			_numberStyle);
		string buildingFootprintCell = composer.AddMetric(
			"Building Footprint",
			data.BuildingFootprint,
			"units²",
			_numberStyle);
		string builtAreaCell = composer.AddMetric("Built Area", data.BuiltArea, "units²", _numberStyle);
		composer.AddMetric("Transit Length", data.TransitLength, "units", _numberStyle);
		composer.AddMetric("Transit Area", data.TransitArea, "units²", _numberStyle);
		composer.AddMetric("Building Count", data.BuildingCount, "count", _integerStyle);
		composer.AddMetric("Parcel Count", data.ParcelCount, "count", _integerStyle);
		composer.AddMetric("Transit Count", data.TransitCount, "count", _integerStyle);
		composer.AddFormulaMetric(
			"Coverage",
			$"IF({parcelAreaCell}=0,0,{buildingFootprintCell}/{parcelAreaCell})",
			"ratio",
			_percentageStyle);
		composer.AddFormulaMetric(
			"FAR",
			$"IF({parcelAreaCell}=0,0,{builtAreaCell}/{parcelAreaCell})",
			"ratio",
			_ratioStyle);
	}

	/// <summary>
	/// Rows are sorted by use name, ignoring case. The total row number is computed before any row
	/// is written so each share formula can point at it. For example, if the first data row is 20
	/// and there are three uses, rows 20–22 hold data, row 23 holds totals, and row 20's share is
	/// D20/D23.
	/// </summary>
	private static void AddParcelUseSummary(
		WorksheetComposer composer,
		IReadOnlyList<ParcelUseData> sourceRows)
	{
		composer.AddBand("PARCEL USE SUMMARY", _sectionTitleStyle);
		composer.AddRow(
			[
				ExcelCell.From("Use"), ExcelCell.From("Colour"), ExcelCell.From("Parcel Count"), ExcelCell.From("Area"),
				ExcelCell.From("Area Share"), ExcelCell.From("Sum of Parcel Perimeters"),
				ExcelCell.From("Building Footprint on Parcels"), ExcelCell.From("Coverage")
			],
			_headerStyle);
		List<ParcelUseData> rows = sourceRows
			.OrderBy(row => row.UseName, StringComparer.OrdinalIgnoreCase)
			.ToList();
		// With no rows, only a "No data" line is written and there is no total row for formulas to
		// reference.
		if (rows.Count == 0)
		{
			composer.AddNoDataRow();
			return;
		}

		int firstDataRow = composer.NextRow;
		int totalRow = firstDataRow + rows.Count;
		foreach (ParcelUseData row in rows)
		{
			int dataRow = composer.NextRow;
			composer.AddRow(
			[
				ExcelCell.From(row.UseName),
				ExcelCell.Blank(new ExcelCellStyle(FillColor: row.Color)),
				ExcelCell.From(row.ParcelCount, _integerStyle),
				ExcelCell.From(row.Area, _numberStyle),
				ExcelCell.FormulaA1($"IF(D{totalRow}=0,0,D{dataRow}/D{totalRow})", _percentageStyle),
				ExcelCell.From(row.SumOfParcelPerimeters, _numberStyle),
				ExcelCell.From(row.BuildingFootprint, _numberStyle),
				ExcelCell.FormulaA1($"IF(D{dataRow}=0,0,G{dataRow}/D{dataRow})", _percentageStyle)
			]);
		}

		composer.AddRow(
		[
			ExcelCell.From("Total"),
			ExcelCell.Blank(),
			SumRange("C", firstDataRow, totalRow - 1, _integerStyle),
			SumRange("D", firstDataRow, totalRow - 1, _numberStyle),
			ExcelCell.FormulaA1($"IF(D{totalRow}=0,0,1)", _percentageStyle),
			SumRange("F", firstDataRow, totalRow - 1, _numberStyle),
			SumRange("G", firstDataRow, totalRow - 1, _numberStyle),
			ExcelCell.FormulaA1($"IF(D{totalRow}=0,0,G{totalRow}/D{totalRow})", _percentageStyle)
		], _totalStyle);
	}

	/// <summary>
	/// Same layout as the parcel table, but area sits in column C, so shares and the total are
	/// computed on C.
	/// </summary>
	private static void AddBuiltPlateUseSummary(WorksheetComposer composer, IReadOnlyList<BuiltPlateUseData> sourceRows)
	{
		composer.AddBand("BUILT-PLATE USE SUMMARY", _sectionTitleStyle);
		composer.AddRow(
			[ExcelCell.From("Floor-Plate Use"), ExcelCell.From("Colour"), ExcelCell.From("Built Area"), ExcelCell.From("Built Area Share")],
			_headerStyle);
		List<BuiltPlateUseData> rows = sourceRows
			.OrderBy(row => row.UseName, StringComparer.OrdinalIgnoreCase)
			.ToList();
		if (rows.Count == 0)
		{
			composer.AddNoDataRow();
			return;
		}

		int firstDataRow = composer.NextRow;
		int totalRow = firstDataRow + rows.Count;
		foreach (BuiltPlateUseData row in rows)
		{
			int dataRow = composer.NextRow;
			composer.AddRow(
			[
				ExcelCell.From(row.UseName),
				ExcelCell.Blank(new ExcelCellStyle(FillColor: row.Color)),
				ExcelCell.From(row.BuiltArea, _numberStyle),
				ExcelCell.FormulaA1($"IF(C{totalRow}=0,0,C{dataRow}/C{totalRow})", _percentageStyle)
			]);
		}

		composer.AddRow(
		[
			ExcelCell.From("Total"),
			ExcelCell.Blank(),
			SumRange("C", firstDataRow, totalRow - 1, _numberStyle),
			ExcelCell.FormulaA1($"IF(C{totalRow}=0,0,1)", _percentageStyle)
		], _totalStyle);
	}

	/// <summary>
	/// Rows are grouped by type, with types sorted ignoring case, and then by width in ascending
	/// order. Each type produces one row per width plus a subtotal row.
	/// </summary>
	private static void AddTransitSummary(WorksheetComposer composer, IReadOnlyList<TransitMetricData> sourceRows)
	{
		composer.AddBand("TRANSIT SUMMARY", _sectionTitleStyle);
		composer.AddRow(
			[
				ExcelCell.From("Type"), ExcelCell.From("Width"), ExcelCell.From("Corridor Count"), ExcelCell.From("Running Length"),
				ExcelCell.From("Length Share"), ExcelCell.From("Transit Area"), ExcelCell.From("Area Share"), ExcelCell.From("Colour")
			],
			_headerStyle);
		if (sourceRows.Count == 0)
		{
			composer.AddNoDataRow();
			return;
		}

		List<TransitTypeGroup> groups = sourceRows
			.GroupBy(row => row.Type)
			.OrderBy(group => group.Key, StringComparer.OrdinalIgnoreCase)
			.Select(group => new TransitTypeGroup(
				group.Key,
				group
					.GroupBy(row => row.Width)
					.OrderBy(widthGroup => widthGroup.Key)
					.Select(widthGroup => CreateTransitWidthGroup(group.Key, widthGroup.Key, widthGroup))
					.ToList()))
			.ToList();

		// Each type adds its width rows plus one subtotal row. For example, with NextRow 40, type
		// A with two widths and type B with one: A uses rows 40–41 with its subtotal at 42, B uses
		// row 43 with its subtotal at 44, and the grand total lands at 40+3+2=45.
		int grandTotalRow = composer.NextRow + groups.Sum(group => group.Widths.Count + 1);
		List<int> typeTotalRows = [];
		foreach (TransitTypeGroup group in groups)
		{
			int groupStartRow = composer.NextRow;
			foreach (TransitWidthGroup width in group.Widths)
			{
				int dataRow = composer.NextRow;
				composer.AddRow(
				[
					ExcelCell.From(group.Type),
					ExcelCell.From(width.Width, _numberStyle),
					ExcelCell.From(width.Count, _integerStyle),
					ExcelCell.From(width.RunningLength, _numberStyle),
					ExcelCell.FormulaA1($"IF(D{grandTotalRow}=0,0,D{dataRow}/D{grandTotalRow})", _percentageStyle),
					ExcelCell.From(width.Area, _numberStyle),
					ExcelCell.FormulaA1($"IF(F{grandTotalRow}=0,0,F{dataRow}/F{grandTotalRow})", _percentageStyle),
					ExcelCell.Blank(new ExcelCellStyle(FillColor: width.Color))
				]);
			}

			int typeTotalRow = composer.NextRow;
			typeTotalRows.Add(typeTotalRow);
			composer.AddRow(
			[
				ExcelCell.From($"{group.Type} Total"),
				ExcelCell.Blank(),
				SumRange("C", groupStartRow, typeTotalRow - 1, _integerStyle),
				SumRange("D", groupStartRow, typeTotalRow - 1, _numberStyle),
				ExcelCell.FormulaA1($"IF(D{grandTotalRow}=0,0,D{typeTotalRow}/D{grandTotalRow})", _percentageStyle),
				SumRange("F", groupStartRow, typeTotalRow - 1, _numberStyle),
				ExcelCell.FormulaA1($"IF(F{grandTotalRow}=0,0,F{typeTotalRow}/F{grandTotalRow})", _percentageStyle),
				ExcelCell.Blank()
			], _subtotalStyle);
		}

		// The grand total adds only the subtotal rows, for example SUM(D42,D44), so width rows are
		// not counted twice.
		composer.AddRow(
		[
			ExcelCell.From("Grand Total"),
			ExcelCell.Blank(),
			SumCells("C", typeTotalRows, _integerStyle),
			SumCells("D", typeTotalRows, _numberStyle),
			ExcelCell.FormulaA1($"IF(D{grandTotalRow}=0,0,1)", _percentageStyle),
			SumCells("F", typeTotalRows, _numberStyle),
			ExcelCell.FormulaA1($"IF(F{grandTotalRow}=0,0,1)", _percentageStyle),
			ExcelCell.Blank()
		], _totalStyle);
	}

	/// <summary>
	/// Every source row at one type and width must carry the same colour, because the table shows
	/// one colour cell per width. Otherwise it throws InvalidOperationException, which aborts the
	/// whole Build. Count is the number of source rows, and length and area are summed.
	/// </summary>
	private static TransitWidthGroup CreateTransitWidthGroup(
		string type,
		double width,
		IEnumerable<TransitMetricData> sourceRows)
	{
		List<TransitMetricData> rows = sourceRows.ToList();
		List<Color> colours = rows.Select(row => row.Color).Distinct().ToList();
		if (colours.Count != 1)
		{
			throw new InvalidOperationException(
				$"Transit rows for {type} at width {width} have inconsistent colours.");
		}

		return new TransitWidthGroup(
			width,
			rows.Count,
			rows.Sum(row => row.RunningLength),
			rows.Sum(row => row.Area),
			colours.Single());
	}

	/// <summary>
	/// Zones are listed in input order. A zone without a boundary area shows 0 there, and Coverage
	/// and FAR divide by the assigned parcel area in column C, guarding against zero.
	/// </summary>
	private static void AddZoneComparison(WorksheetComposer composer, IReadOnlyList<MetricsScopeData> zones)
	{
		composer.AddBand("ZONE COMPARISON", _sectionTitleStyle);
		composer.AddRow(
			[
				ExcelCell.From("Zone"), ExcelCell.From("Zone Boundary Area"), ExcelCell.From("Assigned Parcel Area"),
				ExcelCell.From("Building Footprint"), ExcelCell.From("Coverage"), ExcelCell.From("Built Area"),
				ExcelCell.From("FAR"), ExcelCell.From("Transit Length"), ExcelCell.From("Transit Area")
			],
			_headerStyle);
		if (zones.Count == 0)
		{
			composer.AddNoDataRow();
			return;
		}

		foreach (MetricsScopeData zone in zones)
		{
			int dataRow = composer.NextRow;
			composer.AddRow(
			[
				ExcelCell.From(zone.DisplayName),
				ExcelCell.From(zone.ZoneBoundaryArea.GetValueOrDefault(), _numberStyle),
				ExcelCell.From(zone.ParcelArea, _numberStyle),
				ExcelCell.From(zone.BuildingFootprint, _numberStyle),
				ExcelCell.FormulaA1($"IF(C{dataRow}=0,0,D{dataRow}/C{dataRow})", _percentageStyle),
				ExcelCell.From(zone.BuiltArea, _numberStyle),
				ExcelCell.FormulaA1($"IF(C{dataRow}=0,0,F{dataRow}/C{dataRow})", _ratioStyle),
				ExcelCell.From(zone.TransitLength, _numberStyle),
				ExcelCell.From(zone.TransitArea, _numberStyle)
			]);
		}
	}

	/// <summary>
	/// Sums a contiguous range within one column, for example SUM(C20:C22).
	/// </summary>
	private static ExcelCell SumRange(string column, int firstRow, int lastRow, ExcelCellStyle style) =>
		ExcelCell.FormulaA1($"SUM({column}{firstRow}:{column}{lastRow})", style);

	/// <summary>
	/// Sums individual cells, for example SUM(D42,D44), so rows between the listed ones are
	/// skipped.
	/// </summary>
	private static ExcelCell SumCells(string column, IReadOnlyList<int> rows, ExcelCellStyle style)
	{
		string references = string.Join(
			",",
			rows.Select(row => $"{column}{row}"));
		return ExcelCell.FormulaA1($"SUM({references})", style);
	}

	/// <summary>
	/// The case-insensitive set starts with the project sheet name. When a candidate is taken,
	/// suffixes " (2)", " (3)" and so on are tried. The base is shortened so the result stays
	/// within 31 characters: a 30-character base with " (2)" is cut to 27 characters, giving 31.
	/// </summary>
	private static List<string> ResolveZoneWorksheetNames(IEnumerable<string> displayNames)
	{
		List<string> names = [];
		HashSet<string> usedNames = new(StringComparer.OrdinalIgnoreCase)
		{
			ProjectWorksheetName
		};
		foreach (string displayName in displayNames)
		{
			string baseName = SanitizeWorksheetName($"Zone - {displayName}");
			string candidate = baseName;
			int suffix = 2;
			// HashSet.Add returns false for a name already used, so the loop runs until a free
			// name is found and reserves it.
			while (!usedNames.Add(candidate))
			{
				string suffixText = $" ({suffix})";
				int maxBaseLength = 31 - suffixText.Length;
				candidate = baseName[..Math.Min(baseName.Length, maxBaseLength)] + suffixText;
				suffix++;
			}

			names.Add(candidate);
		}

		return names;
	}

	/// <summary>
	/// Replaces the characters Excel forbids in sheet names with '-', trims whitespace and
	/// surrounding apostrophes, falls back to "Zone" if nothing is left, and caps the length at
	/// Excel's 31-character limit.
	/// </summary>
	private static string SanitizeWorksheetName(string name)
	{
		string safe = string.IsNullOrWhiteSpace(name) ? "Zone" : new string(name.Trim().Select(character => character is '[' or ']' or ':' or '*' or '?' or '/' or '\\' ? '-' : character).ToArray());
		safe = safe.Trim('\'');
		if (safe.Length == 0)
		{
			safe = "Zone";
		}
		return safe[..Math.Min(safe.Length, 31)];
	}

	/// <summary>
	/// Wraps the table builder and keeps NextRow in step with the rows written. Every row must go
	/// through AddRow, or the row numbers used in formulas drift.
	/// </summary>
	private sealed class WorksheetComposer
	{
		private readonly TableBlockBuilder _builder = new();
		public int NextRow { get; private set; } = 1;

		/// <summary>
		/// A null style leaves the band unstyled, as the export-time line does.
		/// </summary>
		public void AddBand(string text, ExcelCellStyle? style)
		{
			List<ExcelCell> cells = [ExcelCell.From(text)];
			while (cells.Count < ReportColumnCount)
			{
				cells.Add(ExcelCell.Blank());
			}

			AddRow(cells, style);
		}

		/// <summary>
		/// The value is the second cell, so the returned absolute reference is in column B, for
		/// example "$B$7" for a metric written to row 7.
		/// </summary>
		public string AddMetric(string name, object? value, string unit, ExcelCellStyle valueStyle)
		{
			int row = NextRow;
			AddRow([ExcelCell.From(name), ExcelCell.From(value, valueStyle), ExcelCell.From(unit)]);
			return $"$B${row}";
		}

		public void AddFormulaMetric(string name, string formula, string unit, ExcelCellStyle valueStyle) =>
			AddRow([ExcelCell.From(name), ExcelCell.FormulaA1(formula, valueStyle), ExcelCell.From(unit)]);

		public void AddNoDataRow() => AddRow([ExcelCell.From("No data")]);

		public void AddBlankRow() => AddRow([ExcelCell.Blank()]);

		/// <summary>
		/// NextRow is incremented after each row, including blank and "No data" rows, so it always
		/// names the next free row.
		/// </summary>
		public void AddRow(IEnumerable<ExcelCell> cells, ExcelCellStyle? style = null)
		{
			_builder.AddNewRow(cells, style);
			NextRow++;
		}

		public TableBlock Build() => _builder.Build();
	}

	/// <summary>
	/// One transit type together with its width groups, already in ascending width order.
	/// </summary>
	private sealed record TransitTypeGroup(string Type, IReadOnlyList<TransitWidthGroup> Widths);

	/// <summary>
	/// Aggregated figures for one type at one width; Count is the number of source rows merged into
	/// it.
	/// </summary>
	private sealed record TransitWidthGroup(
		double Width,
		int Count,
		double RunningLength,
		double Area,
		Color Color);
}
