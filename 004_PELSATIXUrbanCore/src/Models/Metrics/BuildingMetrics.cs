/*
 * Derives a building's figures once at construction: footprint from the ground-floor outline,
 * volume from the envelope, height, and floor-plate area summed per Use, with BuiltUpArea taken as
 * the total of those per-use sums.
 */
using PELSATIX.Urban.Core.Models.UrbanElements;

namespace PELSATIX.Urban.Core.Models.Metrics;

public class BuildingMetrics : IMetrics
{
    public Guid SourceElementId { get; }

    public double BuiltUpArea { get; }
    public double Volume { get; }
    public double FootprintArea { get; }

    public double Height { get; }

    public Dictionary<Use, double> AreaPerUse { get; }

    public BuildingMetrics(Building building)
    {
        SourceElementId = building.Id;

        FloorPlate groundFloor = building.GroundFloor();
        FootprintArea = groundFloor.Outline.Area();
        Volume = building.Envelope.Volume();
        Height = building.Height();
        AreaPerUse = ConstructAreaPerUse(building.FloorPlates);
        // Summing the per-use totals gives the area of every floor plate, and 0 for a building
        // with no floor plates.
        BuiltUpArea = AreaPerUse.Sum(x => x.Value);
    }

    private static Dictionary<Use, double> ConstructAreaPerUse(
        IReadOnlyList<FloorPlate> floorPlates)
    {
        if (floorPlates.Count == 0)
        {
            return new Dictionary<Use, double>();
        }

        return
            floorPlates
                .GroupBy(x => x.Use)
                .ToDictionary(
                    grp => grp.Key,
                    grp => grp.Sum(item => item.Area()));
    }
}
