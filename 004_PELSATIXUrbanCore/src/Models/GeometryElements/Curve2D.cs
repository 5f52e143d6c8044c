using PELSATIX.Urban.Core.Extensions;
using Rhino.Geometry;

namespace PELSATIX.Urban.Core.Models.GeometryElements;

/// <summary>
/// Represents a planar 2D Rhino curve.
/// </summary>
public class Curve2D : IGeometryElement<Curve>
{
    public Curve Geometry { get; }
    public Guid Id { get; set; }

    /// <summary>
    /// Creates a new instance holding a duplicate of the given curve.
    /// </summary>
    /// <param name="geometry">A rhino curve object. Must be planar.</param>
    /// <param name="id">The identifier of the element.</param>
    public Curve2D(Curve geometry, Guid id)
    {
        ArgumentNullException.ThrowIfNull(geometry);
        // The curve is duplicated so that later changes to the caller's curve do not affect this
        // instance.
        var duplicated = geometry.Duplicate() as Curve ?? throw new InvalidOperationException("Failed to duplicate curve.");
        if (!duplicated.IsPlanar())
        {
            throw new ArgumentException("Curve is not planar in an XY plane", nameof(geometry));
        }
        Geometry = duplicated;
        Id = id;
    }

    /// <summary>
    /// Builds an open polyline at Z = 0 and does not close it automatically. It needs at least 2
    /// points and gets a new Id.
    /// </summary>
    public static Curve2D Create(List<(double X, double Y)> coordinates)
    {
        if(coordinates.Count < 2)
        {
            throw new ArgumentException("At least 2 coordinate pairs are required.", nameof(coordinates));
        }
        return
            new Curve2D(new PolylineCurve(coordinates.Select(coord => new Point3d(coord.X,coord.Y,0)).ToArray()), Guid.NewGuid());
    }
}
