/*
 * Adds one building to the shared urban model from a picked footprint curve. The user picks a
 * single curve while setting a use, a height and a count as command-line options. The picked
 * object and the option values go into a footprint gather step, and a pipeline on the shared model
 * runs that step with the add-or-update, output, metrics and event-handler stages. The logger
 * factory lives only for this one run.
 */
using PELSATIX.Urban.Core;
using PELSATIX.Urban.Core.Models;
using PELSATIX.Urban.RhinoInterface;
using PELSATIX.Urban.RhinoInterface.Logging;
using PELSATIX.Urban.RhinoInterface.Pipeline.RhinoDataGatherSteps;
using PELSATIX.Primitives;
using Microsoft.Extensions.Logging;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using System;
using System.Linq;

namespace PELSATIX.Urban.RhinoPlugin;

public class AddBuilding_PELSATIXUrban : Command
{
    public AddBuilding_PELSATIXUrban()
    {

        Instance = this;
    }

    public static AddBuilding_PELSATIXUrban Instance { get; private set; }

    public override string EnglishName => "AddBuilding_PELSATIXUrban";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
        var go = new GetObject();
        go.SetCommandPrompt("Select building footprint curve");
        go.GeometryFilter = ObjectType.Curve;

        // Height defaults to 3.0 and is kept within 0.1 to 100; count defaults to 1 and is kept
        // within 1 to 1000.
        var heightOption = new OptionDouble(3.0, 0.1, 100.0);
        var countOption = new OptionInteger(1, 1, 1000);
        string[] useNames = UrbanModel.Instance.Uses.Select(u => u.Name).ToArray();
        var useListIndex = go.AddOptionList("Use", useNames, 0);
        // Starts at 0 to match the list's default index, so the first use applies if the user
        // never touches the option.
        var selectedUseIndex = 0;

        go.AddOptionDouble("Height", ref heightOption);
        go.AddOptionInteger("Count", ref countOption);

        if (!TryRunSelectionLoop(go, useListIndex, ref selectedUseIndex))
            return Result.Cancel;

        Use selectedUse = UrbanModel.Instance.Uses[selectedUseIndex];

        double height = heightOption.CurrentValue;
        int count = countOption.CurrentValue;

        // The object can be gone by the time it is read back, so a null result ends the command as
        // a failure with no model change.
        var footprintObject = go.Object(0).Object();
        if (footprintObject == null)
        {
            RhinoApp.WriteLine("Selected object is no longer valid.");
            return Result.Failure;
        }

        var selectedObjects = new[] { footprintObject };
        using var loggerFactory = new LoggerFactory().AddRhinoLog();

        var step = new SelectBuildingFootprintStep(selectedObjects, height, count, selectedUse, loggerFactory);

        new RhinoUrbanModelPipeline(doc,UrbanModel.Instance, loggerFactory)
            .WithDataGatherStep(step)
            .WithBuildingAddOrUpdateSteps()
            .WithFullModelOutput()
            .WithMetricsCalculation(true, doc.ModelAbsoluteTolerance, doc.Name)
            .WithEventHandler(Urban_RhinoPlugin.Instance.EventHandler)
            .Run();

        doc.Views.Redraw();
        // The reported total is height times count, so Height 3 and Count 4 print total height=12.
        RhinoApp.WriteLine($"Added building: {count} storeys, total height={height * count}, use={selectedUse.Name}.");
        return Result.Success;
    }

    /// <summary>
    /// Prompts again after every option click and records only clicks on the use list. Returns true
    /// only when an object was picked; Cancel, Enter with nothing picked and every other result
    /// give false.
    /// </summary>
    private static bool TryRunSelectionLoop(GetObject go, int useListIndex, ref int selectedUseIndex)
    {
        while (true)
        {
            var getResult = go.Get();

            if (getResult == GetResult.Option)
            {
                if (go.Option().Index == useListIndex)
                    selectedUseIndex = go.Option().CurrentListOptionIndex;
                continue;
            }

            return getResult == GetResult.Object;
        }
    }
}
