/*
 * Holds a use edit (edit type, name, color and ID) given to the constructor and hands it on as a
 * single UseModificationData.
 */
using PELSATIX.Urban.Core.Enums;
using PELSATIX.Urban.Core.ModelActions.EditData;
using Rhino;
using System.Drawing;

namespace PELSATIX.Urban.RhinoInterface.Pipeline.RhinoDataGatherSteps
{
	/// <summary>
	/// Gathers use modification data from Rhino, producing a UseModificationData edit.
	/// </summary>
	public class UseModificationGatherStep : IRhinoDataGatherStep
	{
		private readonly UseEditType EditType;
		private readonly string Name;
		private readonly Color Color;
		private readonly Guid Id;

		public UseModificationGatherStep(UseEditType editType, string name, Color color, Guid id)
		{
			EditType = editType;
			Name = name;
			Color = color;
			Id = id;
		}

		/// <summary>
		/// Ignores the document. Each call builds a new one-item list from the stored constructor
		/// values.
		/// </summary>
		public List<IModelEditData> Run(RhinoDoc doc)
		{
			return
			[
				new UseModificationData(EditType, Name, Color, Id),
			];
		}
	}
}
