/*
 * Builds the grid with one building per block and a zone over block A, computes project metrics,
 * and checks parcel, project, per-use and zone figures. It also checks the JSON that
 * ProjectMetricsJsonSerializer writes. Calculate builds a fresh model on every call, so the two
 * tests share no state.
 */
using System.Text.Json;
using PELSATIX.Urban.Core;
using PELSATIX.Urban.Core.ModelActions;
using PELSATIX.Urban.Core.ModelActions.EditData;
using PELSATIX.Urban.Core.Models.Metrics;

namespace PELSATIX.Urban.Tests.Core;

public class MetricsTests
{
    /// <summary>
    /// Grid blocks A (10000) and B (14000). On A a 20x30 building of 4 x 3.5 (Residential, 2400 built);
    /// on B a 10x10 building of 2 x 3 (Retail, 200 built); zone "North" around block A only.
    /// </summary>
    private static ProjectMetrics Calculate()
    {
        var model = Jobs.Grid();
        Jobs.AddBuilding(model, 40, 40, 60, 70, 3.5, 4, "Residential");
        Jobs.AddBuilding(model, 150, 50, 160, 60, 3, 2, "Retail");
        Jobs.Run(model, [new ZoneData(Jobs.Rectangle(2, 2, 108, 108), "North")], new AddZoneStep());
        // CalculateAndStore uses a tolerance of 0.001 and leaves its result on
        // model.ProjectMetrics. That property is nullable, hence the ! on the next line.
        ProjectMetricsCalculator.CalculateAndStore(model, 0.001);
        return model.ProjectMetrics!;
    }

    [Fact]
    public void MetricsGiveFarCoverageZoneFiguresAndPerUseTotals()
    {
        var metrics = Calculate();

        // Block A is picked by area, since 10000 < 12000 < 14000.
        var blockA = metrics.ParcelMetrics.Single(p => p.LandArea < 12000);
        // FAR = 2400 / 10000 = 0.24. Coverage = 600 (the 20 × 30 footprint) / 10000 × 100 = 6, so
        // coverage is a percentage. Rounding strips floating-point noise.
        Assert.Equal((0.24, 6), (Math.Round(blockA.FAR, 9), Math.Round(blockA.CoverageRatio, 9)));
        // Built area is 2400 + 2 × 10 × 10 = 2600. Land is 10000 + 14000 = 24000.
        Assert.Equal((2600, 24000), (Math.Round(metrics.TotalBuiltUpArea, 6), Math.Round(metrics.TotalLandArea, 6)));
        Assert.Equal(2600 / 24000.0, metrics.OverallFAR, 1e-9);
        // Footprints 600 + 100 = 700 over 24000 land, scaled to percent.
        Assert.Equal(700 / 24000.0 * 100, metrics.OverallCoverageRatio, 1e-6);
        Assert.Equal(2400, metrics.BuiltAreaByUse.Single(x => x.use.Name == "Residential").area, 1e-6);
        Assert.Equal(200, metrics.BuiltAreaByUse.Single(x => x.use.Name == "Retail").area, 1e-6);
        // Both parcels stay Public, so there is a single land-use entry.
        Assert.Equal(24000, Assert.Single(metrics.LandAreaByUse).landArea, 1e-6);
        // These match the grid's 1050 of centerline and 10500 of road area.
        Assert.Equal((1050, 10500), (metrics.TotalTransitLength, metrics.TotalTransitArea));

        var zone = Assert.Single(metrics.ZoneMetrics);
        // The zone rectangle 2..108 holds block A and its building but not block B. The test
        // expects no transit to be counted.
        Assert.Equal((1, 1, 0), (zone.BuildingCount, zone.ParcelCount, zone.TransitCount));
        Assert.Equal((10000, 2400), (Math.Round(zone.TotalLandArea, 6), Math.Round(zone.TotalBuiltArea, 6)));
        Assert.Equal((0.24, 6), (Math.Round(zone.FAR, 9), Math.Round(zone.CoveragePercentage, 9)));
        Assert.Equal("Residential", Assert.Single(zone.BuiltAreaByUse).Use.Name);
    }

    [Fact]
    public void SavedMetricsListPerUseEntriesWithTheirValues()
    {
        // The "new" folder is never created here, so the read below only works if Save creates the
        // directory itself.
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "new", "metrics.json");

        ProjectMetricsJsonSerializer.Save(Calculate(), path);

        using var json = JsonDocument.Parse(File.ReadAllText(path));
        // Per-use lists serialize as tuple objects, Item1 being the use (with Name) and Item2 the
        // value. Single throws if a name is missing or repeated.
        static double Value(JsonElement list, string use) => list.EnumerateArray()
            .Single(e => e.GetProperty("Item1").GetProperty("Name").GetString() == use).GetProperty("Item2").GetDouble();
        var root = json.RootElement;
        Assert.Equal(2400, Value(root.GetProperty("areaPerUse"), "Residential"), 1e-6);
        Assert.Equal(200, Value(root.GetProperty("areaPerUse"), "Retail"), 1e-6);
        Assert.Equal(24000, Value(root.GetProperty("landAreaByUse"), "Public"), 1e-6);
        Assert.Equal(10000, Value(root.GetProperty("zoneMetrics")[0].GetProperty("LandAreaByUse"), "Public"), 1e-6);

        // A bare file name resolves against the current directory, so the finally block deletes
        // it.
        var bare = $"metrics-{Guid.NewGuid():N}.json";
        try
        {
            ProjectMetricsJsonSerializer.Save(Calculate(), bare);
            Assert.True(File.Exists(bare));
        }
        finally { File.Delete(bare); }
    }
}
