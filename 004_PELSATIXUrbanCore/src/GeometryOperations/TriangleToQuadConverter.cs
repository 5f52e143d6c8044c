/*
 * Merges pairs of adjacent triangles of a flat mesh at z=0 into convex quads, and keeps the
 * triangles it cannot pair. It first maps each undirected edge to the faces that use it, then
 * derives a neighbour list for each face from the edges shared by exactly two faces. Faces are
 * visited greedily in index order, and each unmerged triangle is joined to the unmerged neighbour
 * whose quad has the two diagonals closest in length. A shared merged flag array stops any face
 * from being used twice. The output reuses the source vertex list, so face indices carry over
 * unchanged.
 */
using Rhino.Geometry;

namespace PELSATIX.Urban.Core.GeometryOperations;

internal static class TriangleToQuadConverter
{
    public static Mesh Convert(Mesh mesh)
    {
        ArgumentNullException.ThrowIfNull(mesh);
        if (mesh.Faces.Count == 0)
        {
            // An empty input gives a new empty mesh, not a copy, so any vertices it held are
            // dropped.
            return new Mesh();
        }

        if (mesh.Faces.Any(f => !f.IsTriangle))
        {
            throw new ArgumentException("All faces must be triangles");
        }

        // IsQuadConvex reads only X and Y, so a vertex off z=0 by more than 1e-6 is refused rather
        // than tested wrongly.
        if (mesh.Vertices.Any(v => Math.Abs(v.Z) > 1e-6))
        {
            throw new ArgumentException("Mesh must be planar at z=0");
        }
        if (mesh.Faces.Count <= 1)
        {
            // One triangle has no neighbour to pair with, so it is returned as a copy.
            return mesh.DuplicateMesh();
        }

        var edgeToTris = BuildEdgeMap(mesh);
        var neighbors = BuildNeighborLists(mesh.Faces.Count, edgeToTris);
        var merged = new bool[mesh.Faces.Count];
        var outputQuads = new List<(int A, int B, int C, int D)>();
        var outputTris = new List<(int A, int B, int C)>();

        // The pairing depends on face order, because an earlier triangle takes its best neighbour
        // before later triangles are considered.
        for (var t = 0; t < mesh.Faces.Count; t++)
        {
            if (merged[t])
            {
                continue;
            }

            var best = FindBestMergePair(t, mesh, neighbors, merged);
            if (best.HasValue)
            {
                var (neighborIdx, uA, s0, s1, uB) = best.Value;
                outputQuads.Add((uA, s0, uB, s1));
                merged[t] = true;
                merged[neighborIdx] = true;
            }
            else
            {
                var face = mesh.Faces[t];
                // A triangle with no usable partner keeps its original winding.
                outputTris.Add((face.A, face.B, face.C));
            }
        }

        return BuildResultMesh(mesh, outputQuads, outputTris);
    }

    private static Dictionary<(int, int), List<int>> BuildEdgeMap(Mesh mesh)
    {
        // Map each canonical edge (smaller index first) to the list of triangle indices that share it.
        var edgeToTris = new Dictionary<(int, int), List<int>>();
        for (var ti = 0; ti < mesh.Faces.Count; ti++)
        {
            var face = mesh.Faces[ti];
            AddEdge(edgeToTris, ti, face.A, face.B);
            AddEdge(edgeToTris, ti, face.B, face.C);
            AddEdge(edgeToTris, ti, face.C, face.A);
        }

        return edgeToTris;
    }

    private static void AddEdge(Dictionary<(int, int), List<int>> map, int faceIdx, int v0, int v1)
    {
        var key = v0 < v1 ? (v0, v1) : (v1, v0);
        if (!map.TryGetValue(key, out var list))
        {
            list = [];
            map[key] = list;
        }

        list.Add(faceIdx);
    }

    private static List<int>[] BuildNeighborLists(int faceCount, Dictionary<(int, int), List<int>> edgeToTris)
    {
        var neighbors = new List<int>[faceCount];
        for (var i = 0; i < faceCount; i++)
        {
            neighbors[i] = [];
        }

        foreach (var kvp in edgeToTris)
        {
            // Boundary edges (one face) and edges shared by three or more faces give no neighbour
            // link.
            if (kvp.Value.Count != 2)
            {
                continue;
            }

            var t1 = kvp.Value[0];
            var t2 = kvp.Value[1];
            neighbors[t1].Add(t2);
            neighbors[t2].Add(t1);
        }

        return neighbors;
    }

