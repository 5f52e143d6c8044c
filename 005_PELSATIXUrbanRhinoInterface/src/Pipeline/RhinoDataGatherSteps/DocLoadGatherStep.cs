using System;
using System.Collections.Generic;
using System.Linq;
using PELSATIX.Urban.Core;
using PELSATIX.Urban.Core.Extensions;
using PELSATIX.Urban.Core.Models;
using PELSATIX.Urban.Core.ModelActions.EditData;
using PELSATIX.Urban.Core.Models.GeometryElements;
using PELSATIX.Urban.Core.Models.UrbanElements;
using PELSATIX.Urban.RhinoInterface.Pipeline.EditData;
using PELSATIX.Urban.RhinoInterface.Utils;
using PELSATIX.Urban.Core.Enums;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Rhino;
using Rhino.Geometry;

namespace PELSATIX.Urban.RhinoInterface.Pipeline.RhinoDataGatherSteps;

/// <summary>
/// Pipeline step for loading the document into the urban model by gathering geometry from
/// the managed layer tree: parcel boundaries, parcels, transit centerlines, buildings and
/// zones.
/// </summary>
public class DocLoadGatherStep : IRhinoDataGatherStep
{
    private UrbanModel _model;
    private double _tolerance;
    private readonly ILogger _logger;

    /// <summary>
    /// Initializes a new instance of <see cref="DocLoadGatherStep"/>.
    /// </summary>
    public DocLoadGatherStep(UrbanModel model,  double _tolerance, ILoggerFactory? _loggerFactory = null)
    {
        _model = model;
        this._tolerance = _tolerance;
        _logger = (_loggerFactory ?? NullLoggerFactory.Instance).CreateLogger<DocLoadGatherStep>();
    }

    /// <summary>
    /// Runs the step, gathering all document geometry into edit data.
    /// </summary>
    public List<IModelEditData> Run(RhinoDoc doc)
    {
        var result = new List<IModelEditData>();

        // Gather order sets the order of the edits: transits, parcel boundaries, parcel centroids,
        // buildings, then zones.
        GatherTransits(doc, result);
        GatherParcelBoundaries(doc, result);
        GatherParcelCentroids(doc, result);
        GatherBuildings(doc, result);
        GatherZones(doc, result);

        _logger.LogInformation("DocLoadGatherStep gathered {Count} items", result.Count);
        return result;
    }

    /// <summary>
    /// Gathers parcel boundary curves into edit data.
    /// </summary>
    private void GatherParcelBoundaries(RhinoDoc doc, List<IModelEditData> result)
    {
        var found = RhinoDocScanner.FindCurvesOnLayerPrefix(doc, LayerConstants.ParcelBoundary);

        foreach (var entry in found)
        {
            var curve = entry.Curve;
            var objectId = entry.ObjectId;

            // Boundaries that cannot be normalized to planar at Z = 0 are not loaded; they are
            // marked for preservation so the object is kept in the document.
            if (!curve.TryNormalizeParcelBoundary(out var normalized, _tolerance))
            {
                _logger.LogWarning(
                    "Skipped managed parcel boundary {ObjectId} during document load because it is not planar at Z = 0",
                    objectId);
                result.Add(new RhinoObjectPreservationData(objectId));
                continue;
            }

            result.Add(new ParcelBoundaryData(new Curve2D(normalized, objectId)));
        }
    }

    /// <summary>
    /// Gathers transit centerline curves into edit data, parsing the transit type and
    /// width from the layer path.
    /// </summary>
    private void GatherTransits(RhinoDoc doc, List<IModelEditData> result)
    {
        var prefix = LayerConstants.Transit + "::";
        // Only curves on a "::Centerline::" sublayer count; other transit sublayers are ignored.
        var found = RhinoDocScanner.FindCurvesOnLayerPrefix(doc, prefix)
            .Where(c => c.LayerPath.Contains("::Centerline::"))
            .ToList();

        foreach (var entry in found)
        {
            var curve = entry.Curve;
            var objectId = entry.ObjectId;

            var parsed = LayerNameParser.ParseTransitLayer(entry.LayerPath);
            // Layers whose name does not parse are skipped silently, with no preservation entry.
            if (parsed is null) continue;

            // A fixed 1e-5 tolerance is used here instead of the step's tolerance, and the warning
            // reports that same value.
            if (!curve.TryNormalizeTransitCenterline(out var normalized, 1e-5))
            {
                var bbox = curve.GetBoundingBox(true);
                _logger.LogWarning(
                    "Skipped managed transit centerline {ObjectId} during document load: Z range [{MinZ}, {MaxZ}] must lie at 0 within tolerance {Tolerance}",
                    objectId, bbox.Min.Z, bbox.Max.Z, 1e-5);
                result.Add(new RhinoObjectPreservationData(objectId));
                continue;
            }

            var curve2d = new Curve2D(normalized, objectId);
            // Width and type are passed in swapped order to match the TransitData parameters.
            result.Add(new TransitData(curve2d, parsed.Value.width, parsed.Value.type));
        }
    }

