using PELSATIX.Urban.Core.ModelActions.EditData;
using Rhino;

namespace PELSATIX.Urban.RhinoInterface.Pipeline.RhinoDataGatherSteps
{
	/// <summary>
	/// Gathers zone deletion data by Rhino object ID.
	/// </summary>
	public class ZoneDeletionGatherStep : IRhinoDataGatherStep
	{
		private readonly List<Guid> GeometryIds;

		public ZoneDeletionGatherStep(List<Guid> geometryIds)
		{
			GeometryIds = geometryIds;
		}

		public List<IModelEditData> Run(RhinoDoc doc)
		{
			// All IDs go into a single deletion record, so an empty list still produces one
			// record.
			return
			[
				new ZoneDeletionData(GeometryIds),
			];
		}
	}
}
