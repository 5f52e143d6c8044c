using Rhino.Geometry;
using PELSATIX.Urban.Core.Extensions;
using PELSATIX.Urban.Core.Models;
using PELSATIX.Urban.Core.Models.GeometryElements;

namespace PELSATIX.Urban.Core.ModelActions.EditData;

/// <summary>
/// Emitted when the user draws a building footprint inside a zone.
/// </summary>
public record BuildingFootprintData : IModelEditData
{
    public Polygon2D Footprint { get; }
    public double TypicalFloorHeight { get; }
    public int FloorCount { get; }
    public Use Use { get; }

    public BuildingFootprintData(
        Polygon2D footprint,
        double typicalFloorHeight,
        int floorCount,
        Use use)
    {
        // Footprint is checked for null and self-intersection at construction, so a stored
        // instance never holds a self-intersecting polygon.
        ArgumentNullException.ThrowIfNull(footprint, nameof(footprint));

        if (footprint.Geometry.IsSelfIntersecting())
            throw new ArgumentException("Building footprint must not self-intersect.", nameof(footprint));

        Footprint = footprint;
        // Floor height, floor count and use are stored without range or null checks; zero or
        // negative values pass through.
        TypicalFloorHeight = typicalFloorHeight;
        FloorCount = floorCount;
        Use = use;
    }
}

/// <summary>
/// Emitted when the user deletes a building (all geometry in the group should be removed).
/// </summary>
public record BuildingDeletionData(List<Guid> GeometryIds) : IModelEditData;
