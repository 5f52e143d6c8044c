/*
 * Edit payload pairing a centerline Guid with a rejected Rhino object Guid.
 */
namespace PELSATIX.Urban.Core.ModelActions.EditData;

public record TransitRestoreData(Guid CenterlineId, Guid RejectedRhinoObjectId) : IModelEditData;
