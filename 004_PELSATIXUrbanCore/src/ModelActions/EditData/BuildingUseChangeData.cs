namespace PELSATIX.Urban.Core.ModelActions.EditData;

using Models;

/// <summary>
/// Represents a record for managing building use change data.
/// </summary>
public record BuildingUseChangeData(List<Guid> GeometryIds, Use NewUse) : IModelEditData ;
