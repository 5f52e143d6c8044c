using PELSATIX.Primitives.Extensions;
using PELSATIX.Urban.Core;
using PELSATIX.Urban.Core.Enums;
using PELSATIX.Urban.Core.Models.UrbanElements;
using PELSATIX.Urban.Core.Utils;
using PELSATIX.Urban.RhinoInterface.Utils;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Rhino;
using System.Drawing;

namespace PELSATIX.Urban.RhinoInterface.Pipeline.Outputters
{
	public class TransitOutputter : IUrbanModelRhinoOutputter
	{
		private readonly ILogger _logger;

		public TransitOutputter(ILoggerFactory? _loggerFactory = null)
		{
			_logger = (_loggerFactory ?? NullLoggerFactory.Instance).CreateLogger<TransitOutputter>();
		}

		/// <summary>
		/// Maps transit types to their HSL gradient: hue angle and saturation/lightness ranges,
		/// interpolated in HSL space via PELSATIX.Primitives.
		/// </summary>
		private static readonly Dictionary<TransitType, (int Hue, double SatStart, double SatEnd, double LiStart, double LiEnd)> ColorConfig = new()
		{
			// Sidewalk: pure desaturated grays.
			[TransitType.Sidewalk] = (0, 0.0, 0.0, 80, 95),
			[TransitType.Car] = (25, 55, 95, 20, 45),
			[TransitType.Bike] = (120, 40, 85, 20, 50),
			[TransitType.LocalStreet] = (43, 55, 95, 30, 60),
			[TransitType.ArterialStreet] = (219, 55, 95, 45, 75),
		};

		public void Run(UrbanModel model, RhinoDoc doc, List<IUrbanElement> elements)
		{
			var transits = elements.OfType<Transit>().ToList();

			// Normalize per transit type: lightness is relative to each type's own min/max width.
			SetTransitColors(transits);

			foreach (var transit in transits)
			{
				// A colour from SetTransitColors wins; types missing from ColorConfig keep any
				// earlier colour or fall back to the fixed type colour.
				var transitColor = transit.Color ?? ColorUtils.GetTransitTypeColor(transit.TransitType);
				// Outline and centerline layers are keyed by type and width, so transits of the
				// same type but different widths get separate layers and shades.
				RhinoOutputHelper.OutputGeometry(
					doc,
					transit.Outline,
					RhinoOutputHelper.MakeLayerDrivenAttributes(doc,
						LayerConstants.TransitOutline(transit.TransitType, transit.Width),
						transitColor),
					false);
				RhinoOutputHelper.OutputGeometry(
					doc,
					transit.Centerline,
					RhinoOutputHelper.MakeLayerDrivenAttributes(doc,
						LayerConstants.TransitCenterline(transit.TransitType, transit.Width),
						transitColor));
			}
			_logger.LogInformation("Output {Count} transits to Rhino", transits.Count);
		}

		/// <summary>
		/// Normalizes color lightness within each transit type using that type's width range.
		/// Thin (lowest value) maps to LiEnd (lightest), wide (highest value) maps to LiStart (darkest).
		/// </summary>
		private static void SetTransitColors(List<Transit> transits)
		{
			var minMaxByType = transits
				.GroupBy(t => t.TransitType)
				.ToDictionary(g => g.Key, g => (Min: g.Min(t => t.Width), Max: g.Max(t => t.Width)));

			foreach (var transit in transits)
			{
				if (!ColorConfig.TryGetValue(transit.TransitType, out var cfg))
					continue;

				// Factor is 0.5 when all widths of a type are equal, including a single transit.
				// Example: widths 2 to 10, width 6 gives factor 0.5; for Car, sat 75 and lightness
				// 32.5.
				var (min, max) = minMaxByType.GetValueOrDefault(transit.TransitType);
				var factor = max == min ? 0.5 : Math.Clamp((transit.Width - min) / (max - min), 0.0, 1.0);
				var sat = cfg.SatStart + factor * (cfg.SatEnd - cfg.SatStart);
				var li = cfg.LiEnd - factor * (cfg.LiEnd - cfg.LiStart);
				transit.Color = ColorExtensions.FromHsl(cfg.Hue, sat, li);
			}
		}
	}
}
