using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using PELSATIX.Urban.Core.ModelActions.EditData;

namespace PELSATIX.Urban.Core.ModelActions;

/// <summary>
/// Restores a transit that was rejected during a ChangeCenterlineCommand flow.
/// Sent by the Grasshopper ChangeCenterlineCommand.SpecifyInputs when the user
/// cancels editing. Removes whatever replacement geometry the most recent
/// ChangeCenterlineCommand added and puts the rejected object ID back in place,
/// so the model is consistent with the Rhino document.
/// </summary>
public class RestoreTransitStep : IUrbanModelStep
{
    private readonly ILogger _logger;

    public RestoreTransitStep(ILoggerFactory? _loggerFactory = null)
    {
        _logger = (_loggerFactory ?? NullLoggerFactory.Instance).CreateLogger<RestoreTransitStep>();
    }

    public StepResult Run(UrbanModel model, List<IModelEditData> creationData)
    {
        // First throws when no TransitRestoreData is present, so this step must only be run with
        // one.
        var data = creationData.OfType<TransitRestoreData>().First();

        var transit = model.Transits.FirstOrDefault(x => x.Centerline.Id == data.CenterlineId);
        // Transits are matched by centerline id only; the rejected object id is not used for
        // lookup.
        if (transit == null)
        {
            // The centerline may have been fully deleted (e.g. centerline + surface delete
            // in one gesture). There is nothing to restore — send empty lists.
            return new StepResult(new List<Guid>(), new List<Guid>());
        }

        _logger.LogInformation("Restoring transit {Id} after a rejected centerline replacement", data.CenterlineId);

        // The curve here is freshly (de)serialized and not an instance of the
        // original rejected Curve object, so a per-instance mapping would never
        // match anything in the Rhino document. We remove whatever geometry
        // belongs to this transit (which is the replacement the ChangeCenterlineCommand
        // just added) and tell the GH side to put the original back with its real ID.
        List<Guid> newGeometryIds = transit.GetGeometryIds();
        // The rejected id is reported as old so the caller puts that object back, while the
        // transit's current geometry is reported as new.
        List<Guid> oldGeometryIds = [data.RejectedRhinoObjectId];

        return new StepResult(newGeometryIds, oldGeometryIds);
    }
}
