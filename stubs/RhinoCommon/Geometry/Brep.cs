// Stand-in for the Rhino SDK (RhinoCommon).
using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Overlay;
using NetTopologySuite.Operation.OverlayNG;
using NtsGeometry = NetTopologySuite.Geometries.Geometry;

namespace Rhino.Geometry;

/// <summary>Planar polygon faces; a face's loops run counter-clockwise (outer) and clockwise (inner) about its outward side.</summary>
public class Brep : GeometryBase
{
    private readonly List<BrepFace> faces;

    internal Brep(IEnumerable<BrepFace> faces) => this.faces = [.. faces];

    public IReadOnlyList<BrepFace> Faces => faces;

    public static Brep[]? CreatePlanarBreps(Curve inputLoop, double tolerance) => CreatePlanarBreps([inputLoop], tolerance);

    public static Brep[]? CreatePlanarBreps(IEnumerable<Curve> inputLoops, double tolerance)
    {
        var curves = inputLoops.ToList();
        if (curves.Count == 0 || curves.Any(c => c is null || !c.IsClosed) || !curves[0].TryGetPlane(out _)) return null;
        var f = curves[0].RegionFrame();
        if (curves.Any(c => c.Vertices.Any(p => Math.Abs(G.Height(f, p)) > tolerance))) return null;
        var loops = curves.Select(c => G.Open(c.Vertices)).ToList();
        var rings = loops.Select(l => G.Ring(f, l)).ToList();
        var areas = rings.Select(NetTopologySuite.Algorithm.Area.OfRing).ToList();
        if (areas.Any(a => a <= tolerance * tolerance)) return null;
        bool Inside(int i, int j) => areas[i] < areas[j]
            && rings[i].All(c => NetTopologySuite.Algorithm.PointLocation.LocateInRing(c, rings[j]) != Location.Exterior);
        var depth = loops.Select((_, i) => loops.Select((_, j) => j).Count(j => Inside(i, j))).ToList();
        var breps = new List<Brep>();
        for (var i = 0; i < loops.Count; i++)
        {
            if (depth[i] % 2 != 0) continue;
            var face = new List<Point3d[]> { G.Oriented(loops[i], f, true) };
            face.AddRange(loops.Where((_, k) => depth[k] == depth[i] + 1 && Inside(k, i)).Select(l => G.Oriented(l, f, false)));
            breps.Add(new Brep([new BrepFace(face)]));
        }
        return breps.Count == 0 ? null : [.. breps];
    }

    public static Brep[]? CreatePlanarUnion(IEnumerable<Brep> breps, Plane plane, double tolerance)
    {
        var f = G.Up(plane.Origin, plane.Normal);
        var polygons = breps.Where(b => b is not null).SelectMany(b => b.faces).Select(x => G.Valid(x.Polygon(f))).ToList();
        if (polygons.Count == 0) return null;
        var parts = G.Parts<Polygon>(OverlayNGRobust.Union(polygons)).ToList();
        if (parts.Any(a => parts.Any(b => a != b && a.IsWithinDistance(b, tolerance))))
        {
            var pm = new PrecisionModel(1 / tolerance);
            parts = [.. G.Parts<Polygon>(polygons.Aggregate((a, b) => OverlayNG.Overlay(a, b, SpatialFunction.Union, pm)))];
        }
        return parts.Count == 0 ? null : [.. parts.Select(p => new Brep([new BrepFace([.. Curve.Boundaries(p).Select(r => G.Open([.. G.Curve3D(f, r).Vertices]))])]))];
    }

    public static Curve[]? CreateContourCurves(Brep brepToContour, Point3d contourStart, Point3d contourEnd, double interval)
    {
        var axis = G.Sub(contourEnd, contourStart);
        var length = G.Len(axis);
        var result = new List<Curve>();
        for (var k = 0; interval > 0 && length > 0 && k * interval <= length; k++)
        {
            var plane = new Plane(G.Add(contourStart, G.Unit(axis), k * interval), axis);
            if (Intersect.Intersection.BrepPlane(brepToContour, plane, 1e-6, out var curves, out _)) result.AddRange(curves);
        }
        return [.. result];
    }

