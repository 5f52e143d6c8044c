/*
 * Adds or updates buildings from the current selection in one of two modes chosen by
 * manual_generationType. Footprint mode takes selected curves plus floor height and floor count.
 * Mass mode takes selected Breps or Extrusions plus floor height and the model instance. Each mode
 * builds its own gather step and hands it to RunPipeline. RunPipeline adds building add-or-update
 * steps, full model output and metrics calculation, then redraws and returns the model state. Both
 * modes give new buildings the model's "Undefined" use.
 */
using PELSATIX.Urban.Core;
using PELSATIX.Urban.Core.Models;
using PELSATIX.Urban.RhinoInterface;
using PELSATIX.Urban.RhinoInterface.EventHandler;
using PELSATIX.Urban.RhinoInterface.Logging;
using PELSATIX.Urban.RhinoInterface.Pipeline.RhinoDataGatherSteps;
using PELSATIX.Urban.RhinoPlugin.HTML_UI.MessageToUI;
using PELSATIX.Urban.RhinoPlugin.HTML_UI.MessagesFromUI;
using Microsoft.Extensions.Logging;
using Rhino.DocObjects;

namespace PELSATIX.Urban.RhinoPlugin.HTML_UI.MessagesFromUI;

public class BuildingMessage : IMessageFromUI<ModelStateMessage>
{
    public TypeOfMessage MessageType => TypeOfMessage.Building;
    /// <summary>
    /// Both floor values default to 0 when the UI omits them and reach the gather steps unchanged.
    /// </summary>
    public int FloorCount { get; init; }
    public double FloorHeight { get; init; }

    /// <summary>
    /// Workflow mode: "Footprint" or "Mass".
    /// </summary>
    public string manual_generationType { get; init; } = "Footprint";

    public ModelStateMessage HandleMessage()
    {
        var doc = Rhino.RhinoDoc.ActiveDoc;
        // Fetched once before the mode is chosen, so both paths assign the same use.
        var use = UrbanModel.Instance.GetUse("Undefined");

        // The comparison is exact and case-sensitive, so "mass", an empty string or any other
        // value takes footprint mode.
        if (manual_generationType == "Mass")
            return HandleMassMode(doc, use);
        else
            return HandleFootprintMode(doc, use);
    }

    // ─────────────────────────────────────────────────────────────────────────
    // Footprint Mode — select curves
    // ─────────────────────────────────────────────────────────────────────────
    private ModelStateMessage HandleFootprintMode(Rhino.RhinoDoc doc, Use use)
    {
        var selectedCurves = doc.Objects
            .GetSelectedObjects(false, false)
            .Where(obj => obj.ObjectType == ObjectType.Curve)
            .ToList();

        if (selectedCurves.Count == 0)
            throw new Exception("Select one or more building footprint curves first.");

        using var loggerFactory = new LoggerFactory().AddRhinoLog();
        // Footprint mode is the only path that forwards FloorCount.
        var footprintStep = new SelectBuildingFootprintStep(
            selectedCurves, FloorHeight, FloorCount, use, loggerFactory);
        return RunPipeline(doc, footprintStep, loggerFactory);
    }

    // ─────────────────────────────────────────────────────────────────────────
    // Mass Mode — select Breps or Extrusions
    // ─────────────────────────────────────────────────────────────────────────
    private ModelStateMessage HandleMassMode(Rhino.RhinoDoc doc, Use use)
    {
        // Extrusions are accepted alongside Breps because Rhino can store simple extruded solids
        // as Extrusion objects rather than Breps.
        var selectedBreps = doc.Objects
            .GetSelectedObjects(false, false)
            .Where(obj => obj.ObjectType == ObjectType.Brep
                       || obj.ObjectType == ObjectType.Extrusion)
            .ToList();

        if (selectedBreps.Count == 0)
            throw new Exception("Select one or more building envelope Breps or Extrusions first.");

        using var loggerFactory = new LoggerFactory().AddRhinoLog();
        // The envelope step gets the floor height and the model instance but no floor count.
        var envelopeStep = new SelectBuildingEnvelopeStep(
            selectedBreps, FloorHeight, use, UrbanModel.Instance, loggerFactory);
        return RunPipeline(doc, envelopeStep, loggerFactory);
    }

    // ─────────────────────────────────────────────────────────────────────────
    // Shared pipeline orchestration
    // ─────────────────────────────────────────────────────────────────────────
    private ModelStateMessage RunPipeline(
        Rhino.RhinoDoc doc,
        IRhinoDataGatherStep gatherStep,
        ILoggerFactory loggerFactory)
    {
        // Both modes end here. The logger factory passed in is still alive because the caller's
        // using declaration disposes it only after this method returns.
        var pipeline = new RhinoUrbanModelPipeline(doc, UrbanModel.Instance, loggerFactory)
            .WithDataGatherStep(gatherStep)
            .WithBuildingAddOrUpdateSteps()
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
