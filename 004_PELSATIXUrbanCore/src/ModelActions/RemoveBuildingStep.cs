/*
 * Removes every building that owns at least one geometry id named by the BuildingDeletionData
 * entries in the edit data. It reports the removed buildings' geometry ids back to the caller and
 * adds nothing.
 */
using PELSATIX.Urban.Core.Models.UrbanElements;
using PELSATIX.Urban.Core.ModelActions.EditData;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace PELSATIX.Urban.Core.ModelActions
{
    /// <summary>
    /// Model action for removing buildings.
    /// Replaces the legacy CommandRemoveBuildings.
    /// </summary>
    public class RemoveBuildingStep : IUrbanModelStep
    {
        private readonly ILogger _logger;

        public RemoveBuildingStep(ILoggerFactory? _loggerFactory = null)
        {
            _logger = (_loggerFactory ?? NullLoggerFactory.Instance).CreateLogger<RemoveBuildingStep>();
        }

        public StepResult Run(UrbanModel model, List<IModelEditData> creationData)
        {
            // Ids from all deletion entries are merged into one list; duplicates do no harm
            // because the list is only used for membership tests.
            var geometryIds = creationData.OfType<BuildingDeletionData>()
                .SelectMany(d => d.GeometryIds).ToList();

            var buildingsToRemove = model.Buildings
                .Where(x => x.GetGeometryIds().Any(id => geometryIds.Contains(id)))
                .ToList();

            model.Buildings.RemoveAll(x => buildingsToRemove.Contains(x));

            _logger.LogInformation("Removed {Count} buildings", buildingsToRemove.Count);
            // The removed list holds every geometry id of each removed building, not only the ids
            // that matched, so a building picked by one id loses all its geometry.
            return new StepResult(new List<Guid>(), buildingsToRemove.SelectMany(x => x.GetGeometryIds()).ToList());
        }
    }
}
