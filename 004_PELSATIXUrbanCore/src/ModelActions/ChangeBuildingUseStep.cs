using PELSATIX.Urban.Core.Models;
using Microsoft.Extensions.Logging;
using PELSATIX.Urban.Core.ModelActions.EditData;

namespace PELSATIX.Urban.Core.ModelActions
{
    public class ChangeBuildingUseStep : IUrbanModelStep
    {
        readonly ILogger _logger;
        public ChangeBuildingUseStep(ILoggerFactory? _loggerFactory = null)
        {
            _logger = (_loggerFactory ?? Microsoft.Extensions.Logging.Abstractions.NullLoggerFactory.Instance).CreateLogger<ChangeBuildingUseStep>();
        }

        public StepResult Run(UrbanModel model, List<IModelEditData> creationData)
        {
            // Only the first BuildingUseChangeData is used; First throws if the batch has none.
            var dataEntity = creationData.OfType<BuildingUseChangeData>().First();

            var ids = dataEntity.GeometryIds;
            var newUse = dataEntity.NewUse;

            var updated = new HashSet<Models.UrbanElements.Building>();
            foreach (var building in model.Buildings)
            {
                // Match by the building's envelope; this covers callers that list only
                // envelope ids or that use an id not belonging to any floor of the building.
                if (ids.Contains(building.Envelope.Id))
                {
                    updated.Add(building);
                    // An envelope match changes the use of every floor plate in the building.
                    foreach (var fp in building.FloorPlates)
                        fp.SetUse(newUse);
                }
            }

            // Also match by individual floor plate ids for callers that target a specific storey.
            foreach (var building in model.Buildings)
            {
                // Buildings already changed through their envelope are skipped, so each building
                // is counted once.
                if (updated.Contains(building)) continue;
                foreach (var fp in building.FloorPlates)
                {
                    if (ids.Contains(fp.Outline.Id))
                    {
                        fp.SetUse(newUse);
                        updated.Add(building);
                    }
                }
            }

            _logger.LogInformation("Changed use of {Count} buildings to {Use}", updated.Count, newUse.Name);
            var idsOut = updated.SelectMany(x => x.GetGeometryIds()).ToList();
            // The same ids go in both lists, so callers replace the building geometry rather than
            // only adding it.
            return new StepResult(idsOut, idsOut);
        }
    }
}
