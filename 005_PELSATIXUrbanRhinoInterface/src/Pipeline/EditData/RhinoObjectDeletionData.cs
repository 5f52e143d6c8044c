using PELSATIX.Urban.Core.ModelActions.EditData;
using Rhino;
using Rhino.Geometry;

namespace PELSATIX.Urban.RhinoInterface.Pipeline.EditData
{
	/// <summary>
	/// Rhino-specific deletion record containing the geometry GUID of the object being deleted.
	/// </summary>
	public record RhinoObjectDeletionData(Guid Id) : IModelEditData;
}
