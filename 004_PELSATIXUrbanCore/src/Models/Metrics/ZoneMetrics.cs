/*
 * Aggregates the building, parcel and transit metrics of one zone into counts, totals, per-use
 * breakdowns, coverage and FAR. All values are set once in the constructor. Land totals come from
 * the parcels, not from the zone boundary area.
 */
using PELSATIX.Urban.Core.Models.UrbanElements;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace PELSATIX.Urban.Core.Models.Metrics;

public class ZoneMetrics : IMetrics
{

    public Guid SourceElementId { get; }
    public string ZoneName { get; }
    public double ZoneBoundaryArea { get; }
    /// <summary>
    /// This list stays out of JSON output, while the totals built from it are still serialized.
    /// </summary>
    [JsonIgnore]
    public List<ParcelMetrics> ParcelMetrics { get; }
    // Totals
    public double TotalLandArea { get; }
    public double TotalFootprintArea { get; }
    public double TotalBuiltArea { get; }
    public double TotalTransitLength { get; }
    public double TotalTransitArea { get; }
    public int BuildingCount { get; }
    public int ParcelCount { get; }
    public int TransitCount { get; }

    // Breakdown by use
    public List<(Use Use, double Area)> BuiltAreaByUse { get; }
    public List<(Use Use, double Area)> LandAreaByUse { get; }
    public List<TransitMetrics> TransitMetrics { get; }

    // Derived metrics
    public double CoveragePercentage { get; }
    public double FAR { get; }
    

    public ZoneMetrics(Guid sourceElementId, string zoneName, double zoneBoundaryArea, List<BuildingMetrics> buildings, List<ParcelMetrics> parcels, IEnumerable<Transit> transits)
    {
        SourceElementId = sourceElementId;
        ZoneName = zoneName;
        ZoneBoundaryArea = zoneBoundaryArea;
        ParcelMetrics = parcels;
        BuildingCount = buildings.Count;
        ParcelCount = parcels.Count;
        TotalBuiltArea = buildings.Sum(b => b.BuiltUpArea);
        TotalFootprintArea = buildings.Sum(b => b.FootprintArea);
        TotalLandArea = parcels.Sum(p => p.LandArea);
        var transitsList = transits.ToList();
        TransitCount = transitsList.Count;
        // Transit metrics are rebuilt here from the Transit objects instead of being passed in.
        TransitMetrics = transitsList.Select(t => new TransitMetrics(t)).ToList();
        TotalTransitLength = TransitMetrics.Sum(t => t.RunningLength);
        TotalTransitArea = TransitMetrics.Sum(t => t.Area);
        // AreaPerUse entries are summed across buildings per use, so Residential 100 and 50 in two
        // buildings give (Residential, 150).
        BuiltAreaByUse  = buildings.SelectMany(b => b.AreaPerUse).GroupBy(kvp => kvp.Key).Select(g => (g.Key, g.Sum(kvp => kvp.Value))).ToList();
        LandAreaByUse = parcels.GroupBy(p => p.Use).Select(g => (g.Key, g.Sum(p => p.LandArea))).ToList();

        // Footprint 300 on land 1000 gives 30; zero land gives 0 instead of dividing by zero.
        CoveragePercentage = TotalLandArea > 0 ? (TotalFootprintArea / TotalLandArea) * 100 : 0;
        // Built area 2500 on land 1000 gives 2.5.
        FAR = TotalLandArea > 0 ? TotalBuiltArea / TotalLandArea : 0;
    }
}
