using Rhino.Geometry;

namespace PELSATIX.Urban.Core.Extensions;

public static class Point2dExtensions
{
    public static Point3d ToPoint3d(this Point2d point, double z = 0)
    {
        return new Point3d(point.X, point.Y, z);
    }

    /// <summary>
    /// Built-in Graham scan convex hull for Point2d.
    /// Returns vertices in counter-clockwise order, no duplicate closing point.
    /// </summary>
    public static List<Point2d> GrahamConvexHull(this IEnumerable<Point2d> points)
    {
        Point2d[] ptsArray = points.ToArray();

        // Find pivot (lowest Y, then leftmost X)
        Point2d pivot = ptsArray[0];
        int pivotIdx = 0;
        // Ties in Y within 1e-12 go to the smaller X, so among points (3,0) and (1,0) the pivot is
        // (1,0).
        for (int i = 1; i < ptsArray.Length; i++)
        {
            if (ptsArray[i].Y < pivot.Y - 1e-12 ||
                (Math.Abs(ptsArray[i].Y - pivot.Y) < 1e-12 && ptsArray[i].X < pivot.X - 1e-12))
            {
                pivot = ptsArray[i];
                pivotIdx = i;
            }
        }

        // Sort by polar angle from pivot, then by distance
        var sorted = ptsArray.Where((p, i) => i != pivotIdx)
            .OrderBy(p => Math.Atan2(p.Y - pivot.Y, p.X - pivot.X))
            .ThenBy(p => (p.X - pivot.X) * (p.X - pivot.X) + (p.Y - pivot.Y) * (p.Y - pivot.Y))
            .ToList();

        // Build hull
        var hull = new List<Point2d> { pivot };

        foreach (var p in sorted)
        {
            // Any turn that is not strictly counter-clockwise removes b, which also drops
            // collinear points.
            while (hull.Count >= 2)
            {
                var a = hull[hull.Count - 2];
                var b = hull[hull.Count - 1];
                // Cross product of (b - a) × (p - a): negative = right turn, remove b
                double cross = (b.X - a.X) * (p.Y - a.Y) - (b.Y - a.Y) * (p.X - a.X);
                if (cross > 1e-12) break; // CCW turn, keep
                hull.RemoveAt(hull.Count - 1);
            }
            hull.Add(p);
        }

        return hull;
    }
}
