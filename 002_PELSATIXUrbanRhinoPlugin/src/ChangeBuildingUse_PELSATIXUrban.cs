/*
 * Changes the use of buildings the user picks as envelope Breps or floor plate outline curves. A
 * prompt loop collects objects while the use list can be changed. The picked object ids and the
 * chosen use go to a use-change gather step, which a pipeline runs with the use-change, output,
 * metrics and event-handler stages. Only the ids of the picks are passed on, not the objects
 * themselves.
 */
using PELSATIX.Urban.Core;
using PELSATIX.Urban.Core.Models;
using PELSATIX.Urban.RhinoInterface;
using PELSATIX.Urban.RhinoInterface.Logging;
using PELSATIX.Urban.RhinoInterface.Pipeline.RhinoDataGatherSteps;
using Microsoft.Extensions.Logging;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Input.Custom;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PELSATIX.Urban.RhinoPlugin;

public class ChangeBuildingUse_PELSATIXUrban : Command
{
    public ChangeBuildingUse_PELSATIXUrban()
    {

        Instance = this;
    }

    public static ChangeBuildingUse_PELSATIXUrban Instance { get; private set; }

    public override string EnglishName => "ChangeBuildingUse_PELSATIXUrban";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
        var go = new GetObject();
        go.SetCommandPrompt("Select building envelopes (Breps) and/or floor plate outlines (curves)");
        go.GeometryFilter = ObjectType.Brep | ObjectType.Curve;
        // Objects selected before the command are not taken, so every building has to be picked at
        // the prompt.
        go.EnablePreSelect(false, true);
        go.SubObjectSelect = false;
        // Picking one member of a group picks the whole group, and sub-objects such as single Brep
        // faces can't be picked on their own.
        go.GroupSelect = true;

        string[] useNames = UrbanModel.Instance.Uses.Select(u => u.Name).ToArray();
        var useListIndex = go.AddOptionList("Use", useNames, 0);
        var selectedUseIndex = 0;

        if (!TryRunSelectionLoop(go, useListIndex, ref selectedUseIndex))
            return Result.Cancel;

        // Guards against a successful get that still holds no objects.
        if (go.ObjectCount == 0)
        {
            RhinoApp.WriteLine("No objects selected.");
            return Result.Cancel;
        }

        Use targetUse = UrbanModel.Instance.Uses[selectedUseIndex];

        // Ids are copied out of the getter in pick order, with the same loop index reading each
        // picked object.
        var selectedIds = new List<Guid>(go.ObjectCount);
        for (var objectIndex = 0; objectIndex < go.ObjectCount; objectIndex++)
            selectedIds.Add(go.Object(objectIndex).ObjectId);

        using var loggerFactory = new LoggerFactory().AddRhinoLog();

        new RhinoUrbanModelPipeline(doc, UrbanModel.Instance, loggerFactory)
            .WithDataGatherStep(new BuildingUseChangeGatherStep(selectedIds, targetUse))
            .WithBuildingUseChangeSteps()
            .WithFullModelOutput()
            .WithMetricsCalculation(true, doc.ModelAbsoluteTolerance, doc.Name)
            .WithEventHandler(Urban_RhinoPlugin.Instance.EventHandler)
            .Run();

        doc.Views.Redraw();
        // The count is of picked objects, not of buildings the pipeline changed.
        RhinoApp.WriteLine($"Changed {go.ObjectCount} selected building(s) to use: {targetUse.Name}.");
        return Result.Success;
    }

    /// <summary>
    /// Works like the building command's loop but with multi-pick; it returns true only on an
    /// Object result.
    /// </summary>
    private static bool TryRunSelectionLoop(GetObject go, int useListIndex, ref int selectedUseIndex)
    {
        while (true)
        {
            // Several buildings can be picked in one go; Enter ends the pick.
            var getResult = go.GetMultiple(1, 100000);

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
