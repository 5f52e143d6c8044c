/*
 * Pairs an existing zone boundary ID with a replacement curve and returns them as one
 * ZoneUpdateData edit.
 */
using PELSATIX.Urban.Core.ModelActions.EditData;
using Rhino;
using Rhino.Geometry;

namespace PELSATIX.Urban.RhinoInterface.Pipeline.RhinoDataGatherSteps
{
	/// <summary>
	/// Gathers zone update data from Rhino geometry.
	/// </summary>
	public class ZoneUpdateGatherStep : IRhinoDataGatherStep
	{
		private readonly Guid OldBoundaryId;
		private readonly Curve NewBoundary;

		public ZoneUpdateGatherStep(Guid oldBoundaryId, Curve newBoundary)
		{
			OldBoundaryId = oldBoundaryId;
			NewBoundary = newBoundary;
		}

		/// <summary>
		/// Ignores the document. It passes on the stored curve reference as given, without copying
		/// it.
		/// </summary>
		public List<IModelEditData> Run(RhinoDoc doc)
		{
			return
			[
				new ZoneUpdateData(OldBoundaryId, NewBoundary),
			];
		}
	}
}
