using PELSATIX.Urban.Core.Models.GeometryElements;
using Rhino.Geometry;

namespace PELSATIX.Urban.Core.Extensions;

/// <summary>
/// Extension methods for <see cref="BoundingBox"/>.
/// </summary>
public static class BoundingBoxExtensions
{
    /// <summary>
    /// Gets the length of the box along the given axis.
    /// </summary>
    public static double Length(this BoundingBox box, Axis axis) =>
        axis switch
        {
            Axis.X => Math.Abs(box.Max.X - box.Min.X),
            Axis.Y => Math.Abs(box.Max.Y - box.Min.Y),
            _ => Math.Abs(box.Max.Z - box.Min.Z),
        };

    /// <summary>
    /// Gets the area of the XY plane footprint.
    /// </summary>
    public static double AreaXY(this BoundingBox box)
    {
        // Lengths are absolute values, so the area is never negative, even for a box with Min
        // greater than Max.
        return box.Length(Axis.X) * box.Length(Axis.Y);
    }

    /// <summary>
    /// Converts the XY footprint of the box to a closed polyline.
    /// </summary>
    public static Polyline ToPolylineXY(this BoundingBox box)
    {
        var corners = box.GetCorners();
        // The first four corners are the bottom face in XY; repeating corner 0 closes the
        // polyline, giving 5 points.
        return new Polyline(corners.Take(4).Append(corners[0]).ToArray());
    }
}
