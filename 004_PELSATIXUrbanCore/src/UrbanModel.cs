using PELSATIX.Urban.Core.Enums;
using PELSATIX.Urban.Core.Models;
using PELSATIX.Urban.Core.Models.GeometryElements;
using PELSATIX.Urban.Core.Models.Metrics;
using PELSATIX.Urban.Core.Models.UrbanElements;

namespace PELSATIX.Urban.Core;

/// <summary>
/// The urban model of the active document: its elements, the transit surfaces, the land uses and
/// the last computed metrics.
/// </summary>
public class UrbanModel
{
    public static UrbanModel Instance { get; } = new();

    public UrbanModel()
    {
        // Index 0 is the default use; "Undefined" is the system fallback and "Public" the parcel fallback.
        foreach (var name in new[] { "Undefined", "Public", "Residential", "Retail", "Office" })
        {
            Uses.Add(DefaultUses.Create(name));
        }
    }

    public List<Building> Buildings { get; } = new();
    public List<Parcel> Parcels { get; } = new();
    public List<ParcelBoundary> ParcelBoundaries { get; } = new();
    public List<Transit> Transits { get; } = new();
    public List<Zone> Zones { get; } = new();
    public List<Use> Uses { get; } = new();

    /// <summary>
    /// Unioned transit outlines per type. They are not urban elements.
    /// </summary>
    public List<(Profile2D Surface, TransitType Type)> TransitSurfaces { get; } = new();

    /// <summary>
    /// Null until the first metrics calculation.
    /// </summary>
    public ProjectMetrics? ProjectMetrics { get; set; }

    public Plane Plane { get; } = Plane.WorldXY;

    /// <summary>
    /// Throws when no use has this name.
    /// </summary>
    public Use GetUse(string name)
    {
        return Uses.FirstOrDefault(u => string.Equals(u.Name, name, StringComparison.Ordinal))
            ?? throw new ArgumentException($"No use named '{name}'.", nameof(name));
    }

    public IEnumerable<IUrbanElement> GetUrbanElements()
    {
        return Transits.Cast<IUrbanElement>()
            .Concat(Buildings)
            .Concat(Buildings.SelectMany(b => b.FloorPlates))
            .Concat(Parcels)
            .Concat(ParcelBoundaries)
            .Concat(Zones);
    }

    public void AddBuilding(Building building) => Buildings.Add(building);

    public void AddParcelBoundary(ParcelBoundary parcelBoundary) => ParcelBoundaries.Add(parcelBoundary);

    public void AddZone(Zone zone) => Zones.Add(zone);

    public void AddTransit(List<Transit> transits) => Transits.AddRange(transits);

    /// <summary>
    /// Clears every element and the metrics; the uses stay.
    /// </summary>
    public void Reset()
    {
        Buildings.Clear();
        Parcels.Clear();
        ParcelBoundaries.Clear();
        Transits.Clear();
        Zones.Clear();
        TransitSurfaces.Clear();
        ProjectMetrics = null;
    }
}
