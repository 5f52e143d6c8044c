/*
 * Edit payload holding nothing but a list of centerline Guids.
 */
namespace PELSATIX.Urban.Core.ModelActions.EditData;

public record TransitDeletionData(List<Guid> CenterlineIds) : IModelEditData;
