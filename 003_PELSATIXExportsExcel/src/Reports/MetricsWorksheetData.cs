/*
 * Immutable records that carry one named worksheet's metrics: area and length totals, counts, two
 * ratios, and per-use area lists paired with display colors.
 */
using System.Collections.Generic;
using System.Drawing;

namespace PELSATIX.Exports.Excel.Reports
{
  public sealed record MetricsWorksheetData(
    string Name,
    double TotalLandArea,
    double TotalFootprintArea,
    double TotalBuiltArea,
    double TotalTransitLength,
    double TotalTransitArea,
    int BuildingCount,
    int ParcelCount,
    int TransitCount,
    double CoverageRatio,
    double FAR,
    IReadOnlyList<UseAreaData> LandAreaByUse,
    IReadOnlyList<UseAreaData> BuiltAreaByUse,
    IReadOnlyList<TransitMetricData> TransitMetrics
  );

  /// <summary>
  /// One use's area together with its System.Drawing color, as listed in both by-use breakdowns.
  /// </summary>
  public sealed record UseAreaData(string UseName, Color Color, double Area);
}
