/*
 * Converts every TransitData in the batch and hands the whole list to the model in a single
 * AddTransit call, then reports the transit geometry ids as added with nothing deleted.
 */
using PELSATIX.Urban.Core.Models.UrbanElements;
using Microsoft.Extensions.Logging;
using PELSATIX.Urban.Core.ModelActions.EditData;

namespace PELSATIX.Urban.Core.ModelActions
{
    public class AddTransitStep : IUrbanModelStep
    {
        readonly ILogger _logger;
        public AddTransitStep(ILoggerFactory? _loggerFactory = null)
        {
            _logger = (_loggerFactory ?? Microsoft.Extensions.Logging.Abstractions.NullLoggerFactory.Instance).CreateLogger<AddTransitStep>();
        }

        public StepResult Run(UrbanModel model, List<IModelEditData> creationData)
        {
            var transits = creationData
                .OfType<TransitData>()
                .Select(x => x.ToTransit())
                .ToList();

            // The list is passed even when the batch held no TransitData.
            model.AddTransit(transits);
            _logger.LogInformation("Added {Count} transits", transits.Count);
            return new StepResult(transits.SelectMany(x => x.GetGeometryIds()).ToList(), new());
        }
    }

}
