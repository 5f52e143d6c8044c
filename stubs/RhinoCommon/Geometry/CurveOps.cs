// Stand-in for the Rhino SDK (RhinoCommon).
using NetTopologySuite.Algorithm;
using NetTopologySuite.Geometries;
using NtsGeometry = NetTopologySuite.Geometries.Geometry;
using NetTopologySuite.Operation.Buffer;
using NetTopologySuite.Operation.Distance;
using NetTopologySuite.Operation.Overlay;
using NetTopologySuite.Operation.OverlayNG;

namespace Rhino.Geometry;

public abstract partial class Curve
{
    internal LineString Line2D(Plane f) => G.Factory.CreateLineString([.. Vertices.Select(p => G.To2D(f, p))]);

    /// <summary>A plane for region work: the curve's own plane, +Z when horizontal.</summary>
    internal Plane RegionFrame()
    {
        TryGetPlane(out var plane);
        return G.Up(PointAtStart, plane.Normal);
    }

    /// <summary>
    /// This stub ignores angleTolerance, loose, cornerStyle and endStyle and always makes sharp
    /// mitred corners, unlike RhinoCommon, which honours the requested corner style.
    /// </summary>
    public Curve[] Offset(Point3d directionPoint, Vector3d normal, double distance, double tolerance, double angleTolerance, bool loose, CurveOffsetCornerStyle cornerStyle, CurveOffsetEndStyle endStyle)
    {
        var f = G.Frame(PointAtStart, normal);
        var line = Line2D(f);
        var target = G.To2D(f, directionPoint);
        var left = false;
        if (line.Distance(G.Factory.CreatePoint(target)) > tolerance)
        {
            var c = line.Coordinates;
            var i = Enumerable.Range(1, c.Length - 1).MinBy(k => new LineSegment(c[k - 1], c[k]).Distance(target));
            left = Orientation.Index(c[i - 1], c[i], target) == OrientationIndex.Left;
        }
        return OffsetIn(f, line, left ? distance : -distance);
    }

    /// <summary>
    /// tolerance and cornerStyle are ignored here too, so corners are always sharp mitres, unlike
    /// RhinoCommon, which uses the requested corner style.
    /// </summary>
    public Curve[] Offset(Plane plane, double distance, double tolerance, CurveOffsetCornerStyle cornerStyle)
    {
        var f = G.Frame(PointAtStart, plane.Normal);
        return OffsetIn(f, Line2D(f), -distance);
    }

    /// <summary>Sharp offset, distance positive to the left (NetTopologySuite's side).</summary>
    private Curve[] OffsetIn(Plane f, LineString line, double distance)
    {
        var result = OffsetCurve.GetCurve(line, distance, 8, JoinStyle.Mitre, 1000);
        var closed = IsClosed;
        var ccw = closed && Orientation.IsCCW(line.Coordinates);
        return [.. G.Parts<LineString>(result).Select(l =>
        {
            var c = l.Coordinates;
            if (closed && Orientation.IsCCW(c) != ccw) Array.Reverse(c);
            return (Curve)G.Curve3D(f, c);
        })];
    }

    public PointContainment Contains(Point3d testPoint, Plane plane, double tolerance)
    {
        if (!IsClosed) return PointContainment.Unset;
        var f = G.Frame(plane.Origin, plane.Normal);
        var ring = G.Ring(f, Vertices);
        if (Area.OfRing(ring) == 0) return PointContainment.Unset;
        var p = G.To2D(f, testPoint);
        if (DistanceOp.IsWithinDistance(G.Factory.CreateLineString(ring), G.Factory.CreatePoint(p), tolerance)) return PointContainment.Coincident;
        return PointLocation.LocateInRing(p, ring) == Location.Interior ? PointContainment.Inside : PointContainment.Outside;
    }

    public Curve[] Split(double t)
    {
        var (p, ts) = Poly();
        if (!(ts[0] < t && t < ts[^1])) return [];
        var at = PointAt(t);
        var head = p.Where((_, i) => ts[i] < t).Append(at);
        var tail = p.Where((_, i) => ts[i] > t).Prepend(at);
        return [new PolylineCurve(head), new PolylineCurve(tail)];
    }

    /// <summary>
    /// simpleJoin is ignored in this stub, unlike RhinoCommon, where it changes how the curves are
    /// joined.
    /// </summary>
    public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves, double joinTolerance, bool preserveDirection, bool simpleJoin, out int[] key)
    {
        var curves = inputCurves.ToList();
        var chains = G.Chain([.. curves.Select(c => (c.PointAtStart, c.PointAtEnd))], joinTolerance, !preserveDirection);
        key = new int[curves.Count];
        var result = new Curve[chains.Count];
        for (var n = 0; n < chains.Count; n++)
        {
            var joined = new PolyCurve();
            foreach (var (i, rev) in chains[n])
            {
                var c = curves[i].DuplicateCurve();
                if (rev) c.Reverse();
                joined.Append(c);
                key[i] = n;
            }
            if (chains[n].Count > 1 && joined.PointAtStart.DistanceTo(joined.PointAtEnd) <= joinTolerance) joined.SetEnd(joined.PointAtStart);
            result[n] = joined;
        }
        return result;
    }

    public static Curve[] CreateBooleanDifference(Curve curveA, IEnumerable<Curve> subtractors, double tolerance)
    {
        if (!curveA.IsClosed) return [];
        var f = curveA.RegionFrame();
        NtsGeometry Region(Curve c) => G.Valid(G.Polygon(f, [c.Vertices]));
        var cutters = subtractors.Where(c => c.IsClosed).Select(Region).ToList();
        var a = Region(curveA);
        var result = cutters.Count == 0 ? a : OverlayNGRobust.Overlay(a, OverlayNGRobust.Union(cutters), SpatialFunction.Difference);
        return [.. G.Parts<Polygon>(result).SelectMany(Boundaries).Select(c => (Curve)G.Curve3D(f, c))];
    }

    /// <summary>Shell counter-clockwise, then holes clockwise.</summary>
    internal static IEnumerable<Coordinate[]> Boundaries(Polygon polygon) =>
        polygon.InteriorRings.Select(r => Orient(r.Coordinates, false)).Prepend(Orient(polygon.Shell.Coordinates, true));

    internal static Coordinate[] Orient(Coordinate[] ring, bool ccw) => Orientation.IsCCW(ring) == ccw ? ring : [.. ring.Reverse()];
}
