/*
 * Adds a named zone to the shared urban model from one picked boundary curve. The curve is picked
 * first, and then a name is asked for and checked. Only a name that is not blank, contains no '::'
 * and is not already used by a zone reaches the boundary gather step. That step then runs in a
 * pipeline with the zone addition, output, metrics and event-handler stages.
 */
using PELSATIX.Urban.Core;
using PELSATIX.Urban.RhinoInterface;
using PELSATIX.Urban.RhinoInterface.Logging;
using PELSATIX.Urban.RhinoInterface.Pipeline.RhinoDataGatherSteps;
using Microsoft.Extensions.Logging;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Input.Custom;
using System.Linq;

namespace PELSATIX.Urban.RhinoPlugin;

public class AddZone_PELSATIXUrban : Command
{
    public AddZone_PELSATIXUrban()
    {

        Instance = this;
    }

    public static AddZone_PELSATIXUrban Instance { get; private set; }

    public override string EnglishName => "AddZone_PELSATIXUrban";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
        var go = new GetObject();
        go.SetCommandPrompt("Select closed curve for zone boundary");
        go.GeometryFilter = ObjectType.Curve;

        if (go.Get() != GetResult.Object)
            return Result.Cancel;

        var boundaryObject = go.Object(0).Object();
        // A picked object that has since become invalid ends the command before the name prompt.
        if (boundaryObject == null)
        {
            RhinoApp.WriteLine("Selected object is no longer valid.");
            return Result.Failure;
        }

        var zoneName = string.Empty;
        // Cancelling the prompt and typing only whitespace both end the command as cancelled
        // rather than failed.
        if (RhinoGet.GetString("Zone name", false, ref zoneName) != Result.Success
            || string.IsNullOrWhiteSpace(zoneName))
            return Result.Cancel;

        if (zoneName.Contains("::"))
        {
            RhinoApp.WriteLine("Zone name must not contain '::'.");
            return Result.Failure;
        }
        // The match is exact and case-sensitive, so 'Park' and 'park' count as different zones.
        if (UrbanModel.Instance.Zones.Any(z => z.Name == zoneName))
        {
            RhinoApp.WriteLine($"A zone named '{zoneName}' already exists.");
            return Result.Failure;
        }

        var selectedObjects = new[] { boundaryObject };
        using var loggerFactory = new LoggerFactory().AddRhinoLog();

        var step = new SelectZoneBoundaryStep(selectedObjects, zoneName, loggerFactory);

        new RhinoUrbanModelPipeline(doc, UrbanModel.Instance, loggerFactory)
            .WithDataGatherStep(step)
            .WithZoneAdditionSteps()
            .WithFullModelOutput()
            .WithMetricsCalculation(true, doc.ModelAbsoluteTolerance, doc.Name)
            .WithEventHandler(Urban_RhinoPlugin.Instance.EventHandler)
            .Run();

        doc.Views.Redraw();
        RhinoApp.WriteLine($"Added zone: {zoneName}");
        return Result.Success;
    }
}
