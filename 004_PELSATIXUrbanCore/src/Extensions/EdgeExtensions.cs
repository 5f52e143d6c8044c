using PELSATIX.Urban.Core.Models.UrbanGraph;
using Rhino.Geometry;

namespace PELSATIX.Urban.Core.Extensions;

/// <summary>
/// Extension methods for <see cref="Edge"/> objects mapping them to geometry structures.
/// </summary>
public static class EdgeExtensions
{
    /// <summary>
    /// Converts an edge to a Rhino straight line segment.
    /// </summary>
    public static Line ToLine(this Edge edge) => new(edge.Start.Point, edge.End.Point);
}
