/*
 * Adds containment, point access and splitting to PolyCurve2D. ContainsOrCoincides accepts a line
 * when both of its endpoints are inside or on a closed curve, and it does not test the rest of the
 * line. Split turns the splitters into thin offset bands and subtracts them from an offset copy of
 * the polygon. It then offsets each resulting piece by the same distance.
 */
using PELSATIX.Primitives.Extensions;
using PELSATIX.Urban.Core.Models.GeometryElements;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace PELSATIX.Urban.Core.Extensions;

public static class PolyCurve2DExtensions
{
    public static bool ContainsOrCoincides(this PolyCurve2D curve, Line line, double tolerance = 1E-05)
    {
        if(!curve.Geometry.IsClosed)
            return false;

        var from = curve.Geometry.Contains(line.From, Plane.WorldXY, tolerance);

        if (from == PointContainment.Unset || from == PointContainment.Outside)
            return false;

        var to = curve.Geometry.Contains(line.To, Plane.WorldXY, tolerance);

        if (to == PointContainment.Unset || to == PointContainment.Outside)
            return false;

        return true;
    }

    public static IEnumerable<Point3d> Points(this PolyCurve2D curve) => curve.Geometry.Points();

    public static List<PolyCurve2D> Split(this PolyCurve2D polygon, IEnumerable<Curve2D> splitters, double tolerance = 1e-6)
    {
        double smallOffset = tolerance * 10;

        var splitCurves = new List<Curve>();
        foreach (var x in splitters)
        {
            // A closed splitter is split at parameter 0.5 and its pieces are used, while an open
            // splitter is used whole.
            var pieces = x.Geometry.IsClosed
                ? x.Geometry.Split(0.5).ToList()
                : [x.Geometry];
            splitCurves.AddRange(pieces);
        }

        if(splitCurves.Count == 0)
            return [polygon];

        // Each piece is widened with OffsetBothWays by smallOffset, which is ten times the
        // tolerance: 1e-5 at the default 1e-6.
        var splitterBands = splitCurves.SelectMany(x => x.OffsetBothWays(smallOffset, Plane.WorldXY, tolerance));

        var polygonOffset = polygon.Geometry.Offset(Plane.WorldXY, smallOffset, tolerance, CurveOffsetCornerStyle.Sharp)
            .FirstOrDefault();

        if(polygonOffset is null)
            return [polygon];

        var parts = Curve.CreateBooleanDifference(polygonOffset, splitterBands, tolerance)
            .ToList();

        // Zero or one part means the bands did not divide the polygon, so the original polygon is
        // returned alone.
        if(parts.Count <= 1)
            return [polygon];

        parts = parts.SelectMany(x => x.Offset(Plane.WorldXY, smallOffset, tolerance, CurveOffsetCornerStyle.Sharp))
            .ToList();

        var result = parts.Select(x => PolyCurve2D.Create(x)).OfType<PolyCurve2D>().ToList();

        if (result.Count == 0)
            return [polygon];

        return result;
    }
}
