/*
 * Accepts a boundary curve only if it is planar and both Z extremes of its bounding box pass
 * AlmostZero at the tolerance. It then returns a copy of the curve, projected onto world XY when
 * needed.
 */
using PELSATIX.Primitives.Extensions;
using Rhino;
using Rhino.Geometry;
using System.Diagnostics.CodeAnalysis;

namespace PELSATIX.Urban.Core.Extensions;

public static class ParcelBoundaryExtensions
{
    public static bool TryNormalizeParcelBoundary(
        this Curve boundary,
        [NotNullWhen(true)] out Curve? normalized,
        double tolerance = 1e-5)
    {
        normalized = null;

        if (!boundary.IsPlanar())
            return false;

        var bb = boundary.GetBoundingBox(accurate: true);

        if (!bb.IsValid || !bb.Min.Z.AlmostZero(tolerance) || !bb.Max.Z.AlmostZero(tolerance))
            return false;

        normalized = boundary.DuplicateCurve();

        // A copy whose Z is exactly zero is returned as it is, without projection.
        if (bb.Min.Z == 0 && bb.Max.Z == 0)
            return true;

        return normalized.Transform(Transform.PlanarProjection(Plane.WorldXY));
    }
}
