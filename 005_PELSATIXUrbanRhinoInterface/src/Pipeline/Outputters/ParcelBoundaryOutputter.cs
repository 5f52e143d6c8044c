/*
 * Adds each parcel boundary from the element list to the Rhino document as a curve on the parcel
 * boundary layer, colored dark violet. The helper stores the new object ID on the boundary curve.
 */
using PELSATIX.Urban.Core;
using PELSATIX.Urban.Core.Models.UrbanElements;
using PELSATIX.Urban.RhinoInterface.Utils;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Rhino;
using System.Drawing;

namespace PELSATIX.Urban.RhinoInterface.Pipeline.Outputters
{
	public class ParcelBoundaryOutputter : IUrbanModelRhinoOutputter
	{
		private readonly ILogger _logger;

		public ParcelBoundaryOutputter(ILoggerFactory? _loggerFactory = null)
		{
			_logger = (_loggerFactory ?? NullLoggerFactory.Instance).CreateLogger<ParcelBoundaryOutputter>();
		}

		public void Run(UrbanModel model, RhinoDoc doc, List<IUrbanElement> elements)
		{
			var boundaries = elements.OfType<ParcelBoundary>().ToList();
			foreach (var boundary in boundaries)
			{
				// The Curve2D overload is used here, so each boundary is added as a duplicated
				// curve, and its Id is set to the returned Rhino object ID.
				RhinoOutputHelper.OutputGeometry(
					doc,
					boundary.Curve,
					RhinoOutputHelper.MakeLayerDrivenAttributes(doc, LayerConstants.ParcelBoundary, Color.DarkViolet));
			}
			// The count includes every boundary found, whether or not Rhino accepted its curve.
			_logger.LogInformation("Output {Count} parcel boundaries to Rhino", boundaries.Count);
		}
	}
}
