/*
 * Holds a monotone chain as a doubly linked list of MonotoneVertex nodes, running upward from
 * BottomVertex, together with its base edge. Callers have to link the Above pointers themselves.
 */
namespace PELSATIX.Urban.Core.GeometryOperations.Triangulation;

internal class MonotoneMountain
{
    internal MonotoneVertex BottomVertex { get; }

    internal TriangulationEdge Base { get; }

    internal MonotoneMountain(MonotoneVertex bottomVertex, TriangulationEdge @base)
    {
        BottomVertex = bottomVertex;
        Base = @base;
    }

    /// <summary>
    /// True when the chain has fewer than three vertices, which is too few to make a triangle.
    /// </summary>
    internal bool IsDegenerated
    {
        get
        {
            if (BottomVertex.Above == null)
            {
                return true;
            }

            if (BottomVertex.Above.Above == null)
            {
                return true;
            }

            return false;
        }
    }
}

internal class MonotoneVertex
{
    internal TriangulationVertex Vertex { get; }

    internal MonotoneVertex? Above { get; set; }

    internal MonotoneVertex? Below { get; set; }

    /// <summary>
    /// Only Below is set here. Above stays null until it is linked.
    /// </summary>
    internal MonotoneVertex(TriangulationVertex vertex, MonotoneVertex? below = null)
    {
        Vertex = vertex;
        Below = below;
    }

    /// <summary>
    /// True at either end of the chain.
    /// </summary>
    internal bool IsBaseVertex => Above == null || Below == null;
}
