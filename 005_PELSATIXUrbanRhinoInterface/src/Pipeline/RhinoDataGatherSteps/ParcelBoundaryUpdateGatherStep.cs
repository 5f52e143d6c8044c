/*
 * Turns one replacement curve into two ordered edit entries: a parcel boundary update keyed by the
 * old boundary id, then removal of the Rhino object that supplied the new curve.
 */
using System.Collections.Generic;
using PELSATIX.Urban.Core.ModelActions.EditData;
using PELSATIX.Urban.Core.Models.GeometryElements;
using PELSATIX.Urban.RhinoInterface.Pipeline.EditData;
using Rhino;
using Rhino.Geometry;

namespace PELSATIX.Urban.RhinoInterface.Pipeline.RhinoDataGatherSteps
{
    /// <summary>
    /// Gathers parcel boundary data for update.
    /// </summary>
    public class ParcelBoundaryUpdateGatherStep : IRhinoDataGatherStep
    {
        private Guid oldBoundaryId;
        private Guid replacementRhinoObjectId;
        private Curve newBoundary;

        public ParcelBoundaryUpdateGatherStep(
            Guid oldBoundaryId,
            Guid replacementRhinoObjectId,
            Curve newBoundary)
        {
            this.oldBoundaryId = oldBoundaryId;
            this.replacementRhinoObjectId = replacementRhinoObjectId;
            this.newBoundary = newBoundary;
        }

        public List<IModelEditData> Run(RhinoDoc doc)
        {
            // The new Curve2D keeps the replacement object's id, and the document argument is
            // unused; the list always holds exactly these two entries in this order.
            return new List<IModelEditData>
            {
                new ParcelBoundaryUpdateData(oldBoundaryId, new Curve2D(newBoundary, replacementRhinoObjectId)),
                new RhinoObjectDeletionData(replacementRhinoObjectId)
            };
        }
    }
}
