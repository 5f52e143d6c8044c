using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace PELSATIX.Urban.Core.Extensions;

/// <summary>
/// Extension methods for <see cref="PELSATIX.Urban.Core.Models.UrbanGraph.GraphNode"/> objects.
/// </summary>
public static class GraphNodeExtensions
{
    /// <summary>
    /// Determines whether a 3D line intersects with any of the edges attached to the node.
    /// </summary>
    /// <param name="node">The target graph node to query.</param>
    /// <param name="line">The line segment to test for intersections.</param>
    /// <param name="tolerance">The absolute tolerance used for intersection testing.</param>
    /// <returns>True if the line intersects any edge in the node; false otherwise.</returns>
    public static bool Intersects(this Models.UrbanGraph.GraphNode node, Line line, double tolerance = 1e-5)
    {
        // Only the edges attached to this node are tested. A node with no edges returns false.
        foreach (var edge in node.Edges)
        {
            // Passing true as the last argument tests the finite segments rather than infinite
            // lines.
            if (Intersection.LineLine(line, edge.ToLine(), out _, out _, tolerance, true))
            {
                return true;
            }
        }
        return false;
    }
}
