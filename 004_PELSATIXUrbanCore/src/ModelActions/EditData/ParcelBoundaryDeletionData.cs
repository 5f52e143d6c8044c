namespace PELSATIX.Urban.Core.ModelActions.EditData;

/// <summary>
/// Represents edit data for parcel boundary deletion containing boundary IDs which need to be deleted.
/// </summary>
public record ParcelBoundaryDeletionData(List<Guid> BoundaryIds) : IModelEditData ;
