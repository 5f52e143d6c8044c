/*
 * Splits a closed 2D outline into pieces meeting at its centroid. Run picks the dividerCount
 * longest segments; for each pair of them in index order, the last wrapping to the first,
 * ToRegions draws a closed polyline from one segment's midpoint along the outline's vertices to
 * the next one's midpoint and back via the centroid. Each region is clipped to the outline, turned
 * into polylines and returned as profiles, with the chosen segments as divider curves.
 */
using PELSATIX.Urban.Core.Models.GeometryElements;
using Rhino.Geometry;

using System.Runtime.InteropServices;

namespace PELSATIX.Urban.Core.Models.ShapeSubdividers;

public class LongEdgeToCenter : IShapeSubdivider
{
    private int dividerCount;
    private double tolerance;

    public LongEdgeToCenter(int _dividerCount = 2, double _tolerance = 0.000001)
    {
        this.dividerCount = _dividerCount;
        this.tolerance = _tolerance;
    }

    public DivisionResult Run(Profile2D profile)
    {
        PolyCurve outline = profile.Outline.Geometry;
        Curve[] segments = outline.DuplicateSegments();
        // Pairs each segment with its index before sorting by length so the indices of the longest
        // ones survive.
        List<int> divisionSegments = segments.Select((x, i) => (i, x))
            .OrderByDescending(x => x.Item2.GetLength())
            .Take(this.dividerCount).Select(x => x.Item1).ToList();
        List<Polyline> polylineList;
        List<Curve2D> curve2DList;
        // With dividerCount below 2 or an outline of one segment, the profile comes back alone
        // with no divider curves.
        if (divisionSegments.Count < 2)
        {
            List<Profile2D> profileList = new List<Profile2D>(1);
            CollectionsMarshal.SetCount(profileList, 1);
            Span<Profile2D> span = CollectionsMarshal.AsSpan(profileList);
            span[0] = profile;
            return new DivisionResult(profileList,
                new List<Curve2D>());
        }

        List<PolylineCurve> regions = ToRegions(profile.Outline.Geometry, divisionSegments);
        polylineList = new List<Polyline>();
        foreach (PolylineCurve region in regions)
        {
            // The region can stick out past a concave outline, so it is intersected with the
            // outline; this may give several curves, each added as its own piece.
            var polylines = Curve.CreateBooleanIntersection(
                    profile.Outline.Geometry,
                    region,
                    this.tolerance)
                .SelectMany(x => CurveToPolylines(x, this.tolerance)).ToList();
            polylineList.AddRange(polylines);
        }

        // ToRegions sorted divisionSegments in place, so these divider curves follow segment index
        // order, not length order.
        curve2DList = divisionSegments.Select(x => new Curve2D(segments[x], Guid.NewGuid())).ToList();
        return new DivisionResult(polylineList.Select(x => new Profile2D(
                    new PolyCurve2D(x.ToPolylineCurve()),
                        new List<PolyCurve2D>()))
            .ToList(), curve2DList);
    }

    private List<PolylineCurve> ToRegions(
        PolyCurve outline,
        List<int> divisionSegments)
    {
        Point3d centroid = AreaMassProperties.Compute(outline).Centroid;
        List<PolylineCurve> polylineCurveList = new List<PolylineCurve>();
        Curve[] segments = outline.DuplicateSegments();
        // Sorting keeps each pair adjacent around the outline; on a rectangle with long sides 0
        // and 2, the pairs (0, 2) and (2, 0) give its two halves split through the midpoints of
        // those sides and the centroid.
        divisionSegments.Sort();
        for (int i = 0; i < divisionSegments.Count; ++i)
        {
            int thisSegmentIndex = divisionSegments[i];
            int nextSegmentIndex =
                divisionSegments[(i + 1) % divisionSegments.Count];
            Point3d pointAtMid1 = segments[thisSegmentIndex].PointAtMid;
            List<Point3d> interveningPoints = GetInterveningPoints(
                outline.ToNurbsCurve().Points
                    .Select(x => new Point3d(x.X, x.Y, x.Z)).ToList(),
                thisSegmentIndex, nextSegmentIndex).ToList();
            Point3d pointAtMid2 = segments[nextSegmentIndex].PointAtMid;
            PolylineCurve polylineCurve = new PolylineCurve(
                interveningPoints.Prepend(pointAtMid1).Append(pointAtMid2)
                .Append(centroid).Append(pointAtMid1));
            polylineCurveList.Add(polylineCurve);
        }

        return polylineCurveList;
    }

    /// <summary>
    /// A curve that is already a polyline is returned as is; otherwise its segments are replaced by
    /// straight chords through their end points.
    /// </summary>
    private static List<Polyline> CurveToPolylines(
        Curve curve,
        double tolerance)
    {
        Polyline polyline;
        if (curve.TryGetPolyline(out polyline))
        {
            List<Polyline> polylineList = new List<Polyline>(1);
            CollectionsMarshal.SetCount(polylineList, 1);
            Span<Polyline> span = CollectionsMarshal.AsSpan(polylineList);
            span[0] = polyline;
            return polylineList;
        }

        Curve[] segments = curve.DuplicateSegments();
        if (segments == null || segments.Length == 0)
        {
            return new List<Polyline>();
        }

        Polyline polyline1 = new Polyline();
        polyline1.Add(curve.PointAtStart);
        for (int index = 0; index < segments.Length; ++index)
        {
            Curve segment = segments[index];
            polyline1.Add(segment.PointAtEnd);
        }

        if (polyline1.Count < 2)
        {
            return new List<Polyline>();
        }

        int lastIndex = polyline1.Count - 1;
        // This snaps a closing point that duplicates the start within tolerance onto the start,
        // so the polyline closes exactly.
        if (lastIndex > 0 && polyline1[lastIndex].DistanceTo(polyline1[0]) < tolerance)
        {
            polyline1[lastIndex] = polyline1[0];
        }

        List<Polyline> polylineList1 = new List<Polyline>(1);
        CollectionsMarshal.SetCount(polylineList1, 1);
        Span<Polyline> span1 = CollectionsMarshal.AsSpan(polylineList1);
        span1[0] = polyline1;
        return polylineList1;
    }

    /// <summary>
    /// Yields the vertices from the end of this segment up to the start of the next, wrapping past
    /// the last; on a closed outline the last point repeats the first, so it is left out of count.
    /// With 5 points, segments 1 and 3 give vertices 2 and 3.
    /// </summary>
    private static IEnumerable<Point3d> GetInterveningPoints(
        List<Point3d> points,
        int thisSegmentIndex,
        int nextSegmentIndex)
    {
        if (thisSegmentIndex < 0 || nextSegmentIndex < 0)
        {
            yield break;
        }

        int count = points.Count - 1;
        int thisPointIndex = (thisSegmentIndex + 1) % count;
        int lastPointIndex = (nextSegmentIndex + 1) % count;
        if (thisPointIndex == lastPointIndex)
        {
            yield break;
        }

        while (thisPointIndex != lastPointIndex)
        {
            yield return points[thisPointIndex];
            thisPointIndex = (thisPointIndex + 1) % count;
        }
    }
}
