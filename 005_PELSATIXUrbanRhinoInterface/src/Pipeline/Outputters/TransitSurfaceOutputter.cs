using PELSATIX.Urban.Core;
using PELSATIX.Urban.Core.Enums;
using PELSATIX.Urban.Core.Models.GeometryElements;
using PELSATIX.Urban.Core.Models.UrbanElements;
using PELSATIX.Urban.Core.Utils;
using PELSATIX.Urban.RhinoInterface.Utils;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Rhino;
using Rhino.DocObjects;

namespace PELSATIX.Urban.RhinoInterface.Pipeline.Outputters
{
	/// <summary>
	/// Outputs each transit surface profile of the model to Rhino as a brep on a per-transit-type layer.
	/// </summary>
	public class TransitSurfaceOutputter : IUrbanModelRhinoOutputter
	{
		private readonly ILogger _logger;

		public TransitSurfaceOutputter(ILoggerFactory? _loggerFactory = null)
		{
			_logger = (_loggerFactory ?? NullLoggerFactory.Instance).CreateLogger<TransitSurfaceOutputter>();
		}

		public void Run(UrbanModel model, RhinoDoc doc, List<IUrbanElement> elements)
		{
			// Surfaces come from the model, not from the elements list; those still in the
			// document are not output again.
			foreach (var (profile, transitType) in model.TransitSurfaces)
			{
				if (doc.Objects.FindId(profile.Id) != null) continue;
				RhinoOutputHelper.OutputGeometry(
					doc,
					profile,
					RhinoOutputHelper.MakeLayerDrivenAttributes(
						doc,
						LayerConstants.TransitSurface(transitType),
						ColorUtils.GetTransitTypeColor(transitType)),
					asBrep: true);
			}
			_logger.LogInformation("Output {Count} transit surfaces to Rhino", model.TransitSurfaces.Count);
		}
	}
}
