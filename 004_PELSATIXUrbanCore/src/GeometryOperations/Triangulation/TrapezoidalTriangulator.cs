/*
 * Turns a Profile2D outline and its holes into triangles in the XY plane. Vertex rings are read
 * from the profile, snapped to a grid set by the tolerance, and turned into edges that are
 * inserted in shuffled order into a trapezoid search structure. The trapezoids marked inside are
 * grouped by the side edge they lean on, and each group becomes a chain of vertices over that base
 * edge. Each chain is then cut into triangles by a sweep that clips one vertex at a time.
 * Triangles come back with Z set to 0.
 */
using PELSATIX.Urban.Core.Extensions;
using PELSATIX.Urban.Core.Models.GeometryElements;
using Rhino.Geometry;

namespace PELSATIX.Urban.Core.GeometryOperations.Triangulation;

/// <summary>
/// Triangulates a profile (2D polygon with oriented outline and optional holes) using the
/// Trapezoidal decomposition method. Returns a list of triangles as point triples with Z=0.
/// </summary>
internal static class TrapezoidalTriangulator
{
    /// <summary>
    /// Upper limit on the angle at a vertex that the first sweep pass will clip; wider vertices are
    /// left for later passes, each with a raised limit.
    /// </summary>
    private const double AngleThreshold = 150.0;
    /// <summary>
    /// Added to the smallest skipped angle to form the next pass's limit, so that angle itself
    /// passes the strict greater-than test.
    /// </summary>
    private const double AngleEpsilon = 0.1;

    internal static List<(Point3d A, Point3d B, Point3d C)> Triangulate(Profile2D profile, double tolerance = 1e-5)
    {
        var rings = ExtractVertexRings(profile);
        // Counts vertices across every ring, so a profile whose outline and holes have fewer than
        // three points between them yields no triangles.
        if (rings.Sum(r => r.Count) < 3)
            return [];

        // Snapping happens before any edge is built, so every edge and every search step sees the
        // same grid coordinates.
        var snappedRings = rings.Select(ring => ring.Select(v => Snap(v, tolerance)).ToList()).ToList();
        var allTrapezoids = Trapezoidation(snappedRings);
        var insideTrapezoids = SelectInsideTrapezoids(allTrapezoids);
        if (insideTrapezoids.Count == 0)
            return [];

        // Only X and Y were read from the profile, so each triangle is rebuilt as Point3d with Z =
        // 0.
        return MakeTriangles(MakeMonotoneMountains(insideTrapezoids))
            .Select(t => (new Point3d(t.A.X, t.A.Y, 0), new Point3d(t.B.X, t.B.Y, 0), new Point3d(t.C.X, t.C.Y, 0)))
            .ToList();
    }

    private static List<List<TriangulationVertex>> ExtractVertexRings(Profile2D profile)
    {
        var rings = new List<List<TriangulationVertex>>();

        var outlineVertices = profile.Outline.Points()
            .Select(p => new TriangulationVertex(p.X, p.Y)).ToList();
        RemoveDuplicateClosure(outlineVertices);
        rings.Add(outlineVertices);

        foreach (var hole in profile.Holes)
        {
            var holeVertices = hole.Points()
                .Select(p => new TriangulationVertex(p.X, p.Y)).ToList();
            RemoveDuplicateClosure(holeVertices);
            rings.Add(holeVertices);
        }

        return rings;
    }

    private static void RemoveDuplicateClosure(List<TriangulationVertex> ring)
    {
        // A ring stored closed, with its first point repeated at the end, would give a zero-length
        // edge; only that one trailing copy is dropped, and a ring of one point is left as it is.
        if (ring.Count > 1 && ring[0] == ring[^1])
            ring.RemoveAt(ring.Count - 1);
    }

    private static TriangulationVertex Snap(TriangulationVertex v, double tolerance)
    {
        // Rounds to the nearest multiple of tolerance, which must be non-zero. Example: tolerance
        // 1e-5 gives invTol 100000; X = 1.234567 becomes Math.Round(123456.7) = 123457, then
        // 1.23457.
        var invTol = 1.0 / tolerance;
        return new TriangulationVertex(
            Math.Round(v.X * invTol) / invTol,
            Math.Round(v.Y * invTol) / invTol);
    }