    /// <summary>
    /// Gathers parcel centroids (computed from the brep) into centroid use edit data.
    /// </summary>
    private void GatherParcelCentroids(RhinoDoc doc, List<IModelEditData> result)
    {
        var prefix = LayerConstants.Parcel + "::";
        var found = RhinoDocScanner.FindBrepsOnLayerPrefix(doc, prefix);

        foreach (var entry in found)
        {
            var brep = entry.Brep;
            var objectId = entry.ObjectId;

            // Parse use from layer path
            var useName = LayerNameParser.ParseParcelUse(entry.LayerPath);
            // Parcels on layers without a parsable use are skipped.
            if (useName is null) continue;

            var use = ResolveUse(useName);

            // The result may be null for a degenerate Brep; such parcels add nothing.
            var massProps = AreaMassProperties.Compute(brep);
            var centroid = massProps?.Centroid;
            if (centroid.HasValue)
            {
                result.Add(new CentroidUseData(centroid.Value, use));
            }
        }
    }

    /// <summary>
    /// Gathers building envelope breps with their floor plate children into building
    /// edit data.
    /// </summary>
    private void GatherBuildings(RhinoDoc doc, List<IModelEditData> result)
    {
        var buildingEnvelopes = RhinoDocScanner.FindBrepsOnLayerPrefix(doc, LayerConstants.BuildingEnvelope);
        // The "::" suffix keeps only children of the floor plate layer.
        var floorPlateCurves = RhinoDocScanner.FindCurvesOnLayerPrefix(doc, LayerConstants.BuildingFloorPlates + "::");

        foreach (var envelopeEntry in buildingEnvelopes)
        {
            var envelopeBrep = envelopeEntry.Brep;
            var envelopeObjectId = envelopeEntry.ObjectId;

            // Find floor plates whose centroids are inside this envelope
            var floorPlates = new List<FloorPlate>();

            // Every plate is tested against every envelope, so the cost is envelopes times plates,
            // and a plate whose centroid lies in two envelopes joins both.
            foreach (var plateEntry in floorPlateCurves)
            {
                var plateCurve = plateEntry.Curve;

                var useName = LayerNameParser.ParseFloorPlateUse(plateEntry.LayerPath);
                if (useName is null) continue;

                var use = ResolveUse(useName);

                var centroidProps = AreaMassProperties.Compute(plateCurve);
                var centroid = centroidProps?.Centroid;

                // The inside test is not strict, so a plate whose centroid lies on the envelope
                // surface (the ground plate, on the base face) belongs to it.
                if (centroid.HasValue && envelopeBrep.IsPointInside(centroid.Value, doc.ModelAbsoluteTolerance, false))
                {
                    var plate = new Polygon2D(plateCurve);
                    floorPlates.Add(new FloorPlate(plate, use));
                }
            }

            // Envelopes with no contained plates are left out entirely, with no preservation
            // entry.
            if (floorPlates.Count == 0) continue;

            var massBrepElement = new BrepElement(envelopeBrep, envelopeObjectId);
            result.Add(new BuildingMassAndFloorsData(massBrepElement, floorPlates));
        }
    }

    /// <summary>
    /// Gathers zone polygons from the layer tree into edit data.
    /// </summary>
    private void GatherZones(RhinoDoc doc, List<IModelEditData> result)
    {
        var prefix = LayerConstants.ZoneRoot + "::";
        var found = RhinoDocScanner.FindCurvesOnLayerPrefix(doc, prefix);

        foreach (var entry in found)
        {
            var curve = entry.Curve;
            var objectId = entry.ObjectId;

            var zoneName = LayerNameParser.ParseZoneName(entry.LayerPath);
            if (zoneName is null) continue;

            // Zone curves are not normalized, unlike parcel boundaries and transit lines.
            var polygon = new Polygon2D(curve)
            {
                Id = objectId
            };
            result.Add(new ZoneData(polygon, zoneName));
        }
    }

    /// <summary>
    /// Resolves a use by name from the model, falling back to "Undefined" if it cannot be resolved.
    /// </summary>
    private Use ResolveUse(string useName)
    {
        // Any failure when looking up the name falls back to "Undefined"; if that lookup also
        // throws, the exception propagates.
        try
        {
            return _model.GetUse(useName);
        }
        catch
        {
            return _model.GetUse("Undefined");
        }
    }
}
