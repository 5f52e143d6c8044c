namespace PELSATIX.Urban.Core.ModelActions.EditData;

using Models.GeometryElements;
using Models.UrbanElements;

/// <summary>
/// Represents data for edits related to building mass and its associated floor plates.
/// </summary>
public record BuildingMassAndFloorsData(BrepElement Envelope, IReadOnlyList<FloorPlate> AssociatedPlates) : IModelEditData ;
