/*
 * Converts each ParcelBoundaryData in the batch into a parcel boundary, adds them to the model one
 * by one, logs the count and reports their geometry ids as added. Other data kinds are ignored,
 * and an empty batch adds nothing and returns an empty result.
 */
using PELSATIX.Urban.Core.Models.UrbanElements;
using Microsoft.Extensions.Logging;
using PELSATIX.Urban.Core.ModelActions.EditData;

namespace PELSATIX.Urban.Core.ModelActions
{
    public class AddParcelBoundaryStep : IUrbanModelStep
    {
        readonly ILogger _logger;
        public AddParcelBoundaryStep(ILoggerFactory? _loggerFactory = null)
        {
            _logger = (_loggerFactory ?? Microsoft.Extensions.Logging.Abstractions.NullLoggerFactory.Instance).CreateLogger<AddParcelBoundaryStep>();
        }

        public StepResult Run(UrbanModel model, List<IModelEditData> creationData)
        {
            var parcelBoundaries = creationData
                .OfType<ParcelBoundaryData>()
                .Select(x => x.ToParcelBoundary())
                .ToList();

            foreach (var boundary in parcelBoundaries)
                model.AddParcelBoundary(boundary);

            _logger.LogInformation("Added {Count} parcel boundaries", parcelBoundaries.Count);
            return new StepResult(parcelBoundaries.SelectMany(x => x.GetGeometryIds()).ToList(), new());
        }
    }
}
