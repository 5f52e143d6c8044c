using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using PELSATIX.Urban.Core.ModelActions.EditData;
using PELSATIX.Urban.Core.Models;
using PELSATIX.Urban.Core.Models.UrbanElements;

namespace PELSATIX.Urban.Core.ModelActions;

public class UpdateBuildingStep : IUrbanModelStep
{
    private readonly ILogger _logger;

    public UpdateBuildingStep(ILoggerFactory? _loggerFactory = null)
    {
        _logger = (_loggerFactory ?? NullLoggerFactory.Instance).CreateLogger<UpdateBuildingStep>();
    }

    public StepResult Run(UrbanModel model, List<IModelEditData> creationData)
    {
        var newIds = new List<Guid>();
        var oldIds = new List<Guid>();
        int count = 0;

        foreach (var data in creationData.OfType<BuildingUpdateData>())
        {
            // Edits whose old envelope is no longer in the model are skipped without error.
            var building = model.Buildings.FirstOrDefault(b => b.Envelope.Id == data.OldEnvelopeId);
            if (building == null)
                continue;

            oldIds.AddRange(building.GetGeometryIds());
            model.Buildings.Remove(building);

            // The first old use seeds the new building; with no old uses every plate gets a new
            // "Public" use.
            var use = data.OldPlateUses.Count > 0 ? data.OldPlateUses[0] : DefaultUses.Create("Public");
            var newBuilding = new Building(data.NewEnvelope, data.TypicalFloorHeight, use);
            MapUsesByZ(newBuilding.FloorPlates, data.OldPlateUses);
            model.AddBuilding(newBuilding);

            newIds.AddRange(newBuilding.GetGeometryIds());
            count++;
        }

        _logger.LogInformation("Updated {Count} buildings", count);
        return new StepResult(newIds, oldIds);
    }

    /// <summary>
    /// Maps each new floor plate to an existing use by its Z height so that
    /// unchanged floors keep their assigned uses across envelope updates.
    /// </summary>
    private static void MapUsesByZ(IReadOnlyList<FloorPlate> newPlates, List<Use> oldUses)
    {
        if (oldUses.Count == 0) return;

        // Get new plates sorted by Z ascending
        var sortedNewPlates = newPlates
            .Select((p, i) => (Plate: p, Index: i))
            .OrderBy(x => x.Plate.Z())
            .ToList();

        // Match uses by their list index rather than brep Z, because typed uses
        // (Retail, Office, Residential, etc.) share the same NearBrep mesh and
        // all have Z=0, making Z-based sorting non-deterministic.
        var sortedUses = oldUses
            .Select((u, i) => (Use: u, Index: i))
            .OrderBy(x => x.Index)
            .ToList();

        for (int i = 0; i < sortedNewPlates.Count; i++)
        {
            // Scale proportionally: when floor count changes, stretch uses across all floors
            int usePos = (int)Math.Round((double)i * (sortedUses.Count - 1) / Math.Max(sortedNewPlates.Count - 1, 1));
            sortedNewPlates[i].Plate.SetUse(sortedUses[usePos].Use);
        }
    }
}
