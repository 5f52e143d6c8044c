/*
 * Edit payload holding nothing but a list of geometry Guids.
 */
namespace PELSATIX.Urban.Core.ModelActions.EditData;

public record ZoneDeletionData(List<Guid> GeometryIds) : IModelEditData;
