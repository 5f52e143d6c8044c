/*
 * Rebuilds the model's transit surfaces from scratch by grouping transits by type. It merges each
 * group's outline breps with a planar union on the model plane. Each resulting brep that
 * Profile2D.Create accepts becomes a surface tagged with that type. The step reports the previous
 * surface IDs as removed and the new ones as added, and it never reads creationData.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Rhino.Geometry;
using PELSATIX.Urban.Core.ModelActions.EditData;
using PELSATIX.Urban.Core.Models.GeometryElements;

namespace PELSATIX.Urban.Core.ModelActions;

public class TransitSurfaceUnioner : IUrbanModelStep
{
    private readonly double tolerance;
    private readonly ILogger _logger;

    public TransitSurfaceUnioner(double _tolerance = 0.001, ILoggerFactory? loggerFactory = null)
    {
        tolerance = _tolerance;
        _logger = (loggerFactory ?? NullLoggerFactory.Instance).CreateLogger<TransitSurfaceUnioner>();
    }

    public StepResult Run(UrbanModel model, List<IModelEditData> creationData)
    {
        // Old IDs are captured before Clear, so every previous surface is reported removed even
        // when no replacement is made.
        var oldIds = model.TransitSurfaces.Select(x => x.Surface.Id).ToList();

        model.TransitSurfaces.Clear();
        var newGeometryIds = new List<Guid>();

        foreach (var group in model.Transits.GroupBy(t => t.TransitType).ToList())
        {
            var breps = group.Select(t => t.Outline.Geometry).ToList();
            if (breps.Count == 0)
                continue;

            // A null or empty union skips the whole type, leaving its transits with no surface.
            var unionized = Brep.CreatePlanarUnion(breps, model.Plane, tolerance);
            if (unionized == null || unionized.Length == 0)
                continue;

            foreach (var b in unionized)
            {
                var surface = Profile2D.Create(b);
                if (surface is not null)
                {
                    model.TransitSurfaces.Add((surface, group.Key));
                    newGeometryIds.Add(surface.Id);
                }
            }
        }

        _logger.LogInformation("Unioned transit surfaces for {Count} types", model.TransitSurfaces.Count);
        return new StepResult(newGeometryIds, oldIds);
    }
}
