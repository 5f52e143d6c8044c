/*
 * Produces a single transit restore entry that pairs a centerline id with a rejected Rhino object
 * id.
 */
using System.Collections.Generic;
using PELSATIX.Urban.Core.ModelActions.EditData;
using PELSATIX.Urban.RhinoInterface.Pipeline.EditData;
using Rhino;

namespace PELSATIX.Urban.RhinoInterface.Pipeline.RhinoDataGatherSteps
{
    public class TransitRestoreGatherStep : IRhinoDataGatherStep
    {
        private Guid centerlineId;
        private Guid rejectedRhinoObjectId;

        public TransitRestoreGatherStep(Guid centerlineId, Guid rejectedRhinoObjectId)
        {
            this.centerlineId = centerlineId;
            this.rejectedRhinoObjectId = rejectedRhinoObjectId;
        }

        public List<IModelEditData> Run(RhinoDoc doc)
        {
            // Both ids are passed through in constructor order and the document argument is
            // unused, so every run returns an equal single-entry list.
            return new List<IModelEditData>
            {
                new TransitRestoreData(centerlineId, rejectedRhinoObjectId)
            };
        }
    }
}
