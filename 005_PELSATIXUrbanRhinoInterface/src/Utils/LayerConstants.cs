/*
 * Fixed Rhino layer full paths nested under one root with the "::" separator, plus builders for
 * per-transit-type, per-use and per-zone sublayers. The transit line, floor plate, parcel and zone
 * builders produce the shapes that LayerNameParser reads back.
 */
using PELSATIX.Urban.Core.Enums;
using PELSATIX.Urban.Core.Models;

namespace PELSATIX.Urban.RhinoInterface.Utils;

internal static class LayerConstants
{
    public static string Root => "PELSATIX Urban";
    public static string Building => "PELSATIX Urban::Building";
    public static string BuildingEnvelope => "PELSATIX Urban::Building::Envelope";
    public static string BuildingFloorPlates => "PELSATIX Urban::Building::FloorPlates";
    public static string Parcel => "PELSATIX Urban::Parcel";
    public static string ParcelBoundary => "PELSATIX Urban::ParcelBoundary";
    public static string Vegetation => "PELSATIX Urban::Vegetation";
    public static string Topography => "PELSATIX Urban::Topography";
    public static string Transit => $"PELSATIX Urban::Transit";
    public static string ZoneRoot => "PELSATIX Urban::Zone";
    
    /// <summary>
    /// The width becomes a path segment, e.g. (Bus, 12.5) -&gt; "PELSATIX
    /// Urban::Transit::Bus::Outline::12.5". It is written in the invariant culture, which parsing
    /// uses too.
    /// </summary>
    public static string TransitOutline(TransitType type, double width) =>
        FormattableString.Invariant($"{Transit}::{type}::Outline::{width}");

    /// <summary>
    /// Has the same five-segment shape as the outline path, and ParseTransitLayer accepts either
    /// one.
    /// </summary>
    public static string TransitCenterline(TransitType type, double width) =>
        FormattableString.Invariant($"{Transit}::{type}::Centerline::{width}");
    
    public static string TransitSurface(TransitType type) =>
        $"{Transit}::{type}::Surface";
    
    /// <summary>
    /// The use's Name becomes the last segment, so ParseFloorPlateUse returns exactly that name,
    /// e.g. "Office" -&gt; "PELSATIX Urban::Building::FloorPlates::Office".
    /// </summary>
    public static string BuildingFloorPlate(Use use)
    {
        return $"{BuildingFloorPlates}::{use.Name}";
    }

    public static string ParcelLayer(Use use)
    {
        return $"{Parcel}::{use.Name}";
    }

    public static string ZoneLayer(string name) => $"{ZoneRoot}::{name}";
}
