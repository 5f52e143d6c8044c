/*
 * Converts selected curves into parcel boundary data. Run keeps curve objects and passes each
 * through the parcel boundary normalizing extension with a 1e-05 tolerance. Each success adds
 * boundary data built from the normalized curve and the object's id, then a deletion of that Rhino
 * object. Failures are counted, and the run throws when no curves were selected or none survived.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    /// Gathers parcel boundaries from selected Rhino geometry.
    /// </summary>
    public class SelectParcelBoundariesStep : IRhinoDataGatherStep
    {
        private IEnumerable<RhinoObject> selectedObjects;
        private readonly ILogger _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectParcelBoundariesStep"/> class.
        /// </summary>
        /// <param name="selectedObjects">The Rhino objects selected by the user.</param>
        public SelectParcelBoundariesStep(IEnumerable<RhinoObject> selectedObjects, ILoggerFactory _loggerFactory = null)
        {
            this.selectedObjects = selectedObjects;
            _logger = (_loggerFactory ?? NullLoggerFactory.Instance).CreateLogger<SelectParcelBoundariesStep>();
        }

        /// <summary>
        /// Gathers parcel boundaries from selected Rhino geometry.
        /// </summary>
        /// <param name="doc">The Rhino document.</param>
        /// <returns>List of gathered data.</returns>
        public List<IModelEditData> Run(RhinoDoc doc)
        {
            List<RhinoObject> candidateObjects = selectedObjects
                .Where(static obj => obj.ObjectType == ObjectType.Curve)
                .ToList();

            if (candidateObjects.Count == 0)
            {
                throw new Exception("Select one or more parcel boundary curves first.");
            }

            List<IModelEditData> gatheredData = new List<IModelEditData>();
            int rejectedCount = 0;

            foreach (RhinoObject candidateObject in candidateObjects)
            {
                // Non-curve geometry and curves failing normalization share one branch, so both
                // count toward the rejected total.
                if (candidateObject.Geometry is not Curve curve ||
                    !curve.TryNormalizeParcelBoundary(out Curve normalizedCurve, 1e-05))
                {
                    rejectedCount++;
                    continue;
                }

                // The normalized curve is used rather than the original, while the id still refers
                // to the selected object.
                Curve2D boundary = new Curve2D(normalizedCurve, candidateObject.Id);
                gatheredData.Add(new ParcelBoundaryData(boundary));
                // Each accepted curve contributes two entries as a fixed pair: boundary data, then
                // deletion of its source object.
                gatheredData.Add(new RhinoObjectDeletionData(candidateObject.Id));
            }

            int validCount = gatheredData.OfType<ParcelBoundaryData>().Count();
            // Unlike the footprint step, an all-rejected selection throws here. For example, two
            // selected curves that both fail normalization give a valid count of zero and this
            // exception.
            if (validCount == 0)
            {
                throw new Exception("Selected parcel boundaries must be planar curves at Z = 0.");
            }

            _logger.LogInformation(
                "SelectParcelBoundariesStep gathered {ValidCount} parcel boundaries and rejected {RejectedCount}",
                validCount,
                rejectedCount);

            return gatheredData;
        }
    }
}
