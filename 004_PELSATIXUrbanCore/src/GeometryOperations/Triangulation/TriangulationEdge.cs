/*
 * Holds a polygon edge with its endpoints ordered by the vertex comparison, so the same segment
 * built from either direction is equal and hashes alike. It also answers the side-of-edge and
 * X-at-Y queries used by the trapezoid search.
 */
namespace PELSATIX.Urban.Core.GeometryOperations.Triangulation;

/// <summary>
/// Represents an edge (segment) of a polygon for trapezoidal decomposition.
/// </summary>
internal readonly struct TriangulationEdge : IEquatable<TriangulationEdge>
{
    internal TriangulationVertex BottomVertex { get; }
    internal TriangulationVertex TopVertex { get; }

    internal TriangulationEdge(TriangulationVertex start, TriangulationVertex end)
    {
        // Endpoints are swapped when start compares greater, so BottomVertex is never greater than
        // TopVertex.
        if (start > end)
        {
            BottomVertex = end;
            TopVertex = start;
        }
        else
        {
            BottomVertex = start;
            TopVertex = end;
        }
    }

    internal TriangulationVertex MidPoint => BottomVertex.MidPoint(TopVertex);

    internal TriangulationVertex GetVertex(bool top) => top ? TopVertex : BottomVertex;

    internal bool IsVertexAtTheRight(TriangulationVertex vertex)
    {
        var xWhenSameY = GetXByY(vertex.Y);
        // The comparison is strict: a vertex lying on the edge's line counts as left.
        return vertex.X > xWhenSameY;
    }

    /// <summary>
    /// Interpolates the edge's X value for a given Y.
    /// </summary>
    internal double GetXByY(double y)
    {
        var x1 = BottomVertex.X;
        var x2 = TopVertex.X;
        var y1 = BottomVertex.Y;
        var y2 = TopVertex.Y;

        if (y1 == y2) return (x1 + x2) / 2; // horizontal or zero-length edge

        // Not clamped to the edge's Y range, so a Y outside it extrapolates along the line.
        // Example: bottom (0,0), top (4,2), y = 1 gives t = 0.5 and x = 2.
        var t = (y - y1) / (y2 - y1);
        return x1 + t * (x2 - x1);
    }

    internal static TriangulationVertex? GetEdgeVertex(TriangulationEdge? edge, bool top)
        => edge?.GetVertex(top);

    public bool Equals(TriangulationEdge other) => BottomVertex == other.BottomVertex && TopVertex == other.TopVertex;
    public override bool Equals(object? obj) => obj is TriangulationEdge other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(BottomVertex, TopVertex);
    public static bool operator ==(TriangulationEdge left, TriangulationEdge right) => left.Equals(right);
    public static bool operator !=(TriangulationEdge left, TriangulationEdge right) => !left.Equals(right);
}
