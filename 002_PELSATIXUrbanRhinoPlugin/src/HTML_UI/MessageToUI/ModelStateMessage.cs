/*
 * Turns an UrbanModel into a snapshot for the HTML interface. It holds land-use entries and, for
 * each study area, chart points for transit length and area by type and width, land and built area
 * by use, and summary totals. The constructor first builds one color per transit type and width
 * from the model's transits. It then converts the project-level figures into an "All" study area
 * followed by each zone. Chart points look up their color in that table, falling back to light
 * gray.
 */
using System.Drawing;
using PELSATIX.Primitives.Extensions;
using PELSATIX.Urban.Core;
using PELSATIX.Urban.Core.Enums;
using PELSATIX.Urban.Core.Models.Metrics;
using PELSATIX.Urban.Core.Models.UrbanElements;

namespace PELSATIX.Urban.RhinoPlugin.HTML_UI.MessageToUI;

public class ModelStateMessage : IMessageToUI
{
    public string Type => nameof(ModelStateMessage);
    public List<LanduseInfo> Landuses {get;}
    public List<StudyAreaDataForUI> StudyAreaDataForUI { get; init; }
    /// <summary>
    /// One entry for each distinct transit type and width, in the order the model first has them;
    /// ZoneToStudyData reads it to color the transit chart points.
    /// </summary>
    private readonly List<(TransitType, double, Color)> _colorMap;
    public ModelStateMessage(UrbanModel urbanModel)
    {
        // Must run before BuildStudyData, because ZoneToStudyData iterates _colorMap and would
        // throw on a null table.
        _colorMap = BuildMap(urbanModel);
        Landuses = urbanModel.Uses.Select(u =>
        {
            string name = u.Name!;
            string color = $"{u.Color.R},{u.Color.G},{u.Color.B}";
            string id = u.Id.ToString();
            return new LanduseInfo(name, color, id);
        }).ToList();
        
        // Stays an empty list when the model has no project metrics, while Landuses is still
        // filled.
        StudyAreaDataForUI = BuildStudyData(urbanModel);
    }

    /// <summary>
    /// Keeps the first transit seen for each type whose width is within 1e-5, so later transits
    /// cannot change its color. For example, two 6 m roads colored red and then blue both map to
    /// red. A transit with no color is given dark gray.
    /// </summary>
    private static List<(TransitType, double, Color)> BuildMap(UrbanModel urbanModel)
    {
        var unique = new List<(TransitType, double, Color)>();

        foreach (Transit transit in urbanModel.Transits)
        {
            if (!unique.Any(x => x.Item1 == transit.TransitType && x.Item2.AlmostEquals(transit.Width, 1e-5)))
            {
                Color c = transit.Color ?? Color.DarkGray;
                unique.Add((transit.TransitType, transit.Width, c));
            }
        }

        return unique;
    }
    
    private List<StudyAreaDataForUI> BuildStudyData(UrbanModel model)
    {
        var project = model.ProjectMetrics;
        if (project == null) return new();

        // List of zones we will build data for:
        var zones = new List<ZoneMetrics>();

        // Always include "All Zones"
        var allZone = new ZoneMetrics(
            Guid.Empty,
            "All",
            0,
            project.BuildingMetrics,
            project.ParcelMetrics,
            model.Transits
        );
        // The aggregate area goes first and draws on all project building and parcel metrics plus
        // every model transit.
        zones.Add(allZone);
        
        // Add all user-defined zones
        zones.AddRange(project.ZoneMetrics);

        // Prepare final list
        return zones.Select(z => ZoneToStudyData(z))
            .ToList();
    }


    /// <summary>
    /// Grouping compares widths exactly, so 6.0 and 6.0000001 become separate chart entries, yet
    /// ColorString's 0.001 tolerance gives both the same color.
    /// </summary>
    private StudyAreaDataForUI ZoneToStudyData(ZoneMetrics zone)
    {
        // -------------------------
        // Transit stacked data
        // -------------------------
        var transitGroups = zone.TransitMetrics
            .GroupBy(t => (t.Type, t.Width))
            .Select(group => new
            {
                group.Key.Type,
                group.Key.Width,
                Length = group.Sum(t => t.RunningLength),
                Area = group.Sum(t => t.Area)
            })
            .ToList();
        
        // Build stacked charts
        var transitLengths = transitGroups.Select(t => new ChartDataPoint(
            $"{t.Type} {t.Width}m",
            t.Length,
            ColorString(t.Type, t.Width, _colorMap))).ToList();

        var transitAreas = transitGroups.Select(t => new ChartDataPoint(
            $"{t.Type} {t.Width}m",
            t.Area,
            ColorString(t.Type, t.Width, _colorMap))).ToList();

        // -------------------------
        // Land use pie charts
        // -------------------------
        var landUseLand = zone.LandAreaByUse.Select(b =>
        {
            // Each entry deconstructs to a use and its area; the label and "R,G,B" color use the
            // same format as Landuses.
            var (use, area) = b;
            string label = use.Name!;
            string color = $"{use.Color.R},{use.Color.G},{use.Color.B}";
            return new ChartDataPoint(label, area, color);
        }).ToList();

        var landUseBuilt = zone.BuiltAreaByUse.Select(b =>
        {
            var (use, area) = b;
            string label = use.Name!;
            string color = $"{use.Color.R},{use.Color.G},{use.Color.B}";
            return new ChartDataPoint(label, area, color);
        }).ToList();

        // -------------------------
        // Build StudyAreaDataForUI
        // -------------------------
        return new StudyAreaDataForUI(
            StudyName: zone.ZoneName,
            RoadLengthData: transitLengths,
            RoadAreaData: transitAreas,
            UrbanLandAreaData: landUseLand,
            UrbanBuiltAreaData: landUseBuilt,
            TotalArea: zone.TotalLandArea,
            TotalBuiltArea: zone.TotalBuiltArea,
            FAR: zone.FAR,
            LandCoverage: zone.CoveragePercentage
        );
    }
    
    /// <summary>
    /// The first map entry with the same type and a width within 0.001 wins; a type or width absent
    /// from the model's transits gets 200,200,200.
    /// </summary>
    private static string ColorString(TransitType type, double width, List<(TransitType type, double width, Color color)> colorMap)
    {
        foreach (var (t, w, color) in colorMap)
        {
            if (t == type && w.AlmostEquals(width, 0.001))
                return $"{color.R},{color.G},{color.B}";
        }

        return "200,200,200";
    }
}
