/*
 * Turns an urban model's already calculated project metrics into workbook data and writes it to an
 * Excel file. Export builds the data with BuildWorkbookData, passes it to MetricsWorkbookBuilder,
 * then writes the resulting document to the given path. The project totals and each zone are
 * mapped into the same scope record shape, and all of them share one transit color lookup built
 * from the model's transits. Parcel and built-plate rows are sorted by use name, ignoring case,
 * while transit rows keep the order of the metrics.
 */
using PELSATIX.Exports.Excel.Models;
using PELSATIX.Exports.Excel.Reports;
using PELSATIX.Exports.Excel.Writing;
using PELSATIX.Urban.Core;
using PELSATIX.Urban.Core.Models;
using PELSATIX.Urban.Core.Models.Metrics;
using PELSATIX.Urban.Core.Models.UrbanElements;
using System.Drawing;

namespace PELSATIX.Urban.RhinoInterface.Exports;

public sealed class UrbanMetricsExcelExporter : IUrbanMetricsExcelExporter
{
    /// <summary>
    /// Writes the urban project's metrics to the provided Excel file.
    /// </summary>
    /// <param name="urbanModel">Urban model whose cached metrics should be exported.</param>
    /// <param name="filePath">Target ".xlsx" file path chosen by the caller.</param>
    /// <param name="projectName">Project name shown on the workbook's first sheet.</param>
    /// <param name="exportedAt">Timestamp shown in the workbook.</param>
    public void Export(UrbanModel urbanModel, string filePath, string projectName, DateTime exportedAt)
    {
        ExcelDocument document = MetricsWorkbookBuilder.Build(BuildWorkbookData(urbanModel, projectName, exportedAt));
        new ExcelDocumentWriter().Write(document, filePath);
    }

    internal static MetricsWorkbookData BuildWorkbookData(UrbanModel urbanModel, string projectName, DateTime exportedAt)
    {
        ArgumentNullException.ThrowIfNull(urbanModel);
        // Export cannot run before metrics exist: a null ProjectMetrics throws here instead of
        // producing an empty workbook.
        ProjectMetrics projectMetrics = urbanModel.ProjectMetrics
            ?? throw new InvalidOperationException("Project metrics have not been calculated. Run the pipeline with metrics calculation before exporting.");
        // Transits with the same type and width share one key, and the first transit's color in
        // each group wins, with DarkGray if it has none; for example, two 6.0-wide transits of one
        // type, colored red then blue, give red.
        Dictionary<(PELSATIX.Urban.Core.Enums.TransitType Type, double Width), Color> transitColors = urbanModel.Transits
            .GroupBy(transit => (transit.TransitType, transit.Width))
            .ToDictionary(
                group => group.Key,
                group => group.First().Color ?? Color.DarkGray);

        // Unlike a zone scope, the project scope passes null for the boundary area, and its
        // footprint total is summed from the building metrics rather than read from a stored
        // total.
        var projectScope = new MetricsScopeData(
            projectName,
            null,
            projectMetrics.TotalLandArea,
            projectMetrics.BuildingMetrics.Sum(building => building.FootprintArea),
            projectMetrics.TotalBuiltUpArea,
            projectMetrics.TotalTransitLength,
            projectMetrics.TotalTransitArea,
            projectMetrics.BuildingCount,
            projectMetrics.ParcelCount,
            projectMetrics.TransitMetrics.Count,
            MapParcelUses(projectMetrics.ParcelMetrics),
            MapBuiltPlateUses(projectMetrics.BuiltAreaByUse),
            MapTransitMetrics(projectMetrics.TransitMetrics, transitColors));
        var zones = projectMetrics.ZoneMetrics
            .Select(zone => MapZone(zone, transitColors))
            .ToList();

        return new MetricsWorkbookData(projectName, exportedAt, projectScope, zones);
    }

    private static MetricsScopeData MapZone(
        ZoneMetrics metrics,
        IReadOnlyDictionary<(PELSATIX.Urban.Core.Enums.TransitType Type, double Width), Color> transitColors) =>
        new(
            metrics.ZoneName,
            metrics.ZoneBoundaryArea,
            metrics.TotalLandArea,
            metrics.TotalFootprintArea,
            metrics.TotalBuiltArea,
            metrics.TotalTransitLength,
            metrics.TotalTransitArea,
            metrics.BuildingCount,
            metrics.ParcelCount,
            metrics.TransitCount,
            MapParcelUses(metrics.ParcelMetrics),
            MapBuiltPlateUses(metrics.BuiltAreaByUse),
            MapTransitMetrics(metrics.TransitMetrics, transitColors));

    /// <summary>
    /// Parcels are grouped by their Use value, so equality on Use decides the rows; each row holds
    /// the count and the summed land area, perimeter and built footprint of that use.
    /// </summary>
    private static List<ParcelUseData> MapParcelUses(IEnumerable<ParcelMetrics> parcels) =>
        parcels
            .GroupBy(parcel => parcel.Use)
            .Select(group => new ParcelUseData(
                group.Key.Name,
                group.Key.Color,
                group.Count(),
                group.Sum(parcel => parcel.LandArea),
                group.Sum(parcel => parcel.Perimeter),
                group.Sum(parcel => parcel.BuiltFootprint)))
            .OrderBy(row => row.UseName, StringComparer.OrdinalIgnoreCase)
            .ToList();

    /// <summary>
    /// There is no grouping here, so each input item becomes its own row, and a use that appears
    /// twice in the input gives two rows.
    /// </summary>
    private static List<BuiltPlateUseData> MapBuiltPlateUses(IEnumerable<(Use Use, double Area)> areas) =>
        areas
            .Select(item => new BuiltPlateUseData(item.Use.Name, item.Use.Color, item.Area))
            .OrderBy(row => row.UseName, StringComparer.OrdinalIgnoreCase)
            .ToList();

    /// <summary>
    /// Colors are looked up by the exact type and width pair, so a width that differs at all, or a
    /// type with no matching model transit, falls back to DarkGray.
    /// </summary>
    private static List<TransitMetricData> MapTransitMetrics(
        IEnumerable<TransitMetrics> metrics,
        IReadOnlyDictionary<(PELSATIX.Urban.Core.Enums.TransitType Type, double Width), Color> transitColors) =>
        metrics
            .Select(metric => new TransitMetricData(
                metric.Type.ToString(),
                metric.Width,
                metric.RunningLength,
                metric.Area,
                transitColors.GetValueOrDefault((metric.Type, metric.Width), Color.DarkGray)))
            .ToList();
}
