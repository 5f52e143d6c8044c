using PELSATIX.Urban.Core.Extensions;
using PELSATIX.Urban.Core.Models;
using PELSATIX.Urban.Core.Models.GeometryElements;
using PELSATIX.Urban.Core.Models.UrbanElements;
using PELSATIX.Urban.Core.ModelActions.EditData;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Rhino.Geometry;

namespace PELSATIX.Urban.Core.ModelActions
{
    /// <summary>
    /// Model action for recalculating parcels.
    /// Replaces the legacy CommandRecalculateParcels.
    /// </summary>
    public class RecalculateParcelsStep : IUrbanModelStep
    {
        private readonly ILogger _logger;

        public RecalculateParcelsStep(ILoggerFactory? _loggerFactory = null)
        {
            _logger = (_loggerFactory ?? NullLoggerFactory.Instance).CreateLogger<RecalculateParcelsStep>();
        }

        public StepResult Run(UrbanModel model, List<IModelEditData> creationData)
        {
            // Collected before Clear so the host can delete the old parcel geometry after
            // regeneration.
            var geometryIdsToRemove = model.Parcels.SelectMany(p => p.GetGeometryIds()).ToList();

            // Capture centroids from CentroidUseData (immediate, from factory) before clearing
            var oldCentroids = creationData.OfType<CentroidUseData>().Select(c => (c.Centroid, c.Use)).ToList();

            // Fallback: capture from existing model if CentroidUseData not populated
            var centroidsData = oldCentroids.Count > 0 ? oldCentroids : CaptureParcelCentroids(model);

            // Every parcel is rebuilt from boundaries; parcels are never edited in place.
            model.Parcels.Clear();

            var allBoundaries = model.ParcelBoundaries.Select(x => x.Curve).ToList();
            var openBoundaries = allBoundaries.Where(x => !x.Geometry.IsClosed).ToList();
            var closedBoundaries = allBoundaries.Where(x => x.Geometry.IsClosed).ToList();

            foreach (var (profile, _) in model.TransitSurfaces)
            {
                foreach (var hole in profile.Holes)
                {
                    // Open boundaries cut the hole into pieces; closed boundaries lying wholly
                    // inside it are added as separate parcels alongside those pieces.
                    var parcelCurves = hole.Split(openBoundaries);

                    parcelCurves.AddRange(
                        closedBoundaries
                            .Where(x => IsEnclosedBy(x.Geometry, hole.Geometry))
                            .Select(x => new PolyCurve2D(x.Geometry)));

                    // Determine use from old centroids by nearest distance.
                    // First try the hole center directly — if a centroid is within tolerance,
                    // the hole is preserved and we use its original Use value.
                    var holeCentroid = hole.Centroid();

                    foreach (var parcelCurve in parcelCurves)
                    {
                        // Each piece resolves its use independently, so pieces of one hole can get
                        // different uses.
                        var use = ResolveUse(parcelCurve, centroidsData, holeCentroid, model);
                        var parcel = new Parcel(parcelCurve, use);
                        model.Parcels.Add(parcel);
                    }
                }
            }

            _logger.LogInformation("Recalculated {Count} parcels", model.Parcels.Count);
            // Added ids are the new parcels' geometry, removed ids the old; the two lists may
            // share nothing even when shapes are unchanged.
            return new StepResult(
                model.Parcels.SelectMany(p => p.GetGeometryIds()).ToList(),
                geometryIdsToRemove);
        }

        /// <summary>
        /// Captures existing parcel centroids before regeneration so that parcels
        /// can inherit the Use value from the nearest original parcel.
        /// </summary>
        private static List<(Point3d Centroid, Use Use)> CaptureParcelCentroids(UrbanModel model)
        {
            var result = new List<(Point3d, Use)>();
            foreach (var parcel in model.Parcels)
            {
                var centroid = ComputeCentroid(parcel.Outline.Geometry);
                if (centroid != null)
                    result.Add((centroid.Value, parcel.Use));
            }
            return result;
        }

        /// <summary>
        /// Resolves the Use for a split parcel curve.
        /// If the original hole center (from the transit profile hole) is within tolerance
        /// of a captured centroid, preserves the original Use. Otherwise uses the nearest centroid.
        /// </summary>
        private static Use ResolveUse(PolyCurve2D parcelCurve,
            List<(Point3d Centroid, Use Use)> oldCentroids, Point3d? originalHoleCentroid, UrbanModel model)
        {
            // With no captured centroids, every parcel falls back to the use named "Public".
            if (oldCentroids.Count == 0)
                return model.GetUse("Public");

            // Resolve by nearest centroid of the ORIGINAL hole (before explosion).
            // Each split parcel inherits the Use of the nearest original parcel,
            // so multi-parcel holes correctly assign different Uses to their parts.
            if (originalHoleCentroid != null)
            {
                // The hole centre is tested first so an unsplit hole keeps its exact use, even if
                // the piece's own centroid would sit nearer another parcel.
                var nearestOriginal = oldCentroids.OrderBy(x => x.Centroid.DistanceTo(originalHoleCentroid.Value)).First();
                // A match needs the centroids to be essentially identical (under 1e-6), not merely
                // close.
                if (nearestOriginal.Centroid.DistanceTo(originalHoleCentroid.Value) < 1e-6)
                    return nearestOriginal.Use;
            }

            var parcelCentroid = ComputeCentroid(parcelCurve.Geometry);
            if (parcelCentroid == null)
                return model.GetUse("Public");

            // Nearest by straight distance, e.g. centroids at (0,0) and (10,0) with a piece at
            // (4,0) picks the first.
            return oldCentroids.OrderBy(x => x.Centroid.DistanceTo(parcelCentroid.Value)).First().Use;
        }

        private static Point3d? ComputeCentroid(Curve curve)
        {
            // Null when area properties cannot be computed, such as for an open or degenerate
            // curve.
            return AreaMassProperties.Compute(curve)?.Centroid;
        }

        private static bool IsEnclosedBy(Curve boundary, Curve container, double tolerance = 1e-6)
        {
            var events = Rhino.Geometry.Intersect.Intersection.CurveCurve(boundary, container, tolerance, tolerance);
            // Any crossing or touch with the container rules the boundary out, even if it
            // otherwise lies inside.
            if (events != null && events.Count > 0)
                return false;

            var centroid = ComputeCentroid(boundary);
            if (centroid == null)
                return false;

            // Both the start point and the centroid must be inside; a concave boundary could have
            // its centroid outside itself.
            return IsInsideOrCoincident(container, boundary.PointAtStart, tolerance) &&
                   IsInsideOrCoincident(container, centroid.Value, tolerance);
        }

        private static bool IsInsideOrCoincident(Curve container, Point3d point, double tolerance)
        {
            var containment = container.Contains(point, Plane.WorldXY, tolerance);
            return containment == PointContainment.Inside || containment == PointContainment.Coincident;
        }
    }
}
