/*
 * Wraps a list of boundary ids into a single parcel boundary deletion entry for the pipeline.
 */
using System.Collections.Generic;
using PELSATIX.Urban.Core.ModelActions.EditData;
using Rhino;
namespace PELSATIX.Urban.RhinoInterface.Pipeline.RhinoDataGatherSteps
{
    /// <summary>
    /// Gathers parcel boundary data for deletion.
    /// </summary>
    public class ParcelBoundaryDeletionGatherStep : IRhinoDataGatherStep
    {
        private List<Guid> boundaryIds;
        public ParcelBoundaryDeletionGatherStep(List<Guid> boundaryIds)
        {
            this.boundaryIds = boundaryIds;
        }
        public List<IModelEditData> Run(RhinoDoc doc)
        {
            // All ids go into one deletion entry, so an empty id list still yields one entry.
            return new List<IModelEditData> { new ParcelBoundaryDeletionData(boundaryIds) };
        }
    }
}
