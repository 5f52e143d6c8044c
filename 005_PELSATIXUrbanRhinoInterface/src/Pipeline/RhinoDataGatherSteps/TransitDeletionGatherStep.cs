/*
 * Wraps a list of centerline ids in one transit deletion entry; the Rhino document is not read.
 */
using System.Collections.Generic;
using PELSATIX.Urban.Core.ModelActions.EditData;
using Rhino;
namespace PELSATIX.Urban.RhinoInterface.Pipeline.RhinoDataGatherSteps
{
    /// <summary>
    /// Gathers transit data for deletion.
    /// </summary>
    public class TransitDeletionGatherStep : IRhinoDataGatherStep
    {
        private List<Guid> centerlineIds;

        public TransitDeletionGatherStep(List<Guid> centerlineIds)
        {
            this.centerlineIds = centerlineIds;
        }

        public List<IModelEditData> Run(RhinoDoc doc)
        {
            // One entry is returned whatever the list holds, including an empty list.
            return new List<IModelEditData> { new TransitDeletionData(centerlineIds) };
        }
    }
}
