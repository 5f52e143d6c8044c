/*
 * Sets a new use on every parcel whose outline id is among the requested ids, taking only the
 * first ParcelUseChangeData in the batch. Requested ids that match no parcel are ignored.
 */
using PELSATIX.Urban.Core.Models;
using Microsoft.Extensions.Logging;
using PELSATIX.Urban.Core.ModelActions.EditData;

namespace PELSATIX.Urban.Core.ModelActions
{

    public class ChangeParcelUseStep : IUrbanModelStep
    {
        readonly ILogger _logger;
        public ChangeParcelUseStep(ILoggerFactory? _loggerFactory = null)
        {
            _logger = (_loggerFactory ?? Microsoft.Extensions.Logging.Abstractions.NullLoggerFactory.Instance).CreateLogger<ChangeParcelUseStep>();
        }

        public StepResult Run(UrbanModel model, List<IModelEditData> creationData)
        {
            // First throws InvalidOperationException when the batch has no ParcelUseChangeData.
            var dataEntity = creationData.OfType<ParcelUseChangeData>().First();

            var ids = dataEntity.GeometryIds;
            var newUse = dataEntity.NewUse;

            List<Guid> repeats = [];
            List<Guid> processedIds = [];
            foreach (var parcel in model.Parcels)
            {
                if (ids.Contains(parcel.Outline.Id))
                {
                    repeats.Add(parcel.Outline.Id);
                    parcel.SetUse(newUse);
                    processedIds.Add(parcel.Outline.Id);
                }
            }

            _logger.LogInformation("Changed use of {Count} parcels to {Use}", processedIds.Count, newUse.Name);
            // Both lists hold the same outline ids, so each changed parcel is reported as both
            // added and deleted.
            return new StepResult(processedIds, repeats);
        }
    }
}
