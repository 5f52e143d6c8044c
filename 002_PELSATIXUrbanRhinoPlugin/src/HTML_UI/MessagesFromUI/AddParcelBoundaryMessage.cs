/*
 * Adds the curves selected in the active Rhino document as parcel boundaries. The curves feed the
 * data-gather step of a pipeline over the shared urban model. The pipeline then adds parcel
 * boundaries, writes the full model back out and recalculates metrics. Views are redrawn and the
 * updated model state goes back to the UI. It throws when there is no active document or no
 * selected curve.
 */
using PELSATIX.Urban.Core;
using PELSATIX.Urban.Core.Models;
using PELSATIX.Urban.RhinoInterface;
using PELSATIX.Urban.RhinoInterface.EventHandler;
using PELSATIX.Urban.RhinoInterface.Logging;
using PELSATIX.Urban.RhinoInterface.Pipeline.RhinoDataGatherSteps;
using PELSATIX.Urban.RhinoPlugin.HTML_UI;
using PELSATIX.Urban.RhinoPlugin.HTML_UI.MessageToUI;
using Microsoft.Extensions.Logging;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace PELSATIX.Urban.RhinoPlugin.HTML_UI.MessagesFromUI;

public class AddParcelBoundaryMessage : IMessageFromUI<ModelStateMessage>
{
    public TypeOfMessage MessageType => TypeOfMessage.Divider;

    public ModelStateMessage HandleMessage()
    {
        var doc = Rhino.RhinoDoc.ActiveDoc
            ?? throw new Exception("No active Rhino document.");

        // The two false arguments leave out lights and grips, and the filter drops every non-curve
        // object, so mixed selections still work.
        var selectedCurves = doc.Objects
            .GetSelectedObjects(false, false)
            .Where(obj => obj.ObjectType == ObjectType.Curve)
            .ToList();

        if (selectedCurves.Count == 0)
            throw new Exception("Select one or more parcel boundary curves first.");

        // Disposed when HandleMessage returns, which is after Run has finished with it.
        using var loggerFactory = new LoggerFactory().AddRhinoLog();

        var pipeline = new RhinoUrbanModelPipeline(doc, UrbanModel.Instance, loggerFactory)
            .WithDataGatherStep(new SelectParcelBoundariesStep(selectedCurves, loggerFactory))
            .WithParcelBoundaryAdditionSteps()
            .WithFullModelOutput()
            .WithMetricsCalculation(false, doc.ModelAbsoluteTolerance);

        // Attach event handler for UI updates.
        var eventHandler = Urban_RhinoPlugin.Instance?.EventHandler;
        // The null-conditional access lets the pipeline run without UI notifications when the
        // plugin instance or its handler is missing.
        if (eventHandler != null)
            pipeline.WithEventHandler(eventHandler);

        pipeline.Run();
        doc.Views.Redraw();

        return new ModelStateMessage(UrbanModel.Instance);
    }
}
