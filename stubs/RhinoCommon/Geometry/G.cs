// Stand-in for the Rhino SDK (RhinoCommon).
using NetTopologySuite.Geometries;
using NtsGeometry = NetTopologySuite.Geometries.Geometry;

namespace Rhino.Geometry;

internal static class G
{
    internal static readonly GeometryFactory Factory = new();

    internal static double Comp(Point3d p, int i) => i == 0 ? p.X : i == 1 ? p.Y : p.Z;
    internal static double Comp(Vector3d v, int i) => i == 0 ? v.X : i == 1 ? v.Y : v.Z;
    internal static Vector3d Vec(Point3d p) => new(p.X, p.Y, p.Z);
    internal static Vector3d Sub(Point3d a, Point3d b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    internal static Point3d Add(Point3d p, Vector3d v, double s = 1) => new(p.X + v.X * s, p.Y + v.Y * s, p.Z + v.Z * s);
    internal static Vector3d Scale(Vector3d v, double s) => new(v.X * s, v.Y * s, v.Z * s);
    internal static double Dot(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
    internal static Vector3d Cross(Vector3d a, Vector3d b) => new(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
    internal static double Len(Vector3d v) => Math.Sqrt(Dot(v, v));
    internal static Vector3d Unit(Vector3d v) => Scale(v, 1 / Len(v));
    internal static Point3d Lerp(Point3d a, Point3d b, double s) => s == 0 ? a : s == 1 ? b : new(a.X + (b.X - a.X) * s, a.Y + (b.Y - a.Y) * s, a.Z + (b.Z - a.Z) * s);

    /// <summary>Newell normal of a polygon (open vertex list or with closing point): length = twice the area.</summary>
    internal static Vector3d Newell(IReadOnlyList<Point3d> p)
    {
        double x = 0, y = 0, z = 0;
        for (var i = 0; i < p.Count; i++)
        {
            var a = p[i];
            var b = p[(i + 1) % p.Count];
            x += (a.Y - b.Y) * (a.Z + b.Z);
            y += (a.Z - b.Z) * (a.X + b.X);
            z += (a.X - b.X) * (a.Y + b.Y);
        }
        return new Vector3d(x, y, z);
    }

    /// <summary>A frame for a plane through p with the given normal; parallel to XY: origin (0,0,z).</summary>
    internal static Plane Frame(Point3d p, Vector3d normal)
    {
        var n = Unit(normal);
        return Math.Abs(n.X) < 1e-12 && Math.Abs(n.Y) < 1e-12
            ? new Plane(new Point3d(0, 0, p.Z), new Vector3d(0, 0, n.Z > 0 ? 1 : -1))
            : new Plane(p, n);
    }

    /// <summary>As <see cref="Frame"/>, but a horizontal plane always gets normal +Z.</summary>
    internal static Plane Up(Point3d p, Vector3d normal) =>
        Frame(p, Math.Abs(normal.X) < 1e-12 * Len(normal) && Math.Abs(normal.Y) < 1e-12 * Len(normal) ? Vector3d.ZAxis : normal);

    internal static Coordinate To2D(Plane f, Point3d p)
    {
        var d = Sub(p, f.Origin);
        return new Coordinate(Dot(d, f.XAxis), Dot(d, f.YAxis));
    }

    internal static double Height(Plane f, Point3d p) => Dot(Sub(p, f.Origin), f.Normal);

    internal static Point3d From2D(Plane f, double u, double v) => Add(Add(f.Origin, f.XAxis, u), f.YAxis, v);

    internal static Coordinate[] Ring(Plane f, IEnumerable<Point3d> pts)
    {
        var c = pts.Select(p => To2D(f, p)).ToList();
        if (!c[0].Equals2D(c[^1])) c.Add(c[0].Copy());
        return [.. c];
    }

    internal static Point3d[] Oriented(Point3d[] loop, Plane f, bool ccw) =>
        NetTopologySuite.Algorithm.Orientation.IsCCW(Ring(f, loop)) == ccw ? loop : [.. loop.Reverse()];

    internal static Polygon Polygon(Plane f, IEnumerable<IEnumerable<Point3d>> loops)
    {
        var rings = loops.Select(l => Factory.CreateLinearRing(Ring(f, l))).ToArray();
        return Factory.CreatePolygon(rings[0], rings[1..]);
    }

    internal static PolylineCurve Curve3D(Plane f, IEnumerable<Coordinate> c) => new(c.Select(q => From2D(f, q.X, q.Y)));

    internal static NtsGeometry Valid(NtsGeometry g) => g.IsValid ? g : NetTopologySuite.Geometries.Utilities.GeometryFixer.Fix(g);

    internal static IEnumerable<T> Parts<T>(NtsGeometry g) where T : NtsGeometry =>
        Enumerable.Range(0, g.NumGeometries).Select(g.GetGeometryN).SelectMany(x => x is GeometryCollection ? Parts<T>(x) : x is T t && !t.IsEmpty ? [t] : []);

    /// <summary>Chains items end to start within tol; a chain stops once its ends meet.</summary>
    internal static List<List<(int I, bool Rev)>> Chain(IReadOnlyList<(Point3d S, Point3d E)> items, double tol, bool allowReverse)
    {
        var used = new bool[items.Count];
        var chains = new List<List<(int I, bool Rev)>>();
        bool Closed(int k) => items[k].S.DistanceTo(items[k].E) <= tol;
        for (var i = 0; i < items.Count; i++)
        {
            if (used[i]) continue;
            used[i] = true;
            var chain = new List<(int I, bool Rev)> { (i, false) };
            chains.Add(chain);
            var (start, end) = items[i];
            while (start.DistanceTo(end) > tol)
            {
                var j = Enumerable.Range(0, items.Count).FirstOrDefault(k => !used[k] && !Closed(k)
                    && (items[k].S.DistanceTo(end) <= tol || allowReverse && items[k].E.DistanceTo(end) <= tol), -1);
                if (j >= 0)
                {
                    var rev = items[j].S.DistanceTo(end) > tol;
                    chain.Add((j, rev));
                    end = rev ? items[j].S : items[j].E;
                    used[j] = true;
                    continue;
                }
                j = Enumerable.Range(0, items.Count).FirstOrDefault(k => !used[k] && !Closed(k)
                    && (items[k].E.DistanceTo(start) <= tol || allowReverse && items[k].S.DistanceTo(start) <= tol), -1);
                if (j < 0) break;
                var r = items[j].E.DistanceTo(start) > tol;
                chain.Insert(0, (j, r));
                start = r ? items[j].E : items[j].S;
                used[j] = true;
            }
        }
        return chains;
    }

    internal static Point3d[] Open(IReadOnlyList<Point3d> closed) => closed[0] == closed[^1] ? [.. closed.Take(closed.Count - 1)] : [.. closed];
}
