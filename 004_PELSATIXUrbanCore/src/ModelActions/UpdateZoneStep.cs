/*
 * Swaps one zone for a zone with a new boundary polygon while keeping its name. It reports the new
 * boundary ID as added and the old boundary ID as removed.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using PELSATIX.Urban.Core.ModelActions.EditData;
using PELSATIX.Urban.Core.Models.GeometryElements;
using PELSATIX.Urban.Core.Models.UrbanElements;

namespace PELSATIX.Urban.Core.ModelActions;

public class UpdateZoneStep : IUrbanModelStep
{
    private readonly ILogger _logger;

    public UpdateZoneStep(ILoggerFactory? _loggerFactory = null)
    {
        _logger = (_loggerFactory ?? NullLoggerFactory.Instance).CreateLogger<UpdateZoneStep>();
    }

    public StepResult Run(UrbanModel model, List<IModelEditData> creationData)
    {
        // First throws when the edit list holds no ZoneUpdateData; a missing zone instead gives
        // empty lists.
        var data = creationData.OfType<ZoneUpdateData>().First();

        // The zone is matched by any of its geometry IDs, but only its Boundary.Id is reported
        // removed.
        var zone = model.Zones.FirstOrDefault(z => z.GetGeometryIds().Contains(data.OldBoundaryId));
        if (zone == null)
            return new StepResult(new List<Guid>(), new List<Guid>());

        var oldId = zone.Boundary.Id;
        model.Zones.Remove(zone);
        var newZone = new Zone(new Polygon2D(data.NewBoundary), zone.Name);
        model.Zones.Add(newZone);

        _logger.LogInformation("Updated zone {Id}", data.OldBoundaryId);
        return new StepResult(new List<Guid> { newZone.Boundary.Id }, new List<Guid> { oldId });
    }
}
