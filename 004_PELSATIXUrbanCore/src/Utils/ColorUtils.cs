/*
 * Fixed display colours built from hue, saturation and lightness through ColorExtensions.FromHsl:
 * one for building envelopes, one default for zones and one per transit type. A transit type
 * without its own case, such as Default, gets a neutral grey.
 */
using System.Drawing;
using PELSATIX.Primitives.Extensions;
using PELSATIX.Urban.Core.Enums;

namespace PELSATIX.Urban.Core.Utils;

public static class ColorUtils
{
    public static Color BuildingEnvelopeColor { get; } = ColorExtensions.FromHsl(30, 10, 85);

    public static Color DefaultZoneColor { get; } = ColorExtensions.FromHsl(280, 60, 50);

    /// <summary>
    /// The fixed colour of each transit type, on the hues of the outputter's gradients.
    /// </summary>
    public static Color GetTransitTypeColor(TransitType transitType) => transitType switch
    {
        TransitType.Sidewalk => ColorExtensions.FromHsl(0, 0, 85),
        TransitType.Bike => ColorExtensions.FromHsl(120, 60, 35),
        TransitType.Car => ColorExtensions.FromHsl(25, 75, 32),
        TransitType.LocalStreet => ColorExtensions.FromHsl(43, 75, 45),
        TransitType.ArterialStreet => ColorExtensions.FromHsl(219, 75, 60),
        TransitType.LightRail => ColorExtensions.FromHsl(340, 70, 45),
        _ => ColorExtensions.FromHsl(0, 0, 60),
    };
}
