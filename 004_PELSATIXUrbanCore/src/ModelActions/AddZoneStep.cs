/*
 * Converts the batch's ZoneData into zones, checks every name against the model's zones and the
 * rest of the batch, and only then adds them, returning their geometry ids as added.
 */
using PELSATIX.Urban.Core.Models.UrbanElements;
using Microsoft.Extensions.Logging;
using PELSATIX.Urban.Core.ModelActions.EditData;

namespace PELSATIX.Urban.Core.ModelActions
{
    public class AddZoneStep : IUrbanModelStep
    {
        readonly ILogger _logger;
        public AddZoneStep(ILoggerFactory? _loggerFactory = null)
        {
            _logger = (_loggerFactory ?? Microsoft.Extensions.Logging.Abstractions.NullLoggerFactory.Instance).CreateLogger<AddZoneStep>();
        }

        public StepResult Run(UrbanModel model, List<IModelEditData> creationData)
        {
            var zones = creationData
                .OfType<ZoneData>()
                .Select(x => x.ToZone())
                .ToList();

            // Reject duplicate names before any mutation so the model isn't half-updated if a
            // duplicate is present later in the batch.
            var existingNames = model.Zones.Select(x => x.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
            foreach (var zone in zones)
            {
                // The set starts with the existing names and gains each new one, comparing
                // case-insensitively: with an existing "Residential", a new "residential" throws,
                // as does a second "Park" within the same batch.
                if (!existingNames.Add(zone.Name))
                    throw new ArgumentException($"A zone named '{zone.Name}' already exists.");
            }

            foreach (var zone in zones)
                model.AddZone(zone);

            _logger.LogInformation("Added {Count} zones", zones.Count);
            return new StepResult(zones.SelectMany(x => x.GetGeometryIds()).ToList(), new());
        }
    }
}
