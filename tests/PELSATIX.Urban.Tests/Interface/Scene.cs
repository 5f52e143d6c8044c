/*
 * Builds Rhino test documents and pipelines the way the plug-in's commands do, for the interface
 * tests. It makes a new active document, draws curves onto layers, and chains pipelines that share
 * one logger and may carry an event handler. Build runs three separate pipelines in turn: transit,
 * then building, then zone, each ending with full output and metrics. The other helpers find
 * objects by full layer path, measure area and make moved copies of geometry.
 */
using Microsoft.Extensions.Logging;
using PELSATIX.Urban.Core;
using PELSATIX.Urban.Core.Enums;
using PELSATIX.Urban.RhinoInterface;
using PELSATIX.Urban.RhinoInterface.EventHandler;
using PELSATIX.Urban.RhinoInterface.Logging;
using PELSATIX.Urban.RhinoInterface.Pipeline.RhinoDataGatherSteps;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Runtime;

namespace PELSATIX.Urban.Tests.Interface;

/// <summary>
/// Every test class in the "Rhino document" collection runs one after another, never alongside the
/// others.
/// </summary>
[CollectionDefinition("Rhino document", DisableParallelization = true)]
public class RhinoDocumentCollection;

/// <summary>
/// Builds a document as the plug-in's commands do: a closed Car transit loop 0..100 of width 10
/// (one parcel 5..95, area 8100), a 20..40 Residential building of 3 floors of 3, and a zone
/// "North" over -20..120.
/// </summary>
internal static class Scene
{
    /// <summary>
    /// A single factory routed to Rhino's log serves every pipeline and gather step.
    /// </summary>
    private static readonly ILoggerFactory Log = new LoggerFactory().AddRhinoLog();

    public static RhinoDoc NewDoc(string? name = null)
    {
        var doc = HostUtils.CreateDocument(name);
        // The new document is also made the active one.
        HostUtils.SetActiveDoc(doc);
        return doc;
    }

    /// <summary>
    /// The first point is repeated at the end so the square is closed. z lifts the whole square off
    /// the ground.
    /// </summary>
    public static PolylineCurve Square(double min, double max, double z = 0) =>
        new([new(min, min, z), new(max, min, z), new(max, max, z), new(min, max, z), new(min, min, z)]);

    /// <summary>
    /// The curve goes on the given layer, index 0 by default, and the document's own object is
    /// returned.
    /// </summary>
    public static RhinoObject Draw(RhinoDoc doc, Curve curve, int layerIndex = 0) =>
        doc.Objects.FindId(doc.Objects.AddCurve(curve, new ObjectAttributes { LayerIndex = layerIndex }))!;

    public static RhinoUrbanModelPipeline Pipeline(RhinoDoc doc, UrbanModel model, RhinoUrbanEventHandler? handler = null)
    {
        var pipeline = new RhinoUrbanModelPipeline(doc, model, Log);
        // The handler is attached only when one is given.
        return handler is null ? pipeline : pipeline.WithEventHandler(handler);
    }

    public static void AddTransit(RhinoDoc doc, UrbanModel model, RhinoObject centerline, double width = 10, RhinoUrbanEventHandler? handler = null, bool saveMetrics = false) =>
        Pipeline(doc, model, handler)
            .WithDataGatherStep(new SelectTransitCenterlinesStep([centerline], width, TransitType.Car, Log))
            .WithTransitAdditionSteps()
            .WithFullModelOutput()
            .WithMetricsCalculation(saveMetrics, doc.ModelAbsoluteTolerance, doc.Name)
            .Run();

    public static void Build(RhinoDoc doc, UrbanModel model, RhinoUrbanEventHandler? handler = null)
    {
        AddTransit(doc, model, Draw(doc, Square(0, 100)), handler: handler);
        Pipeline(doc, model, handler)
            .WithDataGatherStep(new SelectBuildingFootprintStep([Draw(doc, Square(20, 40))], 3, 3, model.GetUse("Residential"), Log))
            .WithBuildingAddOrUpdateSteps()
            .WithFullModelOutput()
            .WithMetricsCalculation(false, doc.ModelAbsoluteTolerance)
            .Run();
        Pipeline(doc, model, handler)
            .WithDataGatherStep(new SelectZoneBoundaryStep([Draw(doc, Square(-20, 120))], "North", Log))
            .WithZoneAdditionSteps()
            .WithFullModelOutput()
            .WithMetricsCalculation(false, doc.ModelAbsoluteTolerance)
            .Run();
    }

    /// <summary>
    /// Objects are matched on the full layer path, so a sublayer's objects never match their
    /// parent's path.
    /// </summary>
    public static List<RhinoObject> OnLayer(RhinoDoc doc, string path) =>
        doc.Objects.Where(o => doc.Layers[o.Attributes.LayerIndex].FullPath == path).ToList();

    /// <summary>
    /// Anything that is not a Brep is cast to Curve and measured as a closed curve.
    /// </summary>
    public static double Area(GeometryBase geometry) =>
        (geometry is Brep brep ? AreaMassProperties.Compute(brep) : AreaMassProperties.Compute((Curve)geometry))!.Area;

    public static T Moved<T>(GeometryBase geometry, double dx, double dy, double dz) where T : GeometryBase
    {
        // The document's own geometry is duplicated so it is never moved in place. The copy is
        // what gets passed to Replace.
        var copy = geometry.Duplicate();
        copy.Transform(Transform.Translation(dx, dy, dz));
        return (T)copy;
    }
}
