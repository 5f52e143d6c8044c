/*
 * Replaces the whole graph on each run, reads only the model's current collections and ignores the
 * edit data, so elements added after this step stay out of the graph until it runs again.
 */
using PELSATIX.Urban.Core.Models.UrbanGraph;
using PELSATIX.Urban.Core.ModelActions.EditData;

namespace PELSATIX.Urban.Core.ModelActions
{
    /// <summary>
    /// Rebuilds the model's urban graph from its transit, parcels and buildings.
    /// </summary>
    public class GraphCreationStep : IUrbanModelStep
    {
        double approachTolerance;
        double tolerance;

        public GraphCreationStep(double _approachTolerance = 1e-5, double _tolerance = 1e-5)
        {
            approachTolerance = _approachTolerance;
            tolerance = _tolerance;
        }

        public StepResult Run(UrbanModel model, List<IModelEditData> creationData)
        {
            model.UrbanGraph = new UrbanGraphBuilder(approachTolerance, tolerance)
                .WithTransit(model.Transits)
                .WithParcels(model.Parcels)
                .WithBuildings(model.Buildings)
                .Run();
            // Reports no ids; only the graph changed.
            return new StepResult(new(), new());
        }
    }

}
