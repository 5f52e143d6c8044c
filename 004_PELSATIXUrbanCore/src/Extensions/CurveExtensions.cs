using PELSATIX.Primitives;
using PELSATIX.Primitives.Extensions;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace PELSATIX.Urban.Core.Extensions;

/// <summary>
/// Extension methods for <see cref="Curve"/>.
/// </summary>
public static class CurveExtensions
{
    /// <summary>
    /// Gets the control points of the curve as an enumerable.
    /// </summary>
    public static IEnumerable<Point3d> Points(this Curve curve)
    {
        var nurbs = curve.ToNurbsCurve();
        for (int i = 0; i < nurbs.Points.Count; i++)
        {
            yield return nurbs.Points[i].Location;
        }
    }

    /// <summary>
    /// Converts a polyline curve into a poly-curve.
    /// </summary>
    public static PolyCurve ToPolyCurve(this PolylineCurve curve)
    {
        var polyCurve = new PolyCurve();
        polyCurve.AppendSegment(curve);
        return polyCurve;
    }

    /// <summary>
    /// Returns true when the curve lies planar in the XY plane.
    /// </summary>
    public static bool IsPlanarInXY(this Curve curve)
    {
        // Measures the Z extent in a plane through the start point, so any constant height passes
        // the 1e-5 check.
        var plane = new Plane(curve.PointAtStart, Vector3d.ZAxis);
        var bbox = curve.GetBoundingBox(plane);
        return bbox.Min.Z.AlmostEquals(bbox.Max.Z, NumericTolerance.Default);
    }

    /// <summary>
    /// Checks whether the curve contains intersections with itself.
    /// </summary>
    /// <param name="curve">The target curve.</param>
    /// <param name="tolerance">The intersection tolerance.</param>
    /// <returns>True if the curve is self-intersecting; otherwise, false.</returns>
    public static bool IsSelfIntersecting(
        this Curve curve,
        double tolerance = 1e-5)
    {
        ArgumentNullException.ThrowIfNull(curve);

        using var intersections = Intersection.CurveSelf(curve, tolerance);

        return intersections.Count > 0;
    }

    /// <summary>
    /// Offsets a single centerline curve outward and inward.
    /// The centerline defines the physical extent of walls or obstacles.
    /// </summary>
    /// <param name="centerline">The original centerline geometry.</param>
    /// <param name="width">The total width (offsetting half in each direction).</param>
    /// <param name="plane">The plane to offset within.</param>
    /// <param name="tolerance">The geometric tolerance.</param>
    /// <returns>
    /// For a closed centerline, the external offsets followed by the internal offsets;
    /// otherwise the joined outline of both offsets.
    /// </returns>
    /// <exception cref="InvalidOperationException">Thrown if Rhino fails to offset curve.</exception>
    public static List<Curve> OffsetBothWays(
        this Curve centerline,
        double width,
        Plane plane,
        double tolerance)
    {
        // Each side is offset by half the width; for example, a width of 0.4 offsets 0.2 to each
        // side.
        var radius = width / 2;

        // Offset outward
        var offsetPositiveRaw = centerline.Offset(
            plane.Origin,
            plane.Normal,
            radius,
            tolerance,
            tolerance,
            loose: false,
            cornerStyle: CurveOffsetCornerStyle.Sharp,
            endStyle: CurveOffsetEndStyle.None);

        if (offsetPositiveRaw is not { Length: > 0 })
        {
            throw new InvalidOperationException(
                "Failed to offset centerline positively.");
        }

        // Offset inward
        var offsetNegativeRaw = centerline.Offset(
            plane.Origin,
            plane.Normal,
            -radius,
            tolerance,
            tolerance,
            loose: false,
            cornerStyle: CurveOffsetCornerStyle.Sharp,
            endStyle: CurveOffsetEndStyle.None);

        if (offsetNegativeRaw is not { Length: > 0 })
        {
            throw new InvalidOperationException(
                "Failed to offset centerline negatively.");
        }

        var offsetPositive = offsetPositiveRaw[0];
        var offsetPositiveEnd = offsetPositiveRaw[^1];

        var offsetNegative = offsetNegativeRaw[0];
        var offsetNegativeEnd = offsetNegativeRaw[^1];

        // A closed centerline gives two separate rings, so they are returned without end caps.
        if (centerline.IsClosed)
        {
            return offsetPositiveRaw.Concat(offsetNegativeRaw).ToList();
        }

        // The end caps join the start points to each other and the end points to each other, using
        // the first and last pieces when an offset comes back in several pieces.
        var startCap = new Line(
            offsetPositive.PointAtStart,
            offsetNegative.PointAtStart)
            .ToNurbsCurve();

        var endCap = new Line(
            offsetPositiveEnd.PointAtEnd,
            offsetNegativeEnd.PointAtEnd)
            .ToNurbsCurve();

        var offsetNegativeRawReversed = offsetNegativeRaw
            .Select(x => x.DuplicateCurve())
            .ToList();

        // The inner offset is reversed on copies so that the chain positive, start cap, reversed
        // negative, end cap runs head to tail and joins into one loop.
        offsetNegativeRawReversed.ForEach(x => x.Reverse());

        var joined = Curve.JoinCurves(
            [
                .. offsetPositiveRaw,
                startCap,
                .. offsetNegativeRawReversed,
                endCap
            ],
            tolerance,
            false,
            true,
            out _);

        if (joined is not { Length: > 0 })
        {
            throw new InvalidOperationException(
                "Failed to join transit outline curves.");
        }

        return [.. joined];
    }
}
