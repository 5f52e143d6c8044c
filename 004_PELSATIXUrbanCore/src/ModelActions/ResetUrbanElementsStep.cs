/*
 * Clears the urban model in one step. It reports the geometry IDs of its urban elements and
 * transit surfaces as removed and no IDs as added.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using PELSATIX.Urban.Core.ModelActions.EditData;

namespace PELSATIX.Urban.Core.ModelActions;

public class ResetUrbanElementsStep : IUrbanModelStep
{
    private readonly ILogger _logger;

    public ResetUrbanElementsStep(ILoggerFactory? _loggerFactory = null)
    {
        _logger = (_loggerFactory ?? NullLoggerFactory.Instance).CreateLogger<ResetUrbanElementsStep>();
    }

    public StepResult Run(UrbanModel model, List<IModelEditData> creationData)
    {
        // ToList runs the query before Reset, because a deferred query would only enumerate the
        // model after it had been reset.
        var oldIds = model.GetUrbanElements()
            .SelectMany(e => e.GetGeometryIds())
            .Concat(model.TransitSurfaces.Select(ts => ts.Surface.Id))
            .ToList();

        model.Reset();

        _logger.LogInformation("Reset urban model — removed {Count} geometry objects", oldIds.Count);
        return new StepResult(new List<Guid>(), oldIds);
    }
}
