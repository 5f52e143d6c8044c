/*
 * Converts Point3d values to 2D points and vectors and gives planar tests that read X and Y only.
 * These are a signed orientation test, an in-circumcircle test and a point's angle to the X axis
 * in degrees. The circumcircle test first uses the orientation test to swap b and c, so the
 * triangle is counter-clockwise and the determinant's sign does not depend on input order.
 */
using Rhino;
using Rhino.Geometry;

namespace PELSATIX.Urban.Core.Extensions;

public static class Point3dExtensions
{
    public static Point2d ToPoint2d(this Point3d point)
    {
        return new Point2d(point.X, point.Y);
    }

    public static Vector3d ToVector3d(this Point3d point)
    {
        return new Vector3d(point.X, point.Y, point.Z);
    }

    /// <summary>
    /// Twice the signed area of triangle p, q, r, which is positive when r lies left of p→q. For
    /// example (0,0), (1,0), (0,1) gives 1·1 − 0·0 = 1.
    /// </summary>
    internal static double CrossZ(this Point3d p, Point3d q, Point3d r)
    {
        return (q.X - p.X) * (r.Y - p.Y) - (q.Y - p.Y) * (r.X - p.X);
    }

    internal static bool IsInsideCircumcircle(this Point3d d, Point3d a, Point3d b, Point3d c, double tolerance)
    {
        if (CrossZ(a, b, c) < 0)
            (b, c) = (c, b);

        double aw = a.X * a.X + a.Y * a.Y;
        double bw = b.X * b.X + b.Y * b.Y;
        double cw = c.X * c.X + c.Y * c.Y;
        double dw = d.X * d.X + d.Y * d.Y;

        double det = a.X * (b.Y * cw - bw * c.Y) - a.Y * (b.X * cw - bw * c.X) + aw * (b.X * c.Y - b.Y * c.X)
                   - (a.X * (b.Y * dw - bw * d.Y) - a.Y * (b.X * dw - bw * d.X) + aw * (b.X * d.Y - b.Y * d.X))
                   + (a.X * (c.Y * dw - cw * d.Y) - a.Y * (c.X * dw - cw * d.X) + aw * (c.X * d.Y - c.Y * d.X))
                   - (b.X * (c.Y * dw - cw * d.Y) - b.Y * (c.X * dw - cw * d.X) + bw * (c.X * d.Y - c.Y * d.X));
        return det > tolerance;
    }

    public static double FlatAngleToX(this Point3d point)
    {
        return RhinoMath.ToDegrees(Vector3d.VectorAngle(point.ToVector3d(), Vector3d.XAxis, Plane.WorldXY));
    }
}
