// Stand-in for the Rhino SDK (RhinoCommon).
using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Distance;
using NetTopologySuite.Operation.Linemerge;
using NetTopologySuite.Operation.Overlay;
using NetTopologySuite.Operation.OverlayNG;
using NetTopologySuite.Operation.Valid;

namespace Rhino.Geometry.Intersect;

public static class Intersection
{
    public static CurveIntersections CurveSelf(Curve curve, double tolerance)
    {
        var f = curve.RegionFrame();
        var all = curve.Line2D(f).Coordinates;
        var c = all.Where((q, i) => i == 0 || !q.Equals2D(all[i - 1])).ToArray();
        if (c.Length < 3) return new CurveIntersections(0);
        var n = c.Length - 1;
        var closed = curve.IsClosed;
        var count = 0;
        for (var i = 0; i < n; i++)
        {
            for (var j = i + 2; j < n; j++)
            {
                if (closed && i == 0 && j == n - 1) continue;
                if (new LineSegment(c[i], c[i + 1]).Distance(new LineSegment(c[j], c[j + 1])) <= tolerance) count++;
            }
        }
        if (count == 0 && !IsSimpleOp.IsSimple(G.Factory.CreateLineString(c))) count = 1;
        return new CurveIntersections(count);
    }

    /// <summary>
    /// overlapTolerance is ignored in this stub; RhinoCommon uses it when detecting overlapping
    /// stretches of the two curves.
    /// </summary>
    public static CurveIntersections CurveCurve(Curve curveA, Curve curveB, double tolerance, double overlapTolerance)
    {
        var f = curveA.RegionFrame();
        var a = curveA.Line2D(f);
        var b = curveB.Line2D(f);
        if (!DistanceOp.IsWithinDistance(a, b, tolerance)) return new CurveIntersections(0);
        var common = OverlayNGRobust.Overlay(a, b, SpatialFunction.Intersection);
        var merger = new LineMerger();
        merger.Add(G.Parts<LineString>(common));
        var events = G.Parts<Point>(common).Count() + merger.GetMergedLineStrings().Count;
        return new CurveIntersections(Math.Max(1, events));
    }

    /// <summary>
    /// intersectionPoints always comes back empty in this stub, unlike RhinoCommon, which also
    /// reports isolated point intersections there.
    /// </summary>
    public static bool BrepPlane(Brep brep, Plane plane, double tolerance, out Curve[] intersectionCurves, out Point3d[] intersectionPoints)
    {
        intersectionCurves = [];
        intersectionPoints = [];
        if (brep is null) return false;
        double H(Point3d p) => G.Height(plane, p);
        var flat = brep.Faces.Where(x => x.Loops3D.All(l => l.All(p => Math.Abs(H(p)) <= tolerance))).ToList();
        IEnumerable<Point3d> Ring(Point3d[] open)
        {
            var l = G.Oriented(open, plane, true);
            return l.Append(l[0]);
        }
        var curves = flat.Select(x => Ring(x.Loops3D[0])).ToList();
        var segments = new List<(Point3d S, Point3d E)>();
        foreach (var face in brep.Faces.Except(flat))
        {
            var dir = G.Cross(face.Frame.Normal, plane.Normal);
            var cuts = new List<Point3d>();
            foreach (var l in face.Loops3D)
            {
                for (var i = 0; i < l.Length; i++)
                {
                    Point3d a = l[i], b = l[(i + 1) % l.Length];
                    if (H(a) >= 0 == H(b) >= 0) continue;
                    if (H(a) < 0) (a, b) = (b, a);
                    cuts.Add(G.Lerp(a, b, H(a) / (H(a) - H(b))));
                }
            }
            cuts = [.. cuts.OrderBy(p => G.Dot(G.Vec(p), dir))];
            for (var i = 0; i + 1 < cuts.Count; i += 2)
            {
                var mid = G.Lerp(cuts[i], cuts[i + 1], 0.5);
                if (cuts[i] != cuts[i + 1] && !flat.Any(x => x.DistanceTo(mid) <= tolerance)) segments.Add((cuts[i], cuts[i + 1]));
            }
        }
        foreach (var chain in G.Chain(segments, tolerance, true))
        {
            var pts = chain.Select(e => e.Rev ? segments[e.I].E : segments[e.I].S).ToList();
            var last = segments[chain[^1].I];
            var end = chain[^1].Rev ? last.S : last.E;
            pts.Add(end.DistanceTo(pts[0]) <= tolerance ? pts[0] : end);
            curves.Add(pts[0] == pts[^1] ? Ring([.. pts.Take(pts.Count - 1)]) : pts);
        }
        intersectionCurves = [.. curves.Select(c => (Curve)new PolylineCurve(c))];
        return true;
    }
}

public class CurveIntersections : IDisposable
{
    internal CurveIntersections(int count) => Count = count;

    public int Count { get; }

    /// <summary>
    /// Releases nothing in this stub; RhinoCommon's CurveIntersections frees native memory when
    /// disposed.
    /// </summary>
    public void Dispose()
    {
    }
}