    private static List<TriangulationTrapezoid> Trapezoidation(List<List<TriangulationVertex>> polygons)
    {
        // A fixed seed keeps the shuffle, and so the trapezoids and triangles, the same from run
        // to run for the same input.
        var random = new Random(42);
        var edges = new List<TriangulationEdge>();
        // Each ring is closed here by pairing its last vertex with its first through the modulo.
        foreach (var polygon in polygons)
            for (var i = 0; i < polygon.Count; i += 1)
                edges.Add(new TriangulationEdge(polygon[i], polygon[(i + 1) % polygon.Count]));

        // Shuffle edges for randomized incremental construction.
        for (var i = edges.Count - 1; i > 0; i -= 1)
        {
            var j = random.Next(i + 1);
            (edges[i], edges[j]) = (edges[j], edges[i]);
        }

        // The edge registry is static state on TriangulationTrapezoid; it is reset before the new
        // root is made so entries from an earlier call are not seen.
        TriangulationTrapezoid.ClearEdgeRegistry();
        // The root starts as one leaf wrapping a default trapezoid and keeps its object identity
        // while the tree grows under it, so every insert goes through it.
        var root = new TriangulationNode(new TriangulationTrapezoid());
        var insertedVertices = new HashSet<TriangulationVertex>();
        foreach (var edge in edges)
        {
            // An endpoint shared by two edges is inserted as a vertex only the first time; the
            // flags tell InsertEdge whether each endpoint was added by this step.
            var topIsNew = insertedVertices.Add(edge.TopVertex);
            if (topIsNew) root.InsertVertex(edge.TopVertex);
            var bottomIsNew = insertedVertices.Add(edge.BottomVertex);
            if (bottomIsNew) root.InsertVertex(edge.BottomVertex);
            root.InsertEdge(edge, topIsNew, bottomIsNew);
        }

        return root.GetAllTraps();
    }

    private static List<TriangulationTrapezoid> SelectInsideTrapezoids(List<TriangulationTrapezoid> allTrapezoids)
        => allTrapezoids.Where(t => t.IsInside).ToList();

    private static List<MonotoneMountain> MakeMonotoneMountains(List<TriangulationTrapezoid> insideTrapezoids)
    {
        // For each base edge, walks its bottom-to-top vertex map from the base's bottom vertex,
        // linking MonotoneVertex objects both ways until a vertex with no successor ends the
        // chain.
        var mountainBaseEdges = GroupVerticesByMountain(insideTrapezoids);

        var mountains = new List<MonotoneMountain>();
        foreach (var (baseEdge, xMonotoneVerticesDict) in mountainBaseEdges)
        {
            MonotoneVertex? previous = null;
            var vertex = baseEdge.BottomVertex;
            var isFirst = true;
            while (true)
            {
                var monotoneVertex = new MonotoneVertex(vertex, previous);
                if (previous != null) previous.Above = monotoneVertex;
                // The vertex with no entry is the chain's top; it already has its node and Below
                // link when the loop stops.
                if (!xMonotoneVerticesDict.TryGetValue(vertex, out var next)) break;
                vertex = next;
                previous = monotoneVertex;
                // The mountain is registered once, on the first step, starting at the node of the
                // base's bottom vertex; if that bottom vertex has no entry in the map, no mountain
                // is added for this base.
                if (!isFirst) continue;
                mountains.Add(new MonotoneMountain(monotoneVertex, baseEdge));
                isFirst = false;
            }
        }

        return mountains;
    }

