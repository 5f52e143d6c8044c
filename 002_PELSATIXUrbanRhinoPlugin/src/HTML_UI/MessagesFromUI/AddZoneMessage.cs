/*
 * Adds one named zone from a single selected curve. The curve and the Name sent by the UI go into
 * the zone gather step. A pipeline on the shared urban model then adds the zone, outputs the full
 * model and recalculates metrics. Views are redrawn and the new model state is returned. It needs
 * an active document and exactly one selected curve.
 */
using PELSATIX.Urban.Core;
using PELSATIX.Urban.RhinoInterface;
using PELSATIX.Urban.RhinoInterface.EventHandler;
using PELSATIX.Urban.RhinoInterface.Logging;
using PELSATIX.Urban.RhinoInterface.Pipeline.RhinoDataGatherSteps;
using PELSATIX.Urban.RhinoPlugin.HTML_UI.MessageToUI;
using PELSATIX.Urban.RhinoPlugin.HTML_UI.MessagesFromUI;
using Microsoft.Extensions.Logging;
using Rhino.DocObjects;

namespace PELSATIX.Urban.RhinoPlugin.HTML_UI.MessagesFromUI;

public class AddZoneMessage : IMessageFromUI<ModelStateMessage>
{
    public TypeOfMessage MessageType => TypeOfMessage.Zone;

    /// <summary>
    /// Defaults to empty when the UI sends no name, and is passed to the gather step unchanged.
    /// </summary>
    public string Name { get; init; } = string.Empty;
    public ModelStateMessage HandleMessage()
    {
        var doc = Rhino.RhinoDoc.ActiveDoc
            ?? throw new Exception("No active Rhino document.");

        var selectedCurves = doc.Objects
            .GetSelectedObjects(false, false)
            .Where(obj => obj.ObjectType == ObjectType.Curve)
            .ToList();

        // Zero and several curves are checked separately so the user gets a message that says
        // which one is wrong.
        if (selectedCurves.Count == 0)
            throw new Exception("Select one zone boundary curve first.");

        if (selectedCurves.Count > 1)
            throw new Exception("Select exactly one zone boundary curve first.");

        using var loggerFactory = new LoggerFactory().AddRhinoLog();
        // The list given here holds exactly one curve, because the two checks above reject every
        // other count.
        var zoneStep = new SelectZoneBoundaryStep(selectedCurves, Name, loggerFactory);
        var pipeline = new RhinoUrbanModelPipeline(doc, UrbanModel.Instance, loggerFactory)
            .WithDataGatherStep(zoneStep)
            .WithZoneAdditionSteps()
            .WithFullModelOutput()
            .WithMetricsCalculation(false, doc.ModelAbsoluteTolerance);

        // Attach event handler for UI updates.
        var eventHandler = Urban_RhinoPlugin.Instance.EventHandler;
        if (eventHandler != null)
            pipeline.WithEventHandler(eventHandler);

        pipeline.Run();
        doc.Views.Redraw();

        return new ModelStateMessage(UrbanModel.Instance);
    }
}
