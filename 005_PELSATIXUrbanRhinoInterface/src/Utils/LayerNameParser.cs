/*
 * Reads transit type and width, floor plate use, parcel use and zone name back out of layer full
 * paths in the shapes LayerConstants builds; a path of any other shape gives null.
 */
using PELSATIX.Urban.Core.Enums;

namespace PELSATIX.Urban.RhinoInterface.Utils;

internal static class LayerNameParser
{
    /// <summary>
    /// Example: "PELSATIX Urban::Transit::Bus::Centerline::12.5" gives (Bus, 12.5), with the type
    /// matched case-insensitively. A surface path such as "PELSATIX Urban::Transit::Bus::Surface"
    /// has four segments and gives null.
    /// </summary>
    public static (TransitType type, double width)? ParseTransitLayer(string layerPath)
    {
        var parts = layerPath.Split("::");
        if (parts.Length != 5)
        {
            return null;
        }

        if (parts[0] != "PELSATIX Urban" || parts[1] != "Transit")
        {
            return null;
        }

        if (parts[3] != "Centerline" && parts[3] != "Outline")
        {
            return null;
        }

        if (!Enum.TryParse(parts[2], ignoreCase: true, out TransitType type))
        {
            return null;
        }

        if (!double.TryParse(parts[4], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double width))
        {
            return null;
        }
        
        return (type, width);
    }

    /// <summary>
    /// Matching is ordinal and case-sensitive, and everything after the prefix is returned. So
    /// "…::FloorPlates::A::B" gives "A::B", and the bare prefix gives null.
    /// </summary>
    public static string? ParseFloorPlateUse(string layerPath)
    {
        const string prefix = "PELSATIX Urban::Building::FloorPlates::";
        if (!layerPath.StartsWith(prefix, StringComparison.Ordinal))
            return null;
        var use = layerPath[prefix.Length..];
        return string.IsNullOrEmpty(use) ? null : use;
    }

    /// <summary>
    /// Follows the same rules as ParseFloorPlateUse, using the parcel prefix.
    /// </summary>
    public static string? ParseParcelUse(string layerPath)
    {
        const string prefix = "PELSATIX Urban::Parcel::";
        if (!layerPath.StartsWith(prefix, StringComparison.Ordinal))
            return null;
        var use = layerPath[prefix.Length..];
        return string.IsNullOrEmpty(use) ? null : use;
    }

    public static string? ParseZoneName(string layerPath)
    {
        const string prefix = "PELSATIX Urban::Zone::";
        if (!layerPath.StartsWith(prefix, StringComparison.Ordinal))
            return null;
        var name = layerPath[prefix.Length..];
        return string.IsNullOrEmpty(name) ? null : name;
    }
}
