namespace PELSATIX.Urban.Core.ModelActions.EditData;

/// <summary>
/// Marker for the data a step reads.
/// </summary>
public interface IModelEditData
{
}
