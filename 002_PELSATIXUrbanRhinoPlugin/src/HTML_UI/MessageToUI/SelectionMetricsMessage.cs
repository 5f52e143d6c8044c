/*
 * Summarizes the current Rhino selection for the HTML interface as building, parcel and transit
 * totals. FromSelection first resolves the selected Rhino object ids to model element ids by
 * matching each element's geometry ids. It then keeps the project metrics whose SourceElementId is
 * among those ids and passes each list to a helper that sums it. When the model has no project
 * metrics, the shared Empty message is returned. A category with nothing selected gets its own
 * Empty value rather than zero-count arithmetic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELSATIX.Urban.Core;
using PELSATIX.Urban.Core.Models.Metrics;
using PELSATIX.Urban.Core.Models.UrbanElements;

namespace PELSATIX.Urban.RhinoPlugin.HTML_UI.MessageToUI;

/// <summary>
/// Totals for the selected parcels. FAR is built-up area divided by land area, and
/// CoveragePercentage is footprint divided by land area, times 100.
/// </summary>
public record ParcelSelectionMetrics(
    int Count,
    double LandArea,
    double Perimeter,
    double BuiltUpArea,
    double BuiltFootprint,
    double FAR,
    double CoveragePercentage)
{
    /// <summary>
    /// A single all-zero instance shared by every empty parcel summary.
    /// </summary>
    public static ParcelSelectionMetrics Empty { get; } = new(0, 0d, 0d, 0d, 0d, 0d, 0d);
}

public class SelectionMetricsMessage : IMessageToUI
{
    public string Type => nameof(SelectionMetricsMessage);
    public BuildingSelectionMetrics Buildings { get; }
    public ParcelSelectionMetrics Parcels { get; }
    public TransitSelectionMetrics Transits { get; }

    /// <summary>
    /// Built once and returned by reference, so every empty result is the same object.
    /// </summary>
    public static SelectionMetricsMessage Empty { get; } = new(
        BuildingSelectionMetrics.Empty,
        ParcelSelectionMetrics.Empty,
        TransitSelectionMetrics.Empty
    );

    /// <summary>
    /// Private, so instances come only from Empty or FromSelection.
    /// </summary>
    private SelectionMetricsMessage(
        BuildingSelectionMetrics buildings,
        ParcelSelectionMetrics parcels,
        TransitSelectionMetrics transits)
    {
        Buildings = buildings;
        Parcels = parcels;
        Transits = transits;
    }

    public static SelectionMetricsMessage FromSelection(
        UrbanModel urbanModel,
        IEnumerable<Guid> selectedRhinoObjectIds)
    {
        ProjectMetrics? projectMetrics = urbanModel.ProjectMetrics;
        // Without project metrics there is nothing to sum, not even a selection to resolve.
        if (projectMetrics == null)
        {
            return Empty;
        }

        // Figure out which persistent SourceElementIds correspond to the current Rhino selection
        (HashSet<Guid> selectedBuildingIds, HashSet<Guid> selectedParcelIds, HashSet<Guid> selectedTransitIds) selected = ResolveSelection(urbanModel, selectedRhinoObjectIds);

        // Filtering by SourceElementId means that a selected element with no metrics entry adds
        // nothing, and that an element with several entries adds all of them.
        List<BuildingMetrics> buildingMetrics = projectMetrics.BuildingMetrics
            .Where(metrics => selected.selectedBuildingIds.Contains(metrics.SourceElementId))
            .ToList();

        List<ParcelMetrics> parcelMetrics = projectMetrics.ParcelMetrics
            .Where(metrics => selected.selectedParcelIds.Contains(metrics.SourceElementId))
            .ToList();

        List<TransitMetrics> transitMetrics = projectMetrics.TransitMetrics
            .Where(metrics => selected.selectedTransitIds.Contains(metrics.SourceElementId))
            .ToList();

        var buildingSummary = BuildBuildingMetrics(buildingMetrics);
        var parcelSummary = BuildParcelMetrics(parcelMetrics);
        var transitSummary = BuildTransitMetrics(transitMetrics);

        return new SelectionMetricsMessage(buildingSummary, parcelSummary, transitSummary);
    }

    /// <summary>
    /// Count is the number of metrics entries, not of distinct elements; the three totals are plain
    /// sums.
    /// </summary>
    private static BuildingSelectionMetrics BuildBuildingMetrics(List<BuildingMetrics> metrics)
    {
        if (metrics.Count == 0)
        {
            return BuildingSelectionMetrics.Empty;
        }

        double builtUpArea = metrics.Sum(item => item.BuiltUpArea);
        double footprintArea = metrics.Sum(item => item.FootprintArea);
        double volume = metrics.Sum(item => item.Volume);

        return new BuildingSelectionMetrics(metrics.Count, builtUpArea, footprintArea, volume);
    }

    private static ParcelSelectionMetrics BuildParcelMetrics(List<ParcelMetrics> metrics)
    {
        if (metrics.Count == 0)
        {
            return ParcelSelectionMetrics.Empty;
        }

        double landArea = metrics.Sum(item => item.LandArea);
        double builtUpArea = metrics.Sum(item => item.BuiltUpArea);
        double builtFootprint = metrics.Sum(item => item.BuiltFootprint);

        // Worked case: land 1000, built-up 2500 and footprint 400 give FAR 2.5 and coverage 40. A
        // land area of zero yields 0 for both instead of dividing by zero.
        double far = landArea > 0d ? builtUpArea / landArea : 0d;
        double coverage = landArea > 0d ? builtFootprint / landArea * 100d : 0d;

        // Perimeter is summed here, directly in the argument list, because nothing else uses it.
        return new ParcelSelectionMetrics(
            metrics.Count,
            landArea,
            metrics.Sum(item => item.Perimeter),
            builtUpArea,
            builtFootprint,
            far,
            coverage
        );
    }

    /// <summary>
    /// Transit totals are plain sums of running length and area; no ratio is derived.
    /// </summary>
    private static TransitSelectionMetrics BuildTransitMetrics(List<TransitMetrics> metrics)
    {
        if (metrics.Count == 0)
        {
            return TransitSelectionMetrics.Empty;
        }

        double length = metrics.Sum(item => item.RunningLength);
        double area = metrics.Sum(item => item.Area);

        return new TransitSelectionMetrics(metrics.Count, length, area);
    }

    /// <summary>
    /// An element counts as selected when any one of its geometry ids is in the selection. The sets
    /// hold element Id values, which FromSelection matches against SourceElementId. Each element
    /// appears once, however many of its geometries are selected.
    /// </summary>
    private static (HashSet<Guid> selectedBuildingIds,
        HashSet<Guid> selectedParcelIds,
        HashSet<Guid> selectedTransitIds) ResolveSelection(UrbanModel urbanModel,
        IEnumerable<Guid> selectedRhinoObjectIds)
    {
        // Normalize and de-dup Rhino object ids
        HashSet<Guid> selectedIds = selectedRhinoObjectIds.ToHashSet();

        // An empty selection returns three empty sets without scanning the model's buildings,
        // parcels or transits.
        if (selectedIds.Count == 0)
        {
            return (
                new HashSet<Guid>(),
                new HashSet<Guid>(),
                new HashSet<Guid>()
            );
        }

        // Map persistent element ids to Rhino geometry ids for buildings
        HashSet<Guid> selectedBuildingIds = urbanModel.Buildings
            .Where(building => building.GetGeometryIds().Any(selectedIds.Contains))
            .Select(building => building.Id)
            .ToHashSet();

        // Map persistent element ids to Rhino geometry ids for parcels
        HashSet<Guid> selectedParcelIds = urbanModel.Parcels
            .Where(parcel => parcel.GetGeometryIds().Any(selectedIds.Contains))
            .Select(parcel => parcel.Id)
            .ToHashSet();

        // Map persistent element ids to Rhino geometry ids for transit
        HashSet<Guid> selectedTransitIds = urbanModel.Transits
            .Where(transit => transit.GetGeometryIds().Any(selectedIds.Contains))
            .Select(transit => transit.Id)
            .ToHashSet();

        return (selectedBuildingIds, selectedParcelIds, selectedTransitIds);
    }
}
