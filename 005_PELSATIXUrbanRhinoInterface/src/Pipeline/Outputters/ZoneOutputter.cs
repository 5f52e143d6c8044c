/*
 * Adds each zone in the element list to the Rhino document as a boundary curve. Each zone gets a
 * layer named for it, and every zone layer is given the same default zone color.
 */
using PELSATIX.Urban.Core;
using PELSATIX.Urban.Core.Models.UrbanElements;
using PELSATIX.Urban.Core.Utils;
using PELSATIX.Urban.RhinoInterface.Utils;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Rhino;

namespace PELSATIX.Urban.RhinoInterface.Pipeline.Outputters
{
	public class ZoneOutputter : IUrbanModelRhinoOutputter
	{
		private readonly ILogger _logger;

		public ZoneOutputter(ILoggerFactory? _loggerFactory = null)
		{
			_logger = (_loggerFactory ?? NullLoggerFactory.Instance).CreateLogger<ZoneOutputter>();
		}

		public void Run(UrbanModel model, RhinoDoc doc, List<IUrbanElement> elements)
		{
			var zones = elements.OfType<Zone>().ToList();
			foreach (var zone in zones)
			{
				// Passing false adds the boundary as a curve, not a brep. Its Id is set to the new
				// Rhino object ID.
				RhinoOutputHelper.OutputGeometry(
					doc,
					zone.Boundary,
					RhinoOutputHelper.MakeLayerDrivenAttributes(doc, LayerConstants.ZoneLayer(zone.Name), ColorUtils.DefaultZoneColor),
					false);
			}
			_logger.LogInformation("Output {Count} zones to Rhino", zones.Count);
		}
	}
}
