using System.Runtime.InteropServices;
using PELSATIX.Urban.Core.Extensions;
using Rhino.Geometry;

namespace PELSATIX.Urban.Core.Models.GeometryElements;

/// <summary>
/// Represents a 2D Rhino Polygon object.
/// </summary>
public class Polygon2D : IGeometryElement<PolylineCurve>
{
    /// <summary>
    /// Polygon residing on the XY plane.
    /// </summary>
    public PolylineCurve Geometry { get; }

    public Guid Id { get; set; } = Guid.NewGuid();


    /// <summary>
    /// _Immutable_ class containing geometry for a 2D polygon.
    /// </summary>
    /// <param name="geometry">Polygon curve. Must be a polyline in XY.</param>
    /// <exception cref="InvalidOperationException">Thrown if the curve is not a polyline.</exception>
    /// <exception cref="ArgumentException">Thrown if the polygon is not in an XY plane or is not closed.</exception>
    public Polygon2D(Curve geometry)
    {
        // A PolylineCurve is used directly. Any other curve is accepted only if it converts to a
        // polyline; otherwise this stays null and the constructor throws.
        PolylineCurve? polyline = null;

        if (geometry is PolylineCurve polylineCurve) polyline = polylineCurve;
        else
        {
            if (geometry.TryGetPolyline(out var converted))
                polyline = converted.ToPolylineCurve();
        }

        if (polyline == null)
            throw new InvalidOperationException(
                $"Making a polygon2D is only allowed with a polyline curve. Received a {geometry.GetType()}");

        // The stored geometry is always a copy, so the caller can modify the input without
        // affecting this polygon.
        var duplicatedPolyline = polyline.Duplicate() as PolylineCurve;

        if (duplicatedPolyline!.IsPlanarInXY() is false) throw new ArgumentException("Polygon2D requires a curve in an XY plane.", nameof(geometry));
        if (duplicatedPolyline.IsClosed is false) throw new ArgumentException("Polygon2D requires a closed curve.", nameof(geometry));

        Geometry = duplicatedPolyline;
    }

    /// <summary>
    /// Creates a rectangular Polygon2D from two diagonal points.
    /// </summary>
    /// <param name="min">One corner of the rectangle.</param>
    /// <param name="max">The opposite corner of the rectangle.</param>
    /// <returns>A new Polygon2D representing the rectangle.</returns>
    public static Polygon2D Rectangle(Point2d min, Point2d max)
    {
        // The list count is set directly so its span can be filled without calling Add; exactly
        // four corners are written.
        const int len = 4;
        var corners = new List<(double, double)>(len);
        CollectionsMarshal.SetCount(corners, len);
        var span = CollectionsMarshal.AsSpan(corners);

        var i = 0;

        span[i++] = (min.X, min.Y);
        span[i++] = (max.X, min.Y);
        span[i++] = (max.X, max.Y);
        span[i] = (min.X, max.Y);

        // This calls the coordinate overload, which closes the loop and can return null, for
        // example when the points collapse to a degenerate curve.
        return Create(corners);
    }

    /// <summary>
    /// Creates a new instance of Polygon2D from a given Rhino curve.
    /// </summary>
    /// <param name="curve">A polyline curve.</param>
    /// <returns>The polygon, or null if the curve is not a polyline curve.</returns>
    public static Polygon2D? Create(Curve curve)
    {
        // Curves above degree 1 are rejected before the type check. A non-polyline curve of degree
        // 1 still returns null here, unlike the constructor, which would convert it.
        if (curve.Degree > 1) return null;
        if (curve is not PolylineCurve polyline) return null;

        // verified to be a straight line between each coordinate, so just need to supply the corner points
        var coordinates = new List<(double X, double Y)>();

        // The closing point, if present, is copied too; the coordinate overload sees that the ends
        // match and adds no duplicate.
        for (var i = 0; i < polyline.PointCount; i++)
        {
            var point = polyline.PointAt(i);
            coordinates.Add((point.X, point.Y));
        }

        return Create(coordinates);
    }

    /// <summary>
    /// Creates a new instance of the <see cref="Polygon2D"/> class from the provided coordinates.
    /// </summary>
    /// <param name="coordinates">List of coordiantes defining the polygon. Minimum length 3.</param>
    /// <returns>The polygon, or null if it cannot be created.</returns>
    /// <remarks>If the closing point isn't included, the first and last points are assumed to be connected.</remarks>
    public static Polygon2D? Create(List<(double X, double Y)> coordinates)
    {
        // can't have a polygon with less than 3 points
        if (coordinates.Count < 3) return null;

        // Z is set to 0 for every point, so the result always lies in the XY plane.
        var points = coordinates.Select(c => new Point3d(c.X, c.Y, 0)).ToList();

        // does not contain the final point being the start, so I will add it
        var start = points[0];

        var end = points[^1];

        // haven't closed the curve
        if (start.DistanceTo(end) > 0.000001)
            points.Add(start);

        var curve = new PolylineCurve(points);

        // A closed polyline can still be rejected by the constructor if it fails the XY plane
        // check.
        if (curve.IsClosed is false) return null;

        return new Polygon2D(curve);
    }

    /// <summary>
    /// Calculates the area of the current polygon.
    /// </summary>
    /// <returns>The area of the polygon</returns>
    internal double Area() => AreaMassProperties.Compute(Geometry).Area;

    /// <summary>
    /// Computes the length of the polygon perimeter.
    /// </summary>
    /// <returns>The lenght of the polygon perimeter.</returns>
    internal double Perimeter() => Geometry.GetLength();

    /// <summary>
    /// Creates a planar Brep from the current <see cref="Geometry"/>.
    /// </summary>
    /// <param name="tolerance">A double containing the geometric tolerance for making the brep.</param>
    /// <remarks>
    /// If a planar Brep cannot be created, then null is returned.
    /// </remarks>
    /// <returns>Brep or null if a planar brep cannot be created.</returns>
    public Brep? ToBrep(double tolerance = 1e-5) =>
        Brep.CreatePlanarBreps(Geometry, tolerance)?.FirstOrDefault();
}
