using PELSATIX.Urban.Core.ModelActions.EditData;
using Rhino;
using System.Collections.Generic;

namespace PELSATIX.Urban.RhinoInterface.Pipeline.RhinoDataGatherSteps
{
    /// <summary>Represents a step that gathers data from a Rhino document.</summary>
    public interface IRhinoDataGatherStep
    {
        /// <summary>Runs the implementation.</summary>
        public List<IModelEditData> Run(RhinoDoc doc);
    }
}
