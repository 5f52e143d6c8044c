/*
 * Runs one urban-model pipeline pass for a tool. It builds a RhinoUrbanModelPipeline over the
 * stored document and model with a logger writing to the Rhino log. The caller configures the
 * pipeline, then it runs, the views are redrawn, and the model's project metrics are returned.
 */
using PELSATIX.Primitives;
using PELSATIX.Urban.Core;
using PELSATIX.Urban.Core.Enums;
using PELSATIX.Urban.Core.Models;
using PELSATIX.Urban.Core.Models.Metrics;
using PELSATIX.Urban.RhinoInterface;
using PELSATIX.Urban.RhinoInterface.Geometry;
using PELSATIX.Urban.RhinoInterface.Logging;
using Microsoft.Extensions.Logging;
using Rhino;
using Rhino.Geometry;
using Rhino.UI;
using System.Net.WebSockets;

namespace PELSATIX.Urban.RhinoPlugin.MCP_Bridge;

public class RhinoPipelineExecutorForMcp
{
    RhinoDoc _doc;
    UrbanModel _model;

    public RhinoPipelineExecutorForMcp(RhinoDoc doc, UrbanModel model)
    {
        _doc = doc;
        _model = model;
    }
    public ProjectMetrics Run(Action<RhinoUrbanModelPipeline> pipelineAction)
    {
        // The logger factory is disposed when Run returns, after the pipeline has finished.
        using var loggerFactory = new LoggerFactory().AddRhinoLog();
        var pipeline = new RhinoUrbanModelPipeline(_doc, _model, loggerFactory);

        // The caller's setup runs before pipeline.Run so it applies to this pass.
        pipelineAction(pipeline);

        pipeline.Run();
        _doc.Views.Redraw();

        // Read after the run, so the metrics are whatever the model holds once the pipeline has
        // finished.
        return _model.ProjectMetrics;
    }
}
