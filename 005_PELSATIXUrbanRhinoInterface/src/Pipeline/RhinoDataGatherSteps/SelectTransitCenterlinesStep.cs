/*
 * Converts selected curves into transit centerlines of a given width and type. Run keeps curve
 * objects with distinct ids and normalizes each with the transit centerline extension. It rejects
 * and logs each curve that fails normalization or self-intersects afterwards. Every accepted curve
 * emits transit data followed by deletion of its Rhino object. After the loop, a single transit
 * deletion entry lists all accepted ids, so it comes after every addition in the returned list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELSATIX.Urban.Core.Enums;
using PELSATIX.Urban.Core.Extensions;
using PELSATIX.Urban.Core.ModelActions.EditData;
using PELSATIX.Urban.Core.Models.GeometryElements;
using PELSATIX.Urban.RhinoInterface.Pipeline.EditData;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace PELSATIX.Urban.RhinoInterface.Pipeline.RhinoDataGatherSteps
{
    /// <summary>
    /// Gathers transit centerlines from selected Rhino geometry.
    /// </summary>
    public class SelectTransitCenterlinesStep : IRhinoDataGatherStep
    {
        private IEnumerable<RhinoObject> selectedObjects;
        private double width;
        private TransitType transitType;
        private readonly ILogger _logger;

        public SelectTransitCenterlinesStep(IEnumerable<RhinoObject> objectsToParse, double width, TransitType transitType, ILoggerFactory _loggerFactory = null)
        {
            this.selectedObjects = objectsToParse;
            this.width = width;
            this.transitType = transitType;
            _logger = (_loggerFactory ?? NullLoggerFactory.Instance).CreateLogger<SelectTransitCenterlinesStep>();
        }

        /// <summary>
        /// Gathers transit centerlines from selected Rhino geometry.
        /// </summary>
        /// <param name="doc">The Rhino document.</param>
        /// <returns>
        /// Transit data and Rhino-object deletion data for successful conversions, followed by
        /// transit deletion data for the converted centerline ids.
        /// </returns>
        public List<IModelEditData> Run(RhinoDoc doc)
        {
            // DistinctBy on the object id means an object selected twice is processed once and
            // yields one transit entry.
            List<RhinoObject> candidateObjects = selectedObjects
                .Where(static obj => obj.ObjectType == ObjectType.Curve)
                .DistinctBy(static obj => obj.Id)
                .ToList();

            if (candidateObjects.Count == 0)
            {
                throw new Exception("Select one or more transit centerline curves first.");
            }

            List<IModelEditData> gatheredData = new List<IModelEditData>();
            List<Guid> acceptedCenterlineIds = new List<Guid>();
            int rejectedCount = 0;

            foreach (RhinoObject candidateObject in candidateObjects)
            {
                // Non-Curve geometry is skipped without logging or counting as rejected.
                if (candidateObject.Geometry is not Curve curve)
                {
                    continue;
                }

                if (!curve.TryNormalizeTransitCenterline(out Curve normalizedCurve, 1e-05))
                {
                    // The accurate bounding box of the original, unnormalized curve supplies the Z
                    // range shown in the warning.
                    BoundingBox bounds = curve.GetBoundingBox(accurate: true);
                    _logger.LogWarning(
                        "Skipped transit centerline {ObjectId}: Z range [{MinZ}, {MaxZ}] must lie at 0 within tolerance {Tolerance}",
                        candidateObject.Id,
                        bounds.Min.Z,
                        bounds.Max.Z,
                        1e-05);

                    rejectedCount++;
                    continue;
                }

                // Self-intersection is tested on the normalized curve, not the selected one, using
                // the same fixed tolerance.
                if (normalizedCurve.IsSelfIntersecting(1e-05))
                {
                    _logger.LogWarning(
                        "Skipped transit centerline {ObjectId}: curve self-intersects within tolerance {Tolerance}",
                        candidateObject.Id,
                        1e-05);
                    rejectedCount++;
                    continue;
                }

                Curve2D centerline = new Curve2D(normalizedCurve, candidateObject.Id);
                gatheredData.Add(new TransitData(centerline, width, transitType));
                gatheredData.Add(new RhinoObjectDeletionData(candidateObject.Id));
                // Ids are collected only for accepted curves, so rejected ones never reach the
                // transit deletion entry.
                acceptedCenterlineIds.Add(candidateObject.Id);
            }

            // With no accepted curves, no deletion entry is appended. For example, if curve A is
            // accepted and curve B is rejected, the result is transit data for A, deletion of A's
            // object, then a transit deletion carrying A's id.
            if (acceptedCenterlineIds.Count > 0)
            {
                gatheredData.Add(new TransitDeletionData(
                    acceptedCenterlineIds.Distinct().ToList()));
            }

            // Counting TransitData by type skips the interleaved deletions and the trailing
            // transit deletion.
            int validCount = gatheredData.OfType<TransitData>().Count();
            _logger.LogInformation(
                "SelectTransitCenterlinesStep gathered {ValidCount} transit centerlines and rejected {RejectedCount}",
                validCount,
                rejectedCount);

            return gatheredData;
        }
    }
}
