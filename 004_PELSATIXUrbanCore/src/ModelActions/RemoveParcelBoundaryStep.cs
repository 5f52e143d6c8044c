/*
 * Deletes the parcel boundaries whose ids are listed in the ParcelBoundaryDeletionData entries and
 * returns those ids as removed, with nothing added. Only the boundary list changes here; existing
 * parcels are left as they are.
 */
using PELSATIX.Urban.Core.Models.UrbanElements;
using PELSATIX.Urban.Core.ModelActions.EditData;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace PELSATIX.Urban.Core.ModelActions
{
    /// <summary>
    /// Model action for removing parcel boundaries.
    /// Replaces the legacy CommandRemoveParcelBoundaries.
    /// </summary>
    public class RemoveParcelBoundaryStep : IUrbanModelStep
    {
        private readonly ILogger _logger;

        public RemoveParcelBoundaryStep(ILoggerFactory? _loggerFactory = null)
        {
            _logger = (_loggerFactory ?? NullLoggerFactory.Instance).CreateLogger<RemoveParcelBoundaryStep>();
        }

        public StepResult Run(UrbanModel model, List<IModelEditData> creationData)
        {
            // A hash set gives constant-time lookups when each model boundary is tested below, and
            // ids with no matching boundary are simply ignored.
            var boundaryIds = creationData.OfType<ParcelBoundaryDeletionData>()
                .SelectMany(x => x.BoundaryIds)
                .Distinct()
                .ToHashSet();

            var boundariesToRemove = model.ParcelBoundaries
                .Where(x => boundaryIds.Contains(x.Id))
                .ToList();

            model.ParcelBoundaries.RemoveAll(x => boundariesToRemove.Contains(x));

            _logger.LogInformation("Removed {Count} parcel boundaries", boundariesToRemove.Count);
            // Unlike the building, transit and zone removal steps, boundaries are matched and
            // reported by their own Id rather than by the ids from GetGeometryIds.
            return new StepResult(new List<Guid>(), boundariesToRemove.Select(x => x.Id).ToList());
        }
    }
}
