/*
 * Edit payload for a transit: the constructor normalizes the centerline with a 1e-5 tolerance and
 * throws ArgumentException if the result self-intersects, and ToTransit then builds a Transit from
 * the stored centerline, width and type.
 */
using PELSATIX.Urban.Core.Enums;
using PELSATIX.Urban.Core.Extensions;
using PELSATIX.Urban.Core.Models.GeometryElements;
using PELSATIX.Urban.Core.Models.UrbanElements;

namespace PELSATIX.Urban.Core.ModelActions.EditData;

public record TransitData : IModelEditData
{
    public TransitData(Curve2D centerline, double width, TransitType transitType)
    {
        Centerline = centerline.NormalizeTransitCenterline(1e-5);
        // The self-intersection test runs on the normalized curve, so it checks exactly the
        // geometry that gets stored.
        if (Centerline.Geometry.IsSelfIntersecting(1e-5))
        {
            throw new ArgumentException("Transit centerline must not self-intersect.", nameof(centerline));
        }
        Width = width;
        TransitType = transitType;
    }

    public Curve2D Centerline { get; }
    public double Width { get; }
    public TransitType TransitType { get; }

    public Transit ToTransit() => new(Centerline, Width, TransitType, 0.001);
}
