using PELSATIX.Urban.Core.ModelActions.EditData;
using PELSATIX.Urban.RhinoInterface.Pipeline.EditData;
using Rhino;
using Rhino.Geometry;

namespace PELSATIX.Urban.RhinoInterface.Pipeline.RhinoDataGatherSteps
{
	/// <summary>
	/// Gathers transit update data from Rhino geometry, producing both a TransitUpdateData and
	/// a RhinoObjectDeletionData for the new transit centerline.
	/// </summary>
	public class TransitUpdateGatherStep : IRhinoDataGatherStep
	{
		private readonly Guid OldTransitCenterlineId;
		private readonly Guid NewTransitCenterlineId;
		private readonly Curve NewTransitCenterline;

		public TransitUpdateGatherStep(Guid oldCenterlineId, Guid newCenterlineId, Curve newCenterline)
		{
			OldTransitCenterlineId = oldCenterlineId;
			NewTransitCenterlineId = newCenterlineId;
			NewTransitCenterline = newCenterline;
		}

		public List<IModelEditData> Run(RhinoDoc doc)
		{
			// The new centerline is passed as geometry for the update, and its own document object
			// is queued for deletion so only the model's redraw of it remains.
			return
			[
				new TransitUpdateData(OldTransitCenterlineId, NewTransitCenterline),
				new RhinoObjectDeletionData(NewTransitCenterlineId)
			];
		}
	}
}
