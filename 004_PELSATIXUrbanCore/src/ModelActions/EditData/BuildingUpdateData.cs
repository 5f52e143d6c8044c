namespace PELSATIX.Urban.Core.ModelActions.EditData;

using Models;
using Rhino.Geometry;

/// <summary>
/// Represents data used when updating a building
/// </summary>
public record BuildingUpdateData(Guid OldEnvelopeId, Brep NewEnvelope, double TypicalFloorHeight, List<Use> OldPlateUses) : IModelEditData ;