    private static (int NeighborIndex, int UA, int S0, int S1, int UB)? FindBestMergePair(
        int triIdx, Mesh mesh, List<int>[] neighbors, bool[] merged)
    {
        var tri = mesh.Faces[triIdx];
        var bestAspect = double.MaxValue;
        (int, int, int, int, int)? best = null;

        foreach (var neighborIdx in neighbors[triIdx])
        {
            if (merged[neighborIdx])
            {
                continue;
            }

            // If a neighbour shares all three vertices, shared is 3 and the pair is skipped.
            if (!TryGetSharedEdge(tri, mesh.Faces[neighborIdx], out var s0, out var s1, out var uA, out var uB))
            {
                continue;
            }

            // The quad is listed as uA, s0, uB, s1, which keeps triangle a's winding. For a =
            // (A,B,C) sharing B and C, the quad is A, B, uB, C.
            if (!IsQuadConvex(mesh, uA, s0, uB, s1))
            {
                continue;
            }

            var sharedEdgeLength = mesh.Vertices[s0].DistanceTo(mesh.Vertices[s1]);
            var opposingDiagonal = mesh.Vertices[uA].DistanceTo(mesh.Vertices[uB]);

            // The shared edge and the line between the two unshared vertices are the quad's two
            // diagonals.
            var minDiagonal = Math.Min(sharedEdgeLength, opposingDiagonal);
            var maxDiagonal = Math.Max(sharedEdgeLength, opposingDiagonal);

            if (minDiagonal < 1e-10)
            {
                continue;
            }

            // Equal diagonals give 1, as in a square. Diagonals of 2 and 1 give 2, so the pair
            // that scores lower wins.
            var aspect = maxDiagonal / minDiagonal;
            if (aspect < bestAspect)
            {
                bestAspect = aspect;
                best = (neighborIdx, uA, s0, s1, uB);
            }
        }

        return best;
    }

    /// <summary>
    /// s0 and s1 follow a's cyclic order after uA. Returns true only when exactly two vertices are shared.
    /// </summary>
    private static bool TryGetSharedEdge(MeshFace a, MeshFace b, 
        out int s0, out int s1, out int uA, out int uB)
    {
        var va = new[] { a.A, a.B, a.C };
        var vb = new[] { b.A, b.B, b.C };
        // The -1 values remain only when the pair is rejected.
        s0 = -1; s1 = -1; uA = -1; uB = -1;
        var shared = 0;
        foreach (var v in va)
        {
            if (vb.Contains(v))
            {
                if (shared == 0) { s0 = v; } else { s1 = v; }
                shared++;
            }
            else
            {
                uA = v;
            }
        }
        foreach (var v in vb)
        {
            if (!va.Contains(v))
            {
                uB = v;
            }
        }
        // With uA in the middle of a, array order gives the shared pair against a's winding.
        if (uA == a.B) { (s0, s1) = (s1, s0); }
        return shared == 2;
    }

    private static bool IsQuadConvex(Mesh mesh, int a, int b, int c, int d)
    {
        var p0 = mesh.Vertices[a]; var p1 = mesh.Vertices[b];
        var p2 = mesh.Vertices[c]; var p3 = mesh.Vertices[d];
        // Shoelace formula for the signed area of a->b->c->d in the XY plane. The quad is rejected
        // when the absolute area is 1e-10 or less, or when any corner does not turn the same way
        // as the area's sign, as at the reflex corner of a dart.
        var area = 0.5 * ((p0.X * p1.Y - p1.X * p0.Y) + (p1.X * p2.Y - p2.X * p1.Y)
                        + (p2.X * p3.Y - p3.X * p2.Y) + (p3.X * p0.Y - p0.X * p3.Y));
        return Math.Abs(area) > 1e-10
            && Turn(p3, p0, p1) * area > 0 && Turn(p0, p1, p2) * area > 0
            && Turn(p1, p2, p3) * area > 0 && Turn(p2, p3, p0) * area > 0;

        // Z of the cross product of edge o->p and edge p->q: the turn at corner p.
        static double Turn(Point3d o, Point3d p, Point3d q) =>
            (p.X - o.X) * (q.Y - p.Y) - (p.Y - o.Y) * (q.X - p.X);
    }

    private static Mesh BuildResultMesh(
        Mesh source,
        List<(int A, int B, int C, int D)> quads,
        List<(int A, int B, int C)> tris)
    {
        var result = new Mesh();
        // The vertices are copied in their original order, so the source indices stay valid.
        // Vertices that no face uses are kept.
        result.Vertices.AddVertices(source.Vertices);

        foreach (var (a, b, c, d) in quads)
        {
            result.Faces.AddFace(a, b, c, d);
        }

        foreach (var (a, b, c) in tris)
        {
            // Pass c twice to explicitly create a triangle (3,3) cannot be interpreted as a quad.
            result.Faces.AddFace(a, b, c, c);
        }

        // Normals are rebuilt because the face layout has changed.
        result.Normals.ComputeNormals();
        return result;
    }
}
