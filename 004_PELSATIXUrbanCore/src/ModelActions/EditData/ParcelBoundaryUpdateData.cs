/*
 * Edit payload pairing an existing boundary Guid with a replacement Curve2D.
 */
using PELSATIX.Urban.Core.Models.GeometryElements;

namespace PELSATIX.Urban.Core.ModelActions.EditData;

public record ParcelBoundaryUpdateData(Guid OldBoundaryId, Curve2D NewBoundary) : IModelEditData;
