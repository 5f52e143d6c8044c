/*
 * Rolls building, parcel, transit and zone metrics into project-wide figures for JSON output:
 * counts, total built-up and land area, site-wide FAR and coverage, built and land area grouped by
 * Use, and transit length and area. Everything is computed once in the four-list constructor,
 * which the shorter constructors reach by passing empty transit and zone lists.
 */
using System.Text.Json.Serialization;

using PELSATIX.Urban.Core.Models.UrbanElements;

namespace PELSATIX.Urban.Core.Models.Metrics;

public class ProjectMetrics
{
    /// <summary>
    /// Kept for callers in memory but left out of the JSON, which carries the totals instead of
    /// per-building and per-parcel entries.
    /// </summary>
    [JsonIgnore]
    public List<BuildingMetrics> BuildingMetrics { get; }

    [JsonIgnore]
    public List<ParcelMetrics> ParcelMetrics { get; }

    [JsonPropertyName("transitMetrics")]
    public List<TransitMetrics> TransitMetrics { get; }

    [JsonPropertyName("zoneMetrics")]
    public List<ZoneMetrics> ZoneMetrics { get; }

    // Project totals
    [JsonPropertyName("totalBuiltUpArea")]
    public double TotalBuiltUpArea { get; }

    [JsonPropertyName("totalLandArea")]
    public double TotalLandArea { get; }

    [JsonPropertyName("overallFAR")]
    public double OverallFAR { get; }

    [JsonPropertyName("overallCoverageRatio")]
    public double OverallCoverageRatio { get; }

    [JsonPropertyName("buildingCount")]
    public int BuildingCount { get; }

    [JsonPropertyName("parcelCount")]
    public int ParcelCount { get; }

    [JsonPropertyName("totalTransitLength")]
    public double TotalTransitLength { get; }

    [JsonPropertyName("totalTransitArea")]
    public double TotalTransitArea { get; }

    [JsonPropertyName("areaPerUse")]
    public List<(Use use, double area)> BuiltAreaByUse { get; }

    [JsonPropertyName("landAreaByUse")]
    public List<(Use use, double landArea)> LandAreaByUse { get; }

    public ProjectMetrics(
        List<BuildingMetrics> buildingMetrics,
        List<ParcelMetrics> parcelMetrics) :
        this(
            buildingMetrics,
            parcelMetrics,
            new List<TransitMetrics>(),
            new List<ZoneMetrics>())
    {
    }

    public ProjectMetrics(
        List<BuildingMetrics> buildingMetrics,
        List<ParcelMetrics> parcelMetrics,
        List<TransitMetrics> transitMetrics) :
        this(
            buildingMetrics,
            parcelMetrics,
            transitMetrics,
            new List<ZoneMetrics>())
    {
    }

    public ProjectMetrics(
        List<BuildingMetrics> buildingMetrics, 
        List<ParcelMetrics> parcelMetrics,
        List<TransitMetrics> transitMetrics,
        List<ZoneMetrics> zoneMetrics)
    {
        // The lists are kept as passed in, so later edits to them show in these properties but not
        // in the totals computed below.
        BuildingMetrics = buildingMetrics;
        ParcelMetrics = parcelMetrics;
        TransitMetrics = transitMetrics;
        ZoneMetrics = zoneMetrics;
        BuildingCount = buildingMetrics.Count;
        ParcelCount = parcelMetrics.Count;
        TotalBuiltUpArea = buildingMetrics.Sum(b => b.BuiltUpArea);
        TotalLandArea = parcelMetrics.Sum(p => p.LandArea);
        
        // No parcels, or parcels of zero total area, give 0 instead of a division by zero.
        OverallFAR = TotalLandArea > 0
            ? TotalBuiltUpArea / TotalLandArea
            : 0;
        
        // Coverage is a percentage of parcel footprint over land: footprints of 300 on 1000 of
        // land give 30.
        OverallCoverageRatio = TotalLandArea > 0
            ? parcelMetrics.Sum(p => p.BuiltFootprint) / TotalLandArea * 100
            : 0;
        
        // Merges every building's per-use dictionary: one building with use A 200 and another with
        // A 100 and B 50 give (A, 300) and (B, 50).
        BuiltAreaByUse = buildingMetrics
            .SelectMany(b => b.AreaPerUse)
            .GroupBy(kvp => kvp.Key)
            .Select(g => (g.Key, g.Sum(kvp => kvp.Value)))
            .ToList();
        
        LandAreaByUse = parcelMetrics
            .GroupBy(p => p.Use)
            .Select(g => (g.Key, g.Sum(p => p.LandArea)))
            .ToList();
        
        TotalTransitLength = transitMetrics.Sum(t => t.RunningLength);
        TotalTransitArea = transitMetrics.Sum(t => t.Area);
    }
}
