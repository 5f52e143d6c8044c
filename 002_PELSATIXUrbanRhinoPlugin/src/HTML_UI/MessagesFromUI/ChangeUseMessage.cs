/*
 * Gives every selected curve and Brep the land use named by the UI. The ids of those objects and
 * the resolved use go into a gather step. The pipeline then runs both a parcel use change and a
 * building use change. Only parcel and building outputters are registered before metrics are
 * recalculated, rather than the full model output.
 */
using System.Linq;
using PELSATIX.Urban.Core;
using PELSATIX.Urban.Core.ModelActions;
using PELSATIX.Urban.RhinoInterface;
using PELSATIX.Urban.RhinoInterface.Pipeline.Outputters;
using PELSATIX.Urban.RhinoInterface.Logging;
using PELSATIX.Urban.RhinoInterface.Pipeline.RhinoDataGatherSteps;
using PELSATIX.Urban.RhinoPlugin.HTML_UI.MessageToUI;
using Microsoft.Extensions.Logging;
using Rhino.DocObjects;

namespace PELSATIX.Urban.RhinoPlugin.HTML_UI.MessagesFromUI;

public class ChangeUseMessage : IMessageFromUI<ModelStateMessage>
{
    public TypeOfMessage MessageType => TypeOfMessage.Landuse;
    public string Use { get; init; } = string.Empty;

    public ModelStateMessage HandleMessage()
    {
        var doc = Rhino.RhinoDoc.ActiveDoc
            ?? throw new Exception("No active Rhino document.");

        // Curves and Breps qualify here, while Extrusion objects are not picked up.
        var selected = doc.Objects
            .GetSelectedObjects(false, false)
            .Where(obj => obj.ObjectType == ObjectType.Curve
                       || obj.ObjectType == ObjectType.Brep)
            .ToList();

        if (selected.Count == 0)
            throw new Exception("Select one or more parcels, building envelopes, or floor plate curves first.");

        var use = UrbanModel.Instance.GetUse(Use);
        // Only object ids go to the gather step, not the Rhino objects themselves.
        var ids = selected.Select(obj => obj.Id).ToList();

        using var loggerFactory = new LoggerFactory().AddRhinoLog();
        // Both change steps are added on every request, whatever mix of parcels and buildings is
        // selected.
        var pipeline = new RhinoUrbanModelPipeline(doc, UrbanModel.Instance, loggerFactory)
            .WithDataGatherStep(new ElementUseChangeGatherStep(ids, use))
            .WithUrbanElementStep(new ChangeParcelUseStep())
            .WithUrbanElementStep(new ChangeBuildingUseStep())
            .WithRhinoOutputter<ParcelOutputter>()
            .WithRhinoOutputter<BuildingOutputter>()
            .WithMetricsCalculation(false, doc.ModelAbsoluteTolerance);

        var eventHandler = Urban_RhinoPlugin.Instance?.EventHandler;
        if (eventHandler != null)
            pipeline.WithEventHandler(eventHandler);

        pipeline.Run();

        doc.Views.Redraw();
        return new ModelStateMessage(UrbanModel.Instance);
    }
}
