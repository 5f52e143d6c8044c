/*
 * Edit payload pairing a list of geometry Guids with one Use.
 */
using PELSATIX.Urban.Core.Models;

namespace PELSATIX.Urban.Core.ModelActions.EditData;

public record ParcelUseChangeData(List<Guid> GeometryIds, Use NewUse) : IModelEditData;
