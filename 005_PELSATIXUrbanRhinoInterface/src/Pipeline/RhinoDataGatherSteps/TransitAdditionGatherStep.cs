/*
 * Packs ready transit data together with removal of the centerlines it replaces. Run returns the
 * transit entries first, then one transit deletion covering all ids, then a Rhino object deletion
 * for each id.
 */
using System.Collections.Generic;
using System.Linq;
using PELSATIX.Urban.Core.ModelActions.EditData;
using PELSATIX.Urban.RhinoInterface.Pipeline.EditData;
using Rhino;

namespace PELSATIX.Urban.RhinoInterface.Pipeline.RhinoDataGatherSteps
{
    public class TransitAdditionGatherStep : IRhinoDataGatherStep
    {
        private List<TransitData> transitData;
        private List<Guid> centerlinesToRemove;

        public TransitAdditionGatherStep(List<TransitData> transitData, List<Guid> centerlinesToRemove)
        {
            this.transitData = transitData;
            this.centerlinesToRemove = centerlinesToRemove;
        }

        public List<IModelEditData> Run(RhinoDoc doc)
        {
            var result = transitData
                .Cast<IModelEditData>()
                .ToList();

            // An empty id list still adds one transit deletion. For example, two transit entries
            // and three ids give six entries.
            result.Add(new TransitDeletionData(centerlinesToRemove));
            result.AddRange(centerlinesToRemove.Select(id => new RhinoObjectDeletionData(id)));
            return result;
        }
    }
}
