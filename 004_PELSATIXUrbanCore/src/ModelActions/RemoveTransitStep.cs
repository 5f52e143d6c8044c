/*
 * Removes every transit that owns any of the centerline ids carried by TransitDeletionData
 * entries. All geometry ids of the removed transits come back as removed, with nothing added.
 */
using PELSATIX.Urban.Core.Models.UrbanElements;
using PELSATIX.Urban.Core.ModelActions.EditData;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace PELSATIX.Urban.Core.ModelActions
{
    /// <summary>
    /// Model action for removing transit corridors.
    /// Replaces the legacy CommandRemoveTransits.
    /// </summary>
    public class RemoveTransitStep : IUrbanModelStep
    {
        private readonly ILogger _logger;

        public RemoveTransitStep(ILoggerFactory? _loggerFactory = null)
        {
            _logger = (_loggerFactory ?? NullLoggerFactory.Instance).CreateLogger<RemoveTransitStep>();
        }

        public StepResult Run(UrbanModel model, List<IModelEditData> creationData)
        {
            // Ids are de-duplicated, but the list is still scanned once for each transit geometry
            // id tested below.
            var centerlineIds = creationData.OfType<TransitDeletionData>()
                .SelectMany(d => d.CenterlineIds)
                .Distinct()
                .ToList();

            // A transit matches when any of its geometry ids equals a listed id, whichever of its
            // geometries that id belongs to.
            var transitsToRemove = model.Transits
                .Where(x => x.GetGeometryIds().Any(id => centerlineIds.Contains(id)))
                .ToList();

            model.Transits.RemoveAll(x => transitsToRemove.Contains(x));

            _logger.LogInformation("Removed {Count} transits", transitsToRemove.Count);
            // Each removed transit contributes all of its geometry ids, not just the matched one.
            return new StepResult(new List<Guid>(), transitsToRemove.SelectMany(x => x.GetGeometryIds()).ToList());
        }
    }
}
