/*
 * Immutable edit record pairing an existing boundary's Guid with its replacement curve.
 */
using Rhino.Geometry;

namespace PELSATIX.Urban.Core.ModelActions.EditData;

public record ZoneUpdateData(Guid OldBoundaryId, Curve NewBoundary) : IModelEditData;
