/*
 * Adds each building in the element list to the Rhino document. Its envelope becomes a brep on one
 * envelope layer, and each floor plate outline becomes a curve on a layer chosen by that plate's
 * use. The object ID returned by each add is written back onto the model geometry, so later steps
 * can find these Rhino objects by ID.
 */
using PELSATIX.Urban.Core;
using PELSATIX.Urban.Core.Models.UrbanElements;
using PELSATIX.Urban.Core.Utils;
using PELSATIX.Urban.RhinoInterface.Utils;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace PELSATIX.Urban.RhinoInterface.Pipeline.Outputters
{
	public class BuildingOutputter : IUrbanModelRhinoOutputter
	{
		private readonly ILogger _logger;

		public BuildingOutputter(ILoggerFactory? _loggerFactory = null)
		{
			_logger = (_loggerFactory ?? NullLoggerFactory.Instance).CreateLogger<BuildingOutputter>();
		}

		public BuildingOutputter() : this(null)
		{
		}

		public void Run(UrbanModel model, RhinoDoc doc, List<IUrbanElement> elements)
		{
			var buildings = elements.OfType<Building>().ToList();
			// Built once before the loop, so every envelope shares these attributes and the single
			// envelope layer.
			var envelopeAttributes = RhinoOutputHelper.MakeLayerDrivenAttributes(doc, LayerConstants.BuildingEnvelope, ColorUtils.BuildingEnvelopeColor);
			foreach (var building in buildings)
			{
				building.Envelope.Id = doc.Objects.AddBrep(building.Envelope.Geometry, envelopeAttributes);

				foreach (var fp in building.FloorPlates)
				{
					// Built for each plate: the layer path and its color both come from the
					// plate's use.
					var fpAttributes = RhinoOutputHelper.MakeLayerDrivenAttributes(doc, LayerConstants.BuildingFloorPlate(fp.Use), fp.Use.Color);
					fp.Outline.Id = doc.Objects.AddCurve(fp.Outline.Geometry, fpAttributes);
				}
			}
			// The count is of buildings only; floor plates are not counted.
			_logger.LogInformation("Output {Count} buildings to Rhino", buildings.Count);
		}
	}
}
