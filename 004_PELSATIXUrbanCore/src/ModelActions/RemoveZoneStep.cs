/*
 * Removes every zone owning any geometry id listed in the ZoneDeletionData entries. It returns all
 * geometry ids of those zones as removed and adds nothing.
 */
using PELSATIX.Urban.Core.Models.UrbanElements;
using PELSATIX.Urban.Core.ModelActions.EditData;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace PELSATIX.Urban.Core.ModelActions
{
    /// <summary>
    /// Model action for removing zones.
    /// Replaces the legacy CommandRemoveZones.
    /// </summary>
    public class RemoveZoneStep : IUrbanModelStep
    {
        private readonly ILogger _logger;

        public RemoveZoneStep(ILoggerFactory? _loggerFactory = null)
        {
            _logger = (_loggerFactory ?? NullLoggerFactory.Instance).CreateLogger<RemoveZoneStep>();
        }

        public StepResult Run(UrbanModel model, List<IModelEditData> creationData)
        {
            // Ids from every deletion entry are merged and de-duplicated; an empty result means no
            // zone matches and the model is unchanged.
            var geometryIds = creationData.OfType<ZoneDeletionData>()
                .SelectMany(d => d.GeometryIds)
                .Distinct()
                .ToList();

            // One matching id is enough to select a zone.
            var zonesToRemove = model.Zones
                .Where(x => x.GetGeometryIds().Any(id => geometryIds.Contains(id)))
                .ToList();

            model.Zones.RemoveAll(x => zonesToRemove.Contains(x));

            _logger.LogInformation("Removed {Count} zones", zonesToRemove.Count);
            // The full set of each removed zone's geometry ids is reported, not only the matched
            // ids.
            return new StepResult(new List<Guid>(), zonesToRemove.SelectMany(x => x.GetGeometryIds()).ToList());
        }
    }
}
