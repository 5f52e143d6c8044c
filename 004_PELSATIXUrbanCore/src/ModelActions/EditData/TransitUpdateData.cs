/*
 * Edit payload pairing an old centerline Guid with a Rhino Curve; the constructor normalizes the
 * curve with a 1e-5 tolerance and throws ArgumentException if the normalized curve
 * self-intersects.
 */
using PELSATIX.Urban.Core.Extensions;
using Rhino.Geometry;

namespace PELSATIX.Urban.Core.ModelActions.EditData;

public record TransitUpdateData : IModelEditData
{
    public TransitUpdateData(Guid oldCenterlineId, Curve newCenterline)
    {
        OldCenterlineId = oldCenterlineId;
        NewCenterline = newCenterline.NormalizeTransitCenterline(1e-5);
        if (NewCenterline.IsSelfIntersecting(1e-5))
        {
            throw new ArgumentException("Transit centerline must not self-intersect.", nameof(newCenterline));
        }
    }

    public Guid OldCenterlineId { get; }
    public Curve NewCenterline { get; }
}
