namespace PELSATIX.Urban.Core.ModelActions.EditData;

using Models;
using Models.GeometryElements;

/// <summary>
/// Represents edit data for a building-mass
/// </summary>
public record BuildingMassData(BrepElement Envelope, double FloorHeight, Use Use) : IModelEditData ;
