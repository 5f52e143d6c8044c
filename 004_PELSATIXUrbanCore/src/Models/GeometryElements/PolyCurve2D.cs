using System.ComponentModel.DataAnnotations;
using Rhino.Geometry;

namespace PELSATIX.Urban.Core.Models.GeometryElements;

/// <summary>
/// Represents a 2D Rhino PolyCurve object.
/// </summary>
public class PolyCurve2D : IGeometryElement<PolyCurve>
{
    /// <summary>
    /// The rhino polylinecurve object
    /// </summary>
    public PolyCurve Geometry { get; }

    /// <summary>
    /// A new Id is generated for each instance, and it can be reassigned later.
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();

    /// <summary>
    /// _Immutable_ class containing geometry for a 2D polygon.
    /// </summary>
    /// <param name="geometry">Polygon curve. Must be planar in XY.</param>
    public PolyCurve2D(Curve geometry)
    {
        // Both branches store a duplicate, so the caller's curve is never shared. Despite the
        // documentation, planarity is not checked here.
        switch (geometry)
        {
            case PolyCurve curve: Geometry = curve.DuplicatePolyCurve();
                break;
            // Any curve that is not already a PolyCurve is wrapped as a single segment. The
            // wrapper itself is duplicated again before it is stored.
            default:
                var polyCurve = new PolyCurve();
                polyCurve.Append(geometry);
                Geometry = polyCurve.DuplicatePolyCurve();
                break;
        }
    }

    /// <summary>
    /// Creates a new instance of PolyCurve2D from a given curve.
    /// </summary>
    /// <param name="curve">The curve to wrap.</param>
    public static PolyCurve2D Create(Curve curve) => new(curve);

    /// <summary>
    /// Creates a planar Brep from the current <see cref="Geometry"/>.
    /// </summary>
    /// <param name="tolerance">The geometric tolerance for making the brep.</param>
    /// <remarks>
    /// If a planar Brep cannot be created, then null is returned.
    /// </remarks>
    /// <returns>Brep or null if a planar brep cannot be created.</returns>
    public Brep? ToBrep(double tolerance = 1e-5) =>
        Brep.CreatePlanarBreps(Geometry, tolerance)?.FirstOrDefault();

    /// <summary>
    /// Creates a rectangle between the two 2d points defined.
    /// </summary>
    /// <remarks>
    /// If a rectangle cannot be created, null is returned.
    /// </remarks>
    /// <param name="min">One corner of the rectangle.</param>
    /// <param name="max">The opposite corner of the rectangle.</param>
    /// <param name="tolerance">Distance below which the two points are treated as equal.</param>
    public static PolyCurve2D? Rectangle(Point2d min, Point2d max, double tolerance = 1e-5)
    {
        // exit early if the two points are effectively at the same point
        if (min.EpsilonEquals(max, tolerance)) return null;

        // Corners are listed in the order min, (max.X, min.Y), max, (min.X, max.Y) and the first
        // is repeated to close the loop. The winding reverses when max is below or left of min.
        var minPt = new Point3d(min.X, min.Y, 0);
        var pt2 = new Point3d(max.X, min.Y, 0);
        var maxPt = new Point3d(max.X, max.Y, 0);
        var pt4 = new Point3d(min.X, max.Y, 0);

        // Equal X or equal Y values with distinct points still pass the early check, so a
        // degenerate zero-area rectangle can be built.
        var curve = new PolylineCurve([minPt, pt2, maxPt, pt4, minPt]);

        return new PolyCurve2D(curve);
    }

    /// <summary>
    /// Calculates the area of the current polygon.
    /// </summary>
    public double Area() => AreaMassProperties.Compute(Geometry).Area;

    /// <summary>
    /// Finds the centroid of the current polygon.
    /// </summary>
    public Point3d Centroid() => AreaMassProperties.Compute(Geometry).Centroid;

    /// <summary>
    /// Computes the length of the polygon perimeter.
    /// </summary>
    public double Perimeter() => Geometry.GetLength();
}
