/*
 * Passes a ready list of parcel boundary data through as pipeline edit data, without reading the
 * Rhino document.
 */
using System.Collections.Generic;
using System.Linq;
using PELSATIX.Urban.Core.ModelActions.EditData;
using Rhino;

namespace PELSATIX.Urban.RhinoInterface.Pipeline.RhinoDataGatherSteps
{
    /// <summary>
    /// Gathers new parcel boundary data for addition.
    /// </summary>
    public class ParcelBoundaryAdditionGatherStep : IRhinoDataGatherStep
    {
        private List<ParcelBoundaryData> boundaryData;

        public ParcelBoundaryAdditionGatherStep(List<ParcelBoundaryData> boundaryData)
        {
            this.boundaryData = boundaryData;
        }

        public List<IModelEditData> Run(RhinoDoc doc)
        {
            // Each Run builds a new list by upcasting; the stored list itself is never changed.
            return boundaryData.Cast<IModelEditData>().ToList();
        }
    }
}
