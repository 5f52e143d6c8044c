/*
 * Builds a minimum-area rectangle around a polyline in XY. It drops Z and duplicate points, takes
 * the Graham convex hull, tries each hull edge as the box orientation and keeps the smallest box.
 * Null is returned when fewer than three distinct points or hull vertices remain, or when the
 * chosen rotation cannot be inverted.
 */
using Rhino.Collections;
using Rhino.Geometry;

namespace PELSATIX.Urban.Core.Extensions;

public static class PolylineExtensions
{
    public static Polyline CreateMinimalBox(this Polyline curve)
    {
        var points = (curve as RhinoList<Point3d>).ToArray();

        if (points.Length < 3)
            return null!;

        var pts = points
            .Select(p => new Point2d(p.X, p.Y))
            .Distinct()
            .ToArray();
        if (pts.Length < 3)
            return null!;

        var hull = pts.GrahamConvexHull();
        if (hull.Count < 3)
            return null!;

        var hullPoints = hull.Select(p => new Point3d(p.X, p.Y, 0)).ToList();
        var (bb, rotation) = ComputeMinAreaOrientedBox(hullPoints);

        var result = bb.ToPolylineXY();
        if (!rotation.TryGetInverse(out var inverse))
            return null!;

        result.Transform(inverse);

        return new Polyline(result);
    }

    private static (BoundingBox, Transform) ComputeMinAreaOrientedBox(List<Point3d> hullPoints)
    {
        var bestBB = BoundingBox.Empty;
        double minArea = double.MaxValue;
        var bestMat = Transform.Identity;

        // Each rotation turns edge i→i+1 onto the X axis about its start, so the box built in that
        // frame is aligned with that edge. The modulo makes the last candidate the edge from the
        // last vertex back to the first.
        for (int i = 0; i < hullPoints.Count; i++)
        {
            var start = hullPoints[i];
            var mat = Transform.Rotation(
                hullPoints[(i + 1) % hullPoints.Count].ToVector3d() - start.ToVector3d(), Vector3d.XAxis, start);
            var bb = new BoundingBox(hullPoints, mat);
            if (bb.Area < minArea)
            {
                minArea = bb.Area;
                bestBB = bb;
                bestMat = mat;
            }
        }
        return (bestBB, bestMat);
    }
}
