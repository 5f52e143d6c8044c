/*
 * Gives Polygon2D centroid, segment, point and containment helpers, and a split that forwards to
 * the PolyCurve2D split. ContainsOrCoincides first rejects a line that crosses the boundary at any
 * point other than the line's own endpoints. It then judges the line by where its midpoint falls.
 */
using PELSATIX.Primitives;
using PELSATIX.Primitives.Extensions;
using PELSATIX.Urban.Core.Models.GeometryElements;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using static Rhino.Render.TextureGraphInfo;

namespace PELSATIX.Urban.Core.Extensions;

public static class Polygon2DExtensions
{
    public static Point3d Centroid(this Polygon2D polygon) => AreaMassProperties.Compute(polygon.Geometry).Centroid;

    public static IEnumerable<Line> Segments(this Polygon2D polygon)
    {
        // The closed curve repeats point 0 as its last point, so the last segment ends there and
        // no segment starts at the repeated point.
        for (int i = 0; i < polygon.Geometry.PointCount - 1; i++)
        {
            var current = polygon.Geometry.Point(i);
            int nextIndex = i + 1;
            var next = polygon.Geometry.Point(nextIndex);
            yield return new Line(current, next);
        }
    }

    public static List<Polygon2D> Split(this Polygon2D polygon, IEnumerable<Curve2D> splitters, double tolerance = 1e-6)
    {
        var splittersL = splitters.ToList();
        // Any splitter with degree above 1 stops the split, and the input polygon is returned as a
        // one-item list.
        if (splittersL.Any(x => x.Geometry.Degree > 1))
            return [polygon];

        return PolyCurve2D.Create(polygon.Geometry)!.Split(splitters, tolerance).Select(x => Polygon2D.Create(x.Geometry)).ToList();
    }

    public static List<Point3d> Points(this Polygon2D polygon)
    {
        // The list holds the polyline's points, so for a closed outline the first point appears
        // again at the end.
        polygon.Geometry.TryGetPolyline(out var polyline);

        return polyline.ToList();
    }

    public static bool ContainsOrCoincides(this Polygon2D polygon, Line line, double tolerance = 1E-5)
    {
        var intersections = Intersection.CurveCurve(polygon.Geometry, line.ToNurbsCurve(), tolerance, tolerance);

        Point3d fromPoint = line.PointAt(0);
        Point3d toPoint = line.PointAt(1);

        foreach (IntersectionEvent intersection in intersections)
        {
            // Overlaps are skipped here, so a line running along an edge is left for the midpoint
            // test.
            if (!intersection.IsOverlap)
            {
                Point3d pointOnLine = intersection.PointB;

                // If distance > 0, it's NOT an endpoint
                if (pointOnLine.DistanceTo(fromPoint).GreaterThan(0, NumericTolerance.Default) && pointOnLine.DistanceTo(toPoint).GreaterThan(0, NumericTolerance.Default))
                    return false;
            }
        }

        // With no interior crossing, the midpoint decides: Inside or Coincident accepts, Outside
        // or Unset rejects. For example, in the unit square the diagonal (0,0)-(1,1) meets the
        // boundary only at its ends, and its midpoint (0.5,0.5) is Inside, so it is accepted.
        var mid = polygon.Geometry.Contains(line.PointAt(0.5), Plane.WorldXY, tolerance);
        if (mid == PointContainment.Unset)
            return false;

        if (mid == PointContainment.Coincident)
            return true;

        return mid == PointContainment.Inside;
    }

    public static PolyCurve2D ToPolyCurve2d(this Polygon2D polygon)
    {
        return new PolyCurve2D(polygon.Geometry);
    }
}
