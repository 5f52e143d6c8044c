using PELSATIX.Urban.Core.Models.GeometryElements;
using PELSATIX.Urban.Core.Models.UrbanElements;

namespace PELSATIX.Urban.Core.ModelActions.EditData;

/// <summary>
/// Data record for modifying an existing zone or creating a new zone in the UrbanModel.
/// </summary>
/// <param name="Boundary">The boundary polygon of the zone.</param>
/// <param name="Name">The name of the zone.</param>
public record ZoneData(Polygon2D Boundary, string Name) : IModelEditData
{
    /// <summary>
    /// Each call builds a new Zone from Boundary and Name. The record carries no zone id.
    /// </summary>
    public Zone ToZone() => new(Boundary, Name);
}
