/*
 * Offers four model edits to the MCP bridge, each checking its input, building the core data
 * record from the coordinates and passing a gather step plus its pipeline steps to Run. The whole
 * tool body runs through OnUiThread, so the document is touched only on Rhino's UI thread and any
 * exception reaches the bridge's caller. Run publishes the new model state to the dashboards and
 * serializes the returned metrics.
 */
using System.Text.Json;
using PELSATIX.Urban.Core;
using PELSATIX.Urban.Core.Enums;
using PELSATIX.Urban.Core.ModelActions.EditData;
using PELSATIX.Urban.Core.Models.GeometryElements;
using PELSATIX.Urban.RhinoInterface;
using PELSATIX.Urban.RhinoInterface.Pipeline.RhinoDataGatherSteps;
using PELSATIX.Urban.RhinoPlugin.HTML_UI;
using PELSATIX.Urban.RhinoPlugin.HTML_UI.MessageToUI;
using Rhino;

namespace PELSATIX.Urban.RhinoPlugin.MCP_Bridge;

/// <summary>
/// Tools the MCP bridge offers. Each runs one pipeline on the UI thread, publishes the model state
/// to the dashboards and returns the project metrics as JSON.
/// </summary>
internal class UrbanModelTools
{
    private readonly RhinoDoc _doc;
    private readonly UrbanModel _model;

    public UrbanModelTools(RhinoDoc doc, UrbanModel model)
    {
        _doc = doc;
        _model = model;
    }

    [McpTool("add_transit", "Adds a transit corridor along a centerline polyline (at least 2 points), with a width in model units and a transit type. Returns the project metrics as JSON.")]
    public string AddTransit(CurveCoordinates centerline, double width, TransitType transitType) => OnUiThread(() =>
    {
        var data = new TransitData(Curve2D.Create(centerline.ToCoreTupleList()), width, transitType);
        return Run(new TransitAdditionGatherStep([data], []), p => p.WithTransitAdditionSteps());
    });

    [McpTool("add_building", "Adds a building on a footprint polygon (at least 3 points), with a floor height, a floor count and a land use name. Returns the project metrics as JSON.")]
    public string AddBuilding(CurveCoordinates footprint, double floorHeight, int floorCount, string useName) => OnUiThread(() =>
    {
        // Polygon2D.Create gives null for a point list it rejects, and that becomes an
        // ArgumentException returned to the caller through OnUiThread.
        var polygon = Polygon2D.Create(footprint.ToCoreTupleList())
            ?? throw new ArgumentException("The footprint must be a closed polygon of at least 3 points.");
        // GetUse matches names exactly and case-sensitively and throws for an unknown one, so
        // 'residential' fails where 'Residential' works.
        var data = new BuildingFootprintData(polygon, floorHeight, floorCount, _model.GetUse(useName));
        return Run(new BuildingFootprintDataGatherStep([data]), p => p.WithBuildingAddOrUpdateSteps());
    });

    [McpTool("add_zone", "Adds a named study zone on a boundary polygon (at least 3 points). The name must be unique and must not contain '::'. Returns the project metrics as JSON.")]
    public string AddZone(CurveCoordinates boundary, string name) => OnUiThread(() =>
    {
        if (string.IsNullOrWhiteSpace(name))
            throw new ArgumentException("Zone name must not be empty.");
        if (name.Contains("::"))
            throw new ArgumentException("Zone name must not contain '::'.");
        // Compared with ==, so names differing only in case, such as Park and park, are both
        // accepted.
        if (_model.Zones.Any(z => z.Name == name))
            throw new ArgumentException($"A zone named '{name}' already exists.");

        var polygon = Polygon2D.Create(boundary.ToCoreTupleList())
            ?? throw new ArgumentException("The boundary must be a closed polygon of at least 3 points.");
        return Run(new ZoneAdditionGatherStep([new ZoneData(polygon, name)]), p => p.WithZoneAdditionSteps());
    });

    [McpTool("add_parcel_boundary", "Adds a parcel boundary polyline (at least 2 points) that divides land into parcels. Returns the project metrics as JSON.")]
    public string AddParcelBoundary(CurveCoordinates boundary) => OnUiThread(() =>
    {
        var data = new ParcelBoundaryData(Curve2D.Create(boundary.ToCoreTupleList()));
        return Run(new ParcelBoundaryAdditionGatherStep([data]), p => p.WithParcelBoundaryAdditionSteps());
    });

    private string Run(IRhinoDataGatherStep gatherStep, Func<RhinoUrbanModelPipeline, RhinoUrbanModelPipeline> steps)
    {
        // With the handler attached, the pipeline's own edits are not queued as user edits.
        var eventHandler = Urban_RhinoPlugin.Instance?.EventHandler;
        // The executor calls this lambda to configure its pipeline and returns the computed
        // metrics.
        var metrics = new RhinoPipelineExecutorForMcp(_doc, _model).Run(pipeline =>
        {
            // Chained in this order: the gather step that feeds the tool's data, the tool's own
            // steps, then full model output and metrics at the document's absolute tolerance.
            steps(pipeline.WithDataGatherStep(gatherStep))
                .WithFullModelOutput()
                .WithMetricsCalculation(false, _doc.ModelAbsoluteTolerance);
            // When the plug-in instance or its handler is absent, the run goes ahead without one.
            if (eventHandler != null)
                pipeline.WithEventHandler(eventHandler);
        });

        // The handler's lock keeps ModelChanged quiet during the run, so the state is published here.
        WebSocketUiServer.Publish(new ModelStateMessage(_model));
        // The options of the saved metrics file, so value tuples are written too.
        return JsonSerializer.Serialize(metrics, PELSATIX.Urban.Core.ModelActions.ProjectMetricsJsonSerializer._jsonOptions);
    }

    /// <summary>
    /// Runs the work on the UI thread and waits for it; its exception is rethrown here.
    /// </summary>
    private static string OnUiThread(Func<string> work)
    {
        // On the UI thread already, the work runs inline; queuing it and then blocking here would
        // wait on the very thread that has to run it.
        if (!RhinoApp.InvokeRequired)
            return work();

        var done = new TaskCompletionSource<string>();
        RhinoApp.InvokeOnUiThread(new Action(() =>
        {
            try
            {
                done.SetResult(work());
            }
            catch (Exception ex)
            {
                // Captured here so the failure travels back to the waiting caller instead of being
                // thrown on the UI thread.
                done.SetException(ex);
            }
        }));
        // Blocks the calling thread until the UI thread has run the work; GetAwaiter().GetResult
        // rethrows the original exception rather than an AggregateException.
        return done.Task.GetAwaiter().GetResult();
    }
}
