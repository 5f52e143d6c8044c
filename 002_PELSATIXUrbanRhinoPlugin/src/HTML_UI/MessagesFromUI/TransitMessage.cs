/*
 * Turns the user's current curve selection in the active Rhino document into transit entries in
 * the shared urban model. HandleMessage keeps only selected curves, wraps them with RoadWidth and
 * the default transit type in a gather step, then runs a pipeline that adds transit, outputs the
 * full model and calculates metrics. The reply is built from the same UrbanModel instance the
 * pipeline changed.
 */
using System;
using System.Linq;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using PELSATIX.Urban.Core;
using PELSATIX.Urban.Core.Enums;
using PELSATIX.Urban.RhinoInterface;
using PELSATIX.Urban.RhinoInterface.Logging;
using PELSATIX.Urban.RhinoInterface.Pipeline;
using PELSATIX.Urban.RhinoInterface.Pipeline.RhinoDataGatherSteps;
using PELSATIX.Urban.RhinoPlugin.HTML_UI.MessageToUI;

namespace PELSATIX.Urban.RhinoPlugin.HTML_UI.MessagesFromUI;

/// <summary>
/// Handles the UI request to add transit layers from selected centerline curves.
/// </summary>
public class TransitMessage : IMessageFromUI<ModelStateMessage>
{
    public TypeOfMessage MessageType => TypeOfMessage.Transit;

    public double RoadWidth { get; init; }

    /// <summary>
    /// Executes the transit pipeline: uses the user's current curve selection (must be selected before invoking).
    /// </summary>
    public ModelStateMessage HandleMessage()
    {
        var doc = RhinoDoc.ActiveDoc;

        // Lights and grips are excluded, and any selected non-curve objects are silently dropped.
        var curves = doc.Objects.GetSelectedObjects(includeLights: false, includeGrips: false)
            .Where(obj => obj.ObjectType == ObjectType.Curve)
            .ToList();

        // Fails before any logger or pipeline is created.
        if (curves.Count == 0)
        {
            throw new Exception("Select one or more transit centerline curves first.");
        }

        // Disposed when the method returns, after Run has finished.
        using var factory = new LoggerFactory().AddRhinoLog();

        var transitStep = new SelectTransitCenterlinesStep(curves, RoadWidth, TransitType.Default, factory);

        var pipeline = new RhinoUrbanModelPipeline(doc, UrbanModel.Instance, factory)
            .WithDataGatherStep(transitStep)
            .WithTransitAdditionSteps()
            .WithFullModelOutput()
            .WithMetricsCalculation(false, doc.ModelAbsoluteTolerance, null);

        var handler = Urban_RhinoPlugin.Instance.EventHandler;
        // The pipeline runs without an event handler when the plugin has none.
        if (handler != null)
        {
            pipeline.WithEventHandler(handler);
        }

        pipeline.Run();
        doc.Views.Redraw();

        return new ModelStateMessage(UrbanModel.Instance);
    }
}
