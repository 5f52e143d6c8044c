/*
 * Moves a floor plate of a building to a new elevation by slicing the building envelope with a
 * horizontal plane at that Z. The old plate is swapped for one built from the slice, keeping its
 * Use. Only the first FloorPlateReplaceData entry is read.
 */
using PELSATIX.Urban.Core.Models.GeometryElements;
using PELSATIX.Urban.Core.Models.UrbanElements;
using PELSATIX.Urban.Core.ModelActions.EditData;
using PELSATIX.Primitives.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace PELSATIX.Urban.Core.ModelActions
{
    /// <summary>
    /// Model action for replacing a floor plate with a new one at a different Z level.
    /// </summary>
    public class ReplaceFloorPlateStep : IUrbanModelStep
    {
        /// <summary>
        /// The same tolerance is used to compare plate elevations, for the envelope-plane
        /// intersection, and as the minimum length of an accepted outline curve.
        /// </summary>
        private const double Tolerance = 1e-5;
        private readonly ILogger _logger;

        public ReplaceFloorPlateStep(ILoggerFactory? _loggerFactory = null)
        {
            _logger = (_loggerFactory ?? NullLoggerFactory.Instance).CreateLogger<ReplaceFloorPlateStep>();
        }

        public StepResult Run(UrbanModel model, List<IModelEditData> creationData)
        {
            // First throws when the edit data holds no FloorPlateReplaceData.
            var replace = creationData.OfType<FloorPlateReplaceData>().First();
            var oldPlate = replace.OldPlate;
            var newZ = replace.NewZ;

            // Find the parent building via reverse reference
            var parentBuilding = oldPlate.Parent ?? throw new InvalidOperationException("Floor plate has no parent building.");

            // Duplicate prevention: check if a floor plate already exists at the target Z
            var existingAtZ = parentBuilding.FloorPlates.Any(p => !ReferenceEquals(p, oldPlate) && p.Z().AlmostEquals(newZ, Tolerance));
            // For example, moving a plate to Z=6.0 while another plate sits at 6.000004 (within
            // 1e-5) deletes the moved plate and adds nothing, so no level holds two plates.
            if (existingAtZ)
            {
                parentBuilding.FloorPlates.Remove(oldPlate);
                return new StepResult(new List<Guid>(), oldPlate.GetGeometryIds());
            }

            // Recompute floor plate outline at the new Z level
            var plane = new Plane(new Point3d(0, 0, newZ), Vector3d.ZAxis);
            // When the plane misses the envelope or the intersection fails, an empty result is
            // returned and the old plate stays in place.
            if (!Intersection.BrepPlane(parentBuilding.Envelope.Geometry, plane, Tolerance,
                    out Curve[]? intersectionCurves, out _) || intersectionCurves == null || intersectionCurves.Length == 0)
            {
                return new StepResult(new List<Guid>(), new List<Guid>());
            }

            // Only the first curve longer than the tolerance becomes the outline; any further
            // loops from the slice are dropped.
            var outlineCurve = intersectionCurves.FirstOrDefault(c => c.GetLength() > Tolerance);
            if (outlineCurve == null)
            {
                return new StepResult(new List<Guid>(), new List<Guid>());
            }

            var newPlate = new FloorPlate(new Polygon2D(outlineCurve), oldPlate.Use);
            newPlate.Parent = parentBuilding;

            var index = parentBuilding.FloorPlates.IndexOf(oldPlate);
            parentBuilding.FloorPlates[index] = newPlate;
            // The new plate first takes the old plate's slot, then the list is re-sorted by
            // ascending Z so its order follows elevation again.
            parentBuilding.FloorPlates.Sort((a, b) => a.Z().CompareTo(b.Z()));

            _logger.LogInformation("Replaced floor plate at Z={Z:F2}", newZ);

            return new StepResult(newPlate.GetGeometryIds(), oldPlate.GetGeometryIds());
        }
    }
}
