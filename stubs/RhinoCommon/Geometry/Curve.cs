// Stand-in for the Rhino SDK (RhinoCommon).
namespace Rhino.Geometry;

public abstract class GeometryBase
{
    public abstract GeometryBase Duplicate();

    public abstract bool Transform(Transform xform);

    internal abstract IEnumerable<Point3d> AllPoints();

    /// <summary>
    /// The accurate flag is ignored in this stub, which always boxes the stored points; in
    /// RhinoCommon it chooses between a tight box and a faster one that may be larger.
    /// </summary>
    public BoundingBox GetBoundingBox(bool accurate) => new(AllPoints());

    public BoundingBox GetBoundingBox(Plane plane) =>
        new(AllPoints().Select(p => { var c = G.To2D(plane, p); return new Point3d(c.X, c.Y, G.Height(plane, p)); }));
}

/// <summary>Degree-1 curves: vertices with one parameter each.</summary>
public abstract partial class Curve : GeometryBase
{
    internal abstract (Point3d[] P, double[] T) Poly();

    internal abstract void SetStart(Point3d p);

    internal abstract void SetEnd(Point3d p);

    internal Point3d[] Vertices => Poly().P;

    internal override IEnumerable<Point3d> AllPoints() => Vertices;

    /// <summary>
    /// Always 1 in this stub, where every curve is a vertex polyline; RhinoCommon reports each
    /// curve's own degree, such as 3 for a typical NURBS curve.
    /// </summary>
    public int Degree => 1;

    public virtual bool IsClosed
    {
        get
        {
            var p = Vertices;
            return p.Length >= 4 && p[0] == p[^1];
        }
    }

    public Point3d PointAtStart => Vertices[0];

    public Point3d PointAtEnd => Vertices[^1];

    public Point3d PointAt(double t)
    {
        var (p, ts) = Poly();
        if (t <= ts[0]) return p[0];
        for (var i = 1; i < p.Length; i++)
        {
            if (t <= ts[i]) return ts[i] == ts[i - 1] ? p[i] : G.Lerp(p[i - 1], p[i], (t - ts[i - 1]) / (ts[i] - ts[i - 1]));
        }
        return p[^1];
    }

    public double GetLength()
    {
        var p = Vertices;
        double l = 0;
        for (var i = 1; i < p.Length; i++) l += p[i - 1].DistanceTo(p[i]);
        return l;
    }

    public Point3d PointAtNormalizedLength(double length)
    {
        var p = Vertices;
        var rest = length * GetLength();
        for (var i = 1; i < p.Length; i++)
        {
            var d = p[i - 1].DistanceTo(p[i]);
            if (rest <= d && d > 0) return G.Lerp(p[i - 1], p[i], rest / d);
            rest -= d;
        }
        return p[^1];
    }

    public Curve DuplicateCurve() => (Curve)Duplicate();

    public abstract bool Reverse();

    public NurbsCurve ToNurbsCurve()
    {
        var (p, t) = Poly();
        return new NurbsCurve(p, t);
    }

    public bool TryGetPolyline(out Polyline polyline)
    {
        polyline = new Polyline(Vertices);
        return true;
    }

    public bool IsPlanar() => FitPlane(Vertices, out _);

    public bool TryGetPlane(out Plane plane)
    {
        var p = Vertices;
        plane = Plane.WorldXY;
        if (!FitPlane(p, out var normal)) return false;
        if (p.All(q => Math.Abs(q.Z - p[0].Z) <= 1e-9))
        {
            normal = new Vector3d(0, 0, IsClosed && G.Newell(p).Z < 0 ? -1 : 1);
        }
        else if (IsClosed || G.Len(G.Newell(p)) > 1e-12)
        {
            normal = G.Newell(p);
        }
        plane = new Plane(p[0], normal);
        return true;
    }

    /// <summary>Plane within 1e-9 of all points; the normal of a straight run is any perpendicular.</summary>
    internal static bool FitPlane(IReadOnlyList<Point3d> p, out Vector3d normal)
    {
        var far = p.MaxBy(q => q.DistanceTo(p[0]));
        var axis = G.Sub(far, p[0]);
        var best = p.Select(q => G.Cross(axis, G.Sub(q, p[0]))).MaxBy(G.Len);
        if (G.Len(best) <= 1e-9 * Math.Max(1, G.Len(axis)))
        {
            normal = G.Len(axis) == 0 ? Vector3d.ZAxis : G.Cross(axis, Math.Abs(axis.Z) < 0.9 * G.Len(axis) ? Vector3d.ZAxis : Vector3d.XAxis);
            if (G.Len(axis) > 0) normal = G.Cross(normal, axis);
            return true;
        }
        normal = G.Unit(best);
        var n = normal;
        return p.All(q => Math.Abs(G.Dot(G.Sub(q, p[0]), n)) <= 1e-9);
    }
}

