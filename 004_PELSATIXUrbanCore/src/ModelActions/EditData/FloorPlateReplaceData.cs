namespace PELSATIX.Urban.Core.ModelActions.EditData;

using Models.UrbanElements;

/// <summary>
/// Represents data for replacing a floor plate with a new z-coordinate
/// </summary>
public record FloorPlateReplaceData(FloorPlate OldPlate, double NewZ) : IModelEditData;
