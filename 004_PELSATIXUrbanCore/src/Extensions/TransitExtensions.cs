/*
 * Checks transit centerlines against the ground plane and normalizes them onto it. A curve counts
 * as on the plane when its bounding box is valid and both Z extremes pass AlmostZero at the
 * tolerance. Normalizing copies such a curve and projects it onto world XY unless its Z is exactly
 * zero. The throwing Curve overload wraps the Try form, and the Curve2D overload calls the
 * throwing form.
 */
using System.Diagnostics.CodeAnalysis;
using PELSATIX.Primitives.Extensions;
using PELSATIX.Urban.Core.Models.GeometryElements;
using Rhino;
using Rhino.Geometry;

namespace PELSATIX.Urban.Core.Extensions;

public static class TransitExtensions
{
    public static bool IsOnTransitGroundPlane(
        this Curve centerline,
        double tolerance = 1e-5)
    {
        ArgumentNullException.ThrowIfNull(centerline);

        var bb = centerline.GetBoundingBox(accurate: true);

        return bb.IsValid && bb.Min.Z.AlmostZero(tolerance) && bb.Max.Z.AlmostZero(tolerance);
    }

    public static bool TryNormalizeTransitCenterline(
        this Curve centerline,
        [NotNullWhen(true)] out Curve? normalized,
        double tolerance = 1e-5)
    {
        normalized = null;

        if (!centerline.IsOnTransitGroundPlane(tolerance))
            return false;

        normalized = centerline.DuplicateCurve();

        var bb = normalized.GetBoundingBox(accurate: true);

        // A copy that is exactly flat is returned untouched, skipping the projection.
        if (bb.Min.Z == 0 && bb.Max.Z == 0)
            return true;

        return normalized.Transform(Transform.PlanarProjection(Plane.WorldXY));
    }

    public static Curve NormalizeTransitCenterline(
        this Curve centerline,
        double tolerance = 1e-5)
    {
        if (!centerline.TryNormalizeTransitCenterline(out var normalized, tolerance))
        {
            throw new ArgumentException(
                $"Transit centerline must lie at Z = 0 within tolerance {tolerance}.",
                nameof(centerline));
        }

        return normalized;
    }

    public static Curve2D NormalizeTransitCenterline(
        this Curve2D centerline,
        double tolerance = 1e-5)
    {
        ArgumentNullException.ThrowIfNull(centerline);
        // A null centerline throws before Geometry is read. The result is a new Curve2D that
        // carries the original Id.
        return new Curve2D(centerline.Geometry.NormalizeTransitCenterline(tolerance), centerline.Id);
    }
}
