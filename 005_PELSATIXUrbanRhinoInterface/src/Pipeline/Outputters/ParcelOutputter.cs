/*
 * Adds each parcel to the Rhino document as a brep on a layer for its use. The file also holds the
 * shared helper used by the outputters. MakeLayerDrivenAttributes makes sure a layer exists, sets
 * that layer's color, and returns attributes that point only at the layer. The OutputGeometry
 * overloads add duplicated or converted geometry and write the returned Rhino object ID back onto
 * the model geometry, which links model elements to document objects.
 */
using PELSATIX.Urban.Core;
using PELSATIX.Urban.Core.Models.UrbanElements;
using PELSATIX.Urban.Core.Utils;
using PELSATIX.Urban.RhinoInterface.Extensions;
using PELSATIX.Urban.RhinoInterface.Utils;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using System.Drawing;

namespace PELSATIX.Urban.RhinoInterface.Pipeline.Outputters
{
	public class ParcelOutputter : IUrbanModelRhinoOutputter
	{
		private readonly ILogger _logger;

		public ParcelOutputter(ILoggerFactory? _loggerFactory = null)
		{
			_logger = (_loggerFactory ?? NullLoggerFactory.Instance).CreateLogger<ParcelOutputter>();
		}

		public ParcelOutputter() : this(null)
		{
		}

		public void Run(UrbanModel model, RhinoDoc doc, List<IUrbanElement> elements)
		{
			var parcels = elements.OfType<Parcel>().ToList();
			foreach (var parcel in parcels)
			{
				// Passing true makes the parcel outline a filled brep instead of a curve.
				RhinoOutputHelper.OutputGeometry(
					doc,
					parcel.Outline,
					RhinoOutputHelper.MakeLayerDrivenAttributes(doc, LayerConstants.ParcelLayer(parcel.Use), parcel.Use.Color),
					true);
			}
			_logger.LogInformation("Output {Count} parcels to Rhino", parcels.Count);
		}
	}

	internal static class RhinoOutputHelper
	{
		/// <summary>
		/// Sets the layer color on every call, so a color passed later for the same path replaces
		/// an earlier one. Only LayerIndex is set on the returned attributes, and all other
		/// attributes keep their defaults.
		/// </summary>
		internal static ObjectAttributes MakeLayerDrivenAttributes(RhinoDoc doc, string layerPath, Color layerColor)
		{

			var layer = doc.Layers.EnsureLayerExists(layerPath);
			layer.Color = layerColor;

			return new ObjectAttributes()
			{
				LayerIndex = layer.Index,
			};
		}

		/// <summary>
		/// Has no asBrep flag: a Curve2D is always added as a duplicated curve.
		/// </summary>
		internal static void OutputGeometry(
			RhinoDoc doc,
			Core.Models.GeometryElements.Curve2D geometry,
			ObjectAttributes attributes)
		{
			var curve = geometry.Geometry.Duplicate() as Curve;
			geometry.Id = doc.Objects.AddCurve(curve, attributes);
		}

		internal static void OutputGeometry(
			RhinoDoc doc,
			Core.Models.GeometryElements.PolyCurve2D geometry,
			ObjectAttributes attributes,
			bool asBrep)
		{
			if (asBrep)
			{
				var brep = geometry.ToBrep();
				geometry.Id = doc.Objects.AddBrep(brep, attributes);
			}
			else
			{
				var curve = geometry.Geometry.Duplicate() as Curve;
				geometry.Id = doc.Objects.AddCurve(curve, attributes);
			}
		}

		/// <summary>
		/// With asBrep false, the outline and each hole are added as separate curves, and each one
		/// gets its own Id. The profile's own Id is left unchanged on that path.
		/// </summary>
		internal static void OutputGeometry(
			RhinoDoc doc,
			Core.Models.GeometryElements.Profile2D geometry,
			ObjectAttributes attributes,
			bool asBrep)
		{
			if (asBrep)
			{
				var brep = geometry.Geometry.Duplicate() as Brep;
				geometry.Id = doc.Objects.AddBrep(brep, attributes);
			}
			else
			{
				// The explicit false selects the four-argument overload for the outline and for
				// each hole.
				OutputGeometry(doc, geometry.Outline, attributes, false);
				foreach (var hole in geometry.Holes)
				{
					OutputGeometry(doc, hole, attributes, false);
				}
			}
		}

		internal static void OutputGeometry(
			RhinoDoc doc,
			Core.Models.GeometryElements.Polygon2D geometry,
			ObjectAttributes attributes,
			bool asBrep)
		{
			if (asBrep)
			{
				var brep = geometry.ToBrep();
				geometry.Id = doc.Objects.AddBrep(brep, attributes);
			}
			else
			{
				var curve = geometry.Geometry.Duplicate() as Curve;
				geometry.Id = doc.Objects.AddCurve(curve, attributes);
			}
		}
	}
}
