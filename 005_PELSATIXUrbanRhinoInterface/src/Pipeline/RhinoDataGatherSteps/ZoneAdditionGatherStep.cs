using PELSATIX.Urban.Core.ModelActions.EditData;
using Rhino;

namespace PELSATIX.Urban.RhinoInterface.Pipeline.RhinoDataGatherSteps
{
	/// <summary>
	/// Gathers zone addition data. Unlike most other gather steps, the zone data is
	/// provided upfront because the caller already has it.
	/// </summary>
	public class ZoneAdditionGatherStep : IRhinoDataGatherStep
	{
		private readonly List<ZoneData> ZoneData;

		public ZoneAdditionGatherStep(List<ZoneData> zoneData)
		{
			ZoneData = zoneData;
		}

		public List<IModelEditData> Run(RhinoDoc doc)
		{
			// Returns the caller's records unchanged; an empty list yields no edits.
			return ZoneData.Cast<IModelEditData>().ToList();
		}
	}
}