public class PolylineCurve : Curve
{
    private List<Point3d> points;

    public PolylineCurve(IEnumerable<Point3d> points) => this.points = [.. points];

    public int PointCount => points.Count;

    internal override (Point3d[] P, double[] T) Poly() => ([.. points], [.. Enumerable.Range(0, points.Count).Select(i => (double)i)]);

    internal override void SetStart(Point3d p) => points[0] = p;

    internal override void SetEnd(Point3d p) => points[^1] = p;

    public override GeometryBase Duplicate() => new PolylineCurve(points);

    public override bool Transform(Transform xform)
    {
        points = [.. points.Select(xform.Apply)];
        return true;
    }

    public override bool Reverse()
    {
        points.Reverse();
        return true;
    }
}

public class NurbsCurve : Curve
{
    private Point3d[] points;
    private double[] ts;

    internal NurbsCurve(Point3d[] points, double[] ts)
    {
        this.points = [.. points];
        this.ts = [.. ts];
    }

    public NurbsCurvePointList Points => new(points);

    internal override (Point3d[] P, double[] T) Poly() => ([.. points], [.. ts]);

    internal override void SetStart(Point3d p) => points[0] = p;

    internal override void SetEnd(Point3d p) => points[^1] = p;

    public override GeometryBase Duplicate() => new NurbsCurve(points, ts);

    public override bool Transform(Transform xform)
    {
        points = [.. points.Select(xform.Apply)];
        return true;
    }

    public override bool Reverse()
    {
        Array.Reverse(points);
        var (a, b) = (ts[0], ts[^1]);
        ts = [.. ts.Reverse().Select(t => a + b - t)];
        return true;
    }
}

public class NurbsCurvePointList
{
    private readonly Point3d[] points;

    internal NurbsCurvePointList(Point3d[] points) => this.points = points;

    public int Count => points.Length;

    public ControlPoint this[int index] => new(points[index]);
}

public readonly struct ControlPoint
{
    internal ControlPoint(Point3d location) => Location = location;

    public Point3d Location { get; }
}

public class PolyCurve : Curve
{
    private readonly List<Curve> segments = [];

    public PolyCurve()
    {
    }

    internal override (Point3d[] P, double[] T) Poly()
    {
        var p = new List<Point3d>();
        var t = new List<double>();
        foreach (var s in segments)
        {
            var (sp, st) = s.Poly();
            var shift = t.Count == 0 ? 0 : t[^1] - st[0];
            for (var i = 0; i < sp.Length; i++)
            {
                if (i == 0 && p.Count > 0 && p[^1] == sp[0]) continue;
                p.Add(sp[i]);
                t.Add(st[i] + shift);
            }
        }
        return ([.. p], [.. t]);
    }

    public override bool IsClosed => segments.Count > 0 && segments[0].PointAtStart == segments[^1].PointAtEnd;

    internal override void SetStart(Point3d p) => segments[0].SetStart(p);

    internal override void SetEnd(Point3d p) => segments[^1].SetEnd(p);

    public bool Append(Curve curve)
    {
        if (!CanAppend(curve)) return false;
        var copy = curve.DuplicateCurve();
        if (segments.Count > 0) copy.SetStart(PointAtEnd);
        segments.Add(copy);
        return true;
    }

    public bool AppendSegment(Curve curve)
    {
        if (!CanAppend(curve)) return false;
        segments.Add(curve.DuplicateCurve());
        return true;
    }

    private bool CanAppend(Curve curve) => segments.Count == 0 || (!IsClosed && !curve.IsClosed);

    public PolyCurve DuplicatePolyCurve()
    {
        var copy = new PolyCurve();
        copy.segments.AddRange(segments.Select(s => s.DuplicateCurve()));
        return copy;
    }

    public override GeometryBase Duplicate() => DuplicatePolyCurve();

    public override bool Transform(Transform xform)
    {
        segments.ForEach(s => s.Transform(xform));
        return true;
    }

    public override bool Reverse()
    {
        segments.Reverse();
        segments.ForEach(s => s.Reverse());
        return true;
    }
}

public class Polyline
{
    private readonly Point3d[] points;

    internal Polyline(Point3d[] points) => this.points = points;

    public PolylineCurve ToPolylineCurve() => new(points);
}
