/*
 * Turns selected curves into building footprint data. Run keeps curve objects and drops any that
 * self-intersect within a fixed tolerance. Each remaining curve yields a footprint with the shared
 * floor height, floor count and use, immediately followed by deletion of its Rhino object. Only an
 * empty curve selection throws; if every curve is rejected, the result is an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELSATIX.Urban.Core.Extensions;
using PELSATIX.Urban.Core.ModelActions.EditData;
using PELSATIX.Urban.Core.Models;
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
    /// Gathers building footprint data from selected Rhino geometry.
    /// </summary>
    public class SelectBuildingFootprintStep : IRhinoDataGatherStep
    {
        private readonly IEnumerable<RhinoObject> selectedObjects;
        private readonly double floorHeight;
        private readonly int floorCount;
        private readonly Use use;
        private readonly ILogger _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectBuildingFootprintStep"/> class.
        /// </summary>
        public SelectBuildingFootprintStep(IEnumerable<RhinoObject> selectedObjects, double floorHeight, int floorCount, Use use, ILoggerFactory _loggerFactory = null)
        {
            this.selectedObjects = selectedObjects;
            this.floorHeight = floorHeight;
            this.floorCount = floorCount;
            this.use = use;
            // A missing logger factory falls back to the null factory, making logging a no-op.
            _logger = (_loggerFactory ?? NullLoggerFactory.Instance).CreateLogger<SelectBuildingFootprintStep>();
        }

        /// <summary>
        /// Gathers building footprint from selected Rhino geometry.
        /// </summary>
        public List<IModelEditData> Run(RhinoDoc doc)
        {
            List<RhinoObject> candidateObjects = selectedObjects
                .Where(static obj => obj.ObjectType == ObjectType.Curve)
                .ToList();

            if (candidateObjects.Count == 0)
            {
                throw new Exception("Select one or more building footprint curves first.");
            }

            List<IModelEditData> result = new List<IModelEditData>();
            int rejectedCount = 0;

            foreach (RhinoObject candidateObject in candidateObjects)
            {
                // Objects filtered as curves whose geometry is not a Curve are skipped without
                // being counted as rejected.
                if (candidateObject.Geometry is not Curve curve)
                {
                    continue;
                }

                // The tolerance is the literal 1e-05, not a document tolerance; the doc argument
                // is not used in this method.
                if (curve.IsSelfIntersecting(1e-05))
                {
                    _logger.LogWarning(
                        "Skipped building footprint {ObjectId}: curve self-intersects within tolerance {Tolerance}",
                        candidateObject.Id,
                        1e-05);
                    rejectedCount++;
                    continue;
                }

                // The Polygon2D takes the Rhino object's id, tying the footprint to the object
                // deleted on the next line.
                Polygon2D footprint = new Polygon2D(curve) { Id = candidateObject.Id };
                result.Add(new BuildingFootprintData(footprint, floorHeight, floorCount, use));
                result.Add(new RhinoObjectDeletionData(candidateObject.Id));
            }

            // Valid footprints are counted by type because the list interleaves footprints and
            // deletions. For example, three curves with one self-intersecting give four entries, a
            // valid count of two and one rejection.
            int validCount = result.OfType<BuildingFootprintData>().Count();
            _logger.LogInformation(
                "SelectBuildingFootprintStep gathered {ValidCount} building footprints and rejected {RejectedCount}",
                validCount,
                rejectedCount);
            return result;
        }
    }
}