    public Brep DuplicateBrep() => new(faces.Select(x => new BrepFace([.. x.Loops3D.Select(l => l.ToArray())])));

    public override GeometryBase Duplicate() => DuplicateBrep();

    public override bool Transform(Transform xform)
    {
        foreach (var x in faces)
        {
            for (var i = 0; i < x.Loops3D.Count; i++) x.Loops3D[i] = [.. x.Loops3D[i].Select(xform.Apply)];
        }
        return true;
    }

    internal override IEnumerable<Point3d> AllPoints() => faces.SelectMany(x => x.Loops3D.SelectMany(l => l));

    private IEnumerable<(Point3d A, Point3d B)> Edges() =>
        faces.SelectMany(x => x.Loops3D).SelectMany(l => l.Select((p, i) => (p, l[(i + 1) % l.Length])));

    internal bool IsClosed
    {
        get
        {
            var edges = Edges().ToHashSet();
            return edges.Count > 0 && edges.All(e => edges.Contains((e.B, e.A)));
        }
    }

    private double SignedVolume() => faces.SelectMany(x => x.Loops3D).Sum(l => G.Dot(G.Newell(l), G.Vec(l[0]))) / 6;

    public double GetVolume() => IsClosed ? Math.Abs(SignedVolume()) : 0;

    public Brep CapPlanarHoles(double tolerance)
    {
        var edges = Edges().ToHashSet();
        var next = new Dictionary<Point3d, Point3d>();
        foreach (var e in edges.Where(e => !edges.Contains((e.B, e.A)))) next.TryAdd(e.A, e.B);
        var caps = new List<BrepFace>();
        while (next.Count > 0)
        {
            var loop = new List<Point3d> { next.Keys.First() };
            while (next.Remove(loop[^1], out var b) && b != loop[0]) loop.Add(b);
            loop.Reverse();
            var n = G.Newell(loop);
            if (loop.Count >= 3 && G.Len(n) > 0 && loop.All(p => Math.Abs(G.Dot(G.Sub(p, loop[0]), G.Unit(n))) <= tolerance)) caps.Add(new BrepFace([[.. loop]]));
        }
        var capped = new Brep(DuplicateBrep().faces.Concat(caps));
        if (capped.SignedVolume() < 0)
        {
            foreach (var x in capped.faces)
            {
                for (var i = 0; i < x.Loops3D.Count; i++) x.Loops3D[i] = [.. x.Loops3D[i].Reverse()];
            }
        }
        return capped;
    }

    public bool IsPointInside(Point3d point, double tolerance, bool strictlyIn)
    {
        if (!IsClosed) return false;
        if (faces.Any(x => x.DistanceTo(point) <= tolerance)) return !strictlyIn;
        var ray = G.Unit(new Vector3d(0.5257311, 0.3090170, 0.7925910));
        var hits = 0;
        foreach (var x in faces)
        {
            var f = x.Frame;
            var along = G.Dot(f.Normal, ray);
            if (Math.Abs(along) < 1e-12) continue;
            var s = -G.Height(f, point) / along;
            if (s > 0 && x.Polygon(f).Intersects(G.Factory.CreatePoint(G.To2D(f, G.Add(point, ray, s))))) hits++;
        }
        return hits % 2 == 1;
    }
}

public class BrepFace
{
    internal BrepFace(List<Point3d[]> loops) => Loops3D = loops;

    /// <summary>Open vertex lists, outer first.</summary>
    internal List<Point3d[]> Loops3D { get; }

    internal Plane Frame => G.Up(Loops3D[0][0], G.Newell(Loops3D[0]));

    internal Polygon Polygon(Plane f) => G.Polygon(f, Loops3D);

    internal double Area => Polygon(Frame).Area;

    internal double DistanceTo(Point3d p)
    {
        var f = Frame;
        var d = Polygon(f).Distance(G.Factory.CreatePoint(G.To2D(f, p)));
        var h = G.Height(f, p);
        return Math.Sqrt(d * d + h * h);
    }

    public bool TryGetPlane(out Plane plane)
    {
        plane = Frame;
        return true;
    }

