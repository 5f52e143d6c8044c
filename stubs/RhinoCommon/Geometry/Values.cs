// Stand-in for the Rhino SDK (RhinoCommon).
namespace Rhino.Geometry;

public readonly record struct Point3d
{
    public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
    public double X { get; }
    public double Y { get; }
    public double Z { get; }
    public double DistanceTo(Point3d other) => Math.Sqrt((X - other.X) * (X - other.X) + (Y - other.Y) * (Y - other.Y) + (Z - other.Z) * (Z - other.Z));
}

public readonly record struct Point2d
{
    public Point2d(double x, double y) { X = x; Y = y; }
    public double X { get; }
    public double Y { get; }
    public bool EpsilonEquals(Point2d other, double epsilon) => Math.Abs(X - other.X) <= epsilon && Math.Abs(Y - other.Y) <= epsilon;
}

public readonly record struct Vector3d
{
    public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
    public double X { get; }
    public double Y { get; }
    public double Z { get; }
    public static Vector3d XAxis => new(1, 0, 0);
    public static Vector3d ZAxis => new(0, 0, 1);

    public static double VectorAngle(Vector3d a, Vector3d b, Plane plane)
    {
        double ax = G.Dot(a, plane.XAxis), ay = G.Dot(a, plane.YAxis);
        double bx = G.Dot(b, plane.XAxis), by = G.Dot(b, plane.YAxis);
        var angle = Math.Atan2(ax * by - ay * bx, ax * bx + ay * by);
        return angle < 0 ? angle + 2 * Math.PI : angle;
    }
}

public readonly record struct Plane
{
    public Plane(Point3d origin, Vector3d normal)
    {
        Origin = origin;
        Normal = G.Unit(normal);
        XAxis = Math.Abs(Normal.X) < 1e-12 && Math.Abs(Normal.Y) < 1e-12
            ? new Vector3d(1, 0, 0)
            : G.Unit(G.Cross(Vector3d.ZAxis, Normal));
        YAxis = G.Cross(Normal, XAxis);
    }

    public static Plane WorldXY => new(new Point3d(0, 0, 0), Vector3d.ZAxis);
    public Point3d Origin { get; }
    public Vector3d Normal { get; }
    public double OriginZ => Origin.Z;
    /// <summary>
    /// XAxis and YAxis are internal in this stub, while RhinoCommon's Plane exposes both as public
    /// properties.
    /// </summary>
    internal Vector3d XAxis { get; }
    internal Vector3d YAxis { get; }
}

public readonly record struct Line
{
    public Line(Point3d from, Point3d to) { From = from; To = to; }
    public Point3d From { get; }
    public Point3d To { get; }
    public NurbsCurve ToNurbsCurve() => new([From, To], [0, 1]);
}

public struct Transform
{
    private readonly double[,] m;
    private Transform(double[,] m) => this.m = m;

    public static Transform Translation(double dx, double dy, double dz) =>
        new(new double[,] { { 1, 0, 0, dx }, { 0, 1, 0, dy }, { 0, 0, 1, dz }, { 0, 0, 0, 1 } });

    public static Transform PlanarProjection(Plane plane)
    {
        var n = plane.Normal;
        var d = G.Dot(G.Vec(plane.Origin), n);
        double[] v = [n.X, n.Y, n.Z];
        var r = new double[4, 4];
        for (var i = 0; i < 3; i++)
        {
            for (var j = 0; j < 3; j++) r[i, j] = (i == j ? 1 : 0) - v[i] * v[j];
            r[i, 3] = d * v[i];
        }
        r[3, 3] = 1;
        return new(r);
    }

    public static Transform PlaneToPlane(Plane plane0, Plane plane1)
    {
        Vector3d[] a = [plane0.XAxis, plane0.YAxis, plane0.Normal], b = [plane1.XAxis, plane1.YAxis, plane1.Normal];
        var r = new double[4, 4];
        var o0 = plane0.Origin;
        for (var i = 0; i < 3; i++)
        {
            double t = G.Comp(plane1.Origin, i);
            for (var j = 0; j < 3; j++)
            {
                double s = 0;
                for (var k = 0; k < 3; k++) s += G.Comp(b[k], i) * G.Comp(a[k], j);
                r[i, j] = s;
                t -= s * G.Comp(o0, j);
            }
            r[i, 3] = t;
        }
        r[3, 3] = 1;
        return new(r);
    }

    internal Point3d Apply(Point3d p) => new(
        m[0, 0] * p.X + m[0, 1] * p.Y + m[0, 2] * p.Z + m[0, 3],
        m[1, 0] * p.X + m[1, 1] * p.Y + m[1, 2] * p.Z + m[1, 3],
        m[2, 0] * p.X + m[2, 1] * p.Y + m[2, 2] * p.Z + m[2, 3]);
}

public readonly record struct BoundingBox
{
    internal BoundingBox(IEnumerable<Point3d> points)
    {
        double[] lo = [double.MaxValue, double.MaxValue, double.MaxValue], hi = [double.MinValue, double.MinValue, double.MinValue];
        foreach (var p in points)
        {
            for (var i = 0; i < 3; i++)
            {
                lo[i] = Math.Min(lo[i], G.Comp(p, i));
                hi[i] = Math.Max(hi[i], G.Comp(p, i));
            }
        }
        Min = new Point3d(lo[0], lo[1], lo[2]);
        Max = new Point3d(hi[0], hi[1], hi[2]);
    }

    public Point3d Min { get; }
    public Point3d Max { get; }
    public bool IsValid => Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;
}

public enum PointContainment { Unset, Inside, Outside, Coincident }

/// <summary>
/// Only Sharp is declared here, while RhinoCommon's CurveOffsetCornerStyle also has None, Round,
/// Smooth and Chamfer.
/// </summary>
public enum CurveOffsetCornerStyle { Sharp = 1 }

/// <summary>
/// RhinoCommon's CurveOffsetEndStyle also has Flat and Round, but this stub declares only None.
/// </summary>
public enum CurveOffsetEndStyle { None = 0 }

/// <summary>
/// RhinoCommon's BrepLoopType also has Slit, CurveOnSurface and PointOnSurface, which this stub
/// leaves out.
/// </summary>
public enum BrepLoopType { Unknown = 0, Outer = 1, Inner = 2 }