    private static Dictionary<TriangulationEdge, Dictionary<TriangulationVertex, TriangulationVertex>>
        GroupVerticesByMountain(List<TriangulationTrapezoid> trapezoids)
    {
        var result = new Dictionary<TriangulationEdge, Dictionary<TriangulationVertex, TriangulationVertex>>();
        foreach (var trap in trapezoids)
        {
            var edges = new List<TriangulationEdge>();
            // A side edge is kept only when it does not run exactly from this trapezoid's bottom
            // vertex to its top vertex; a kept edge becomes the key under which the trapezoid's
            // bottom-to-top step is recorded.
            if (trap.LeftEdge is { } left && (trap.BottomVertex != left.BottomVertex || trap.TopVertex != left.TopVertex))
                edges.Add(left);
            if (trap.RightEdge is { } right && (trap.BottomVertex != right.BottomVertex || trap.TopVertex != right.TopVertex))
                edges.Add(right);

            // If both sides are missing or both match the trapezoid's own vertices, the trapezoid
            // gives no chain step and is treated as an error.
            if (edges.Count == 0)
                throw new InvalidOperationException("Inconsistent trapezoid.");

            foreach (var edge in edges)
            {
                if (!result.TryGetValue(edge, out var dict))
                {
                    dict = [];
                    result[edge] = dict;
                }

                // Maps bottom to top so MakeMonotoneMountains can step upward; a trapezoid lacking
                // either vertex adds its edge key but no step.
                if (trap.BottomVertex is { } bottom && trap.TopVertex is { } top)
                    dict[bottom] = top;
            }
        }

        return result;
    }

    private static List<(TriangulationVertex A, TriangulationVertex B, TriangulationVertex C)>
        MakeTriangles(List<MonotoneMountain> mountains)
    {
        var triangles = new List<(TriangulationVertex, TriangulationVertex, TriangulationVertex)>();
        foreach (var mountain in mountains)
            TriangulateMonotoneMountain(mountain, triangles);
        return triangles;
    }

    // Classic monotone triangulation sweep (Fournier-Montuno).
    // Vertices whose angle exceeds the threshold are skipped to avoid near-degenerate slivers;
    // the sweep then repeats with the smallest skipped angle as the new threshold.
    private static void TriangulateMonotoneMountain(
        MonotoneMountain mountain,
        List<(TriangulationVertex, TriangulationVertex, TriangulationVertex)> triangles,
        double angleThreshold = AngleThreshold)
    {
        // The chain is walked from the node above the base bottom up to the base top; each clipped
        // vertex is unlinked, so the chain shrinks over the passes.
        if (mountain.IsDegenerated) return;

        var uniqueVertex = mountain.BottomVertex.Above!;
        // Reference winding taken from the base edge and the first chain vertex; a chain vertex
        // whose turn differs from it is reflex and is passed over in this pass.
        var triangleOrientationIsCCW = TriangulationVertex.CounterClockwise(
            mountain.Base.TopVertex, mountain.Base.BottomVertex, uniqueVertex.Vertex);
        var current = uniqueVertex;
        var smallestDeviatingAngle = 180.0;
        while (current.IsBaseVertex is false)
        {
            var below = current.Below!;
            var above = current.Above!;
            if (TriangulationVertex.CounterClockwise(below.Vertex, current.Vertex, above.Vertex)
                != triangleOrientationIsCCW)
            {
                current = above;
                continue;
            }

            var angle = TriangulationVertex.Angle(below.Vertex, current.Vertex, above.Vertex);
            // Example: with threshold 150, vertices at 165 and 172 are skipped and 165 is
            // remembered; the next pass uses 165.1, which clips the 165 vertex but still skips
            // 172.
            if (angle > angleThreshold)
            {
                current = above;
                smallestDeviatingAngle = angle < smallestDeviatingAngle ? angle : smallestDeviatingAngle;
                continue;
            }

            TriangulationVertex v1, v2, v3;
            // The turn (below, current, above) matches the reference winding here, so swapping the
            // last two when that winding is clockwise makes every emitted triangle
            // counterclockwise by TriangulationVertex.CounterClockwise.
            if (!triangleOrientationIsCCW) (v1, v2, v3) = (below.Vertex, above.Vertex, current.Vertex);
            else (v1, v2, v3) = (below.Vertex, current.Vertex, above.Vertex);

            triangles.Add((v1, v2, v3));

            below.Above = above;
            above.Below = below;
            // The step goes back to below, whose angle has just changed, unless below is the base
            // vertex, in which case the walk continues at above.
            current = below.IsBaseVertex ? above : below;
        }

        // Another pass runs while the mountain is not degenerated, with the limit raised just past
        // the smallest skipped angle; if nothing was skipped the limit becomes 180.1.
        if (!mountain.IsDegenerated)
            TriangulateMonotoneMountain(mountain, triangles, smallestDeviatingAngle + AngleEpsilon);
    }
}