    public IEnumerable<BrepLoop> Loops => Loops3D.Select((l, i) => new BrepLoop(this, i));
}

public class BrepLoop
{
    private readonly BrepFace face;
    private readonly int index;

    internal BrepLoop(BrepFace face, int index)
    {
        this.face = face;
        this.index = index;
    }

    public BrepLoopType LoopType => index == 0 ? BrepLoopType.Outer : BrepLoopType.Inner;

    /// <summary>
    /// The points are 2D coordinates in the face's frame, with the outer loop counter-clockwise and
    /// inner loops clockwise. Rhino gives the loop in the face surface's parameter space, which
    /// need not match these coordinates.
    /// </summary>
    public Curve To2dCurve() =>
        new PolylineCurve(Curve.Orient(G.Ring(face.Frame, face.Loops3D[index]), index == 0).Select(c => new Point3d(c.X, c.Y, 0)));
}

public abstract class Surface : GeometryBase
{
    public static Surface CreateExtrusion(Curve profile, Vector3d direction) => new Extrusion(profile.Vertices, direction, false);

    public abstract Brep ToBrep();
}

/// <summary>A profile polyline swept along a vector, optionally capped.</summary>
public class Extrusion : Surface
{
    private Point3d[] bottom;
    private Point3d[] top;
    private readonly bool capped;

    internal Extrusion(Point3d[] profile, Vector3d direction, bool cap)
    {
        bottom = [.. profile];
        top = [.. profile.Select(p => G.Add(p, direction))];
        capped = cap;
    }

    private Extrusion(Point3d[] bottom, Point3d[] top, bool cap)
    {
        this.bottom = [.. bottom];
        this.top = [.. top];
        capped = cap;
    }

    public static Extrusion Create(Curve planarCurve, double height, bool cap)
    {
        planarCurve.TryGetPlane(out var plane);
        return new Extrusion(planarCurve.Vertices, G.Scale(plane.Normal, height), cap);
    }

    public override Brep ToBrep()
    {
        var sides = new Brep(Enumerable.Range(0, bottom.Length - 1)
            .Where(i => bottom[i] != bottom[i + 1])
            .Select(i => new BrepFace([[bottom[i], bottom[i + 1], top[i + 1], top[i]]])));
        return capped && bottom.Length >= 4 && bottom[0] == bottom[^1] ? sides.CapPlanarHoles(1e-6) : sides;
    }

    public override GeometryBase Duplicate() => new Extrusion(bottom, top, capped);

    public override bool Transform(Transform xform)
    {
        bottom = [.. bottom.Select(xform.Apply)];
        top = [.. top.Select(xform.Apply)];
        return true;
    }

    internal override IEnumerable<Point3d> AllPoints() => bottom.Concat(top);
}

public class AreaMassProperties
{
    private AreaMassProperties(double area, Point3d centroid)
    {
        Area = area;
        Centroid = centroid;
    }

    public double Area { get; }

    public Point3d Centroid { get; }

    public static AreaMassProperties? Compute(Curve closedPlanarCurve)
    {
        if (closedPlanarCurve is null || !closedPlanarCurve.IsClosed || !closedPlanarCurve.IsPlanar()) return null;
        var f = closedPlanarCurve.RegionFrame();
        var polygon = G.Polygon(f, [closedPlanarCurve.Vertices]);
        var c = polygon.Centroid.Coordinate;
        return new AreaMassProperties(polygon.Area, G.From2D(f, c.X, c.Y));
    }

    public static AreaMassProperties? Compute(Brep brep)
    {
        if (brep is null) return null;
        double area = 0, x = 0, y = 0, z = 0;
        foreach (var face in brep.Faces)
        {
            var f = face.Frame;
            var polygon = face.Polygon(f);
            var c = polygon.Centroid.Coordinate;
            var p = G.From2D(f, c.X, c.Y);
            var a = polygon.Area;
            area += a;
            x += a * p.X;
            y += a * p.Y;
            z += a * p.Z;
        }
        return new AreaMassProperties(area, area > 0 ? new Point3d(x / area, y / area, z / area) : default);
    }
}
