using PELSATIX.Urban.Core.ModelActions.EditData;

namespace PELSATIX.Urban.RhinoInterface.Pipeline.EditData
{
	/// <summary>
	/// Rhino-specific preservation record containing the geometry GUID of an object whose
	/// rewrite operation should be skipped during a diff run.
	/// </summary>
	public record RhinoObjectPreservationData(Guid Id) : IModelEditData;
}
