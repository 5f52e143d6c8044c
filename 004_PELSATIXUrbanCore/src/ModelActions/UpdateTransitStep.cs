using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using PELSATIX.Urban.Core.ModelActions.EditData;
using PELSATIX.Urban.Core.Models.GeometryElements;
using PELSATIX.Urban.Core.Models.UrbanElements;

namespace PELSATIX.Urban.Core.ModelActions;

public class UpdateTransitStep : IUrbanModelStep
{
    private readonly ILogger _logger;

    public UpdateTransitStep(ILoggerFactory? _loggerFactory = null)
    {
        _logger = (_loggerFactory ?? NullLoggerFactory.Instance).CreateLogger<UpdateTransitStep>();
    }

    public StepResult Run(UrbanModel model, List<IModelEditData> creationData)
    {
        // First throws when no TransitUpdateData is present.
        var data = creationData.OfType<TransitUpdateData>().First();

        var transit = model.Transits.FirstOrDefault(
            t => t.GetGeometryIds().Contains(data.OldCenterlineId));

        if (transit == null)
            return new StepResult(new List<Guid>(), new List<Guid>());

        // Use the full transit geometry ID list as the old IDs so all child
        // geometry (centerline, outline, surface) is removed from the document.
        // Generate a new placeholder ID to pair with the removed list; this stops
        // the GoalManager from treating the geometry as "missing" and generating
        // a spurious TransitSurfaceUnionCommand.
        var oldIds = transit.GetGeometryIds();

        model.Transits.Remove(transit);
        var placeholderId = Guid.NewGuid();
        // Width and type carry over from the old transit; only the centerline changes.
        var newTransit = new Transit(new Curve2D(data.NewCenterline, placeholderId), transit.Width, transit.TransitType);
        model.Transits.Add(newTransit);

        _logger.LogInformation("Updated transit {Id}", data.OldCenterlineId);
        // New ids come from the rebuilt transit, so they include the fresh placeholder centerline
        // id.
        return new StepResult(newTransit.GetGeometryIds(), oldIds);
    }
}
