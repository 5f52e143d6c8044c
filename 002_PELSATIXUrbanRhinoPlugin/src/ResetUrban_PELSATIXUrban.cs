/*
 * Clears all urban elements after the user types a confirmation word. The reset step runs through
 * a pipeline on the shared model with full output and the plugin's event handler, but with no
 * metrics stage.
 */
using PELSATIX.Urban.Core;
using PELSATIX.Urban.Core.ModelActions;
using PELSATIX.Urban.RhinoInterface;
using PELSATIX.Urban.RhinoInterface.Logging;
using Microsoft.Extensions.Logging;
using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Input.Custom;
using System;

namespace PELSATIX.Urban.RhinoPlugin;

public class ResetUrban_PELSATIXUrban : Command
{
    public ResetUrban_PELSATIXUrban()
    {

        Instance = this;
    }

    public static ResetUrban_PELSATIXUrban Instance { get; private set; }

    public override string EnglishName => "ResetUrban_PELSATIXUrban";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
        var gs = new GetString();
        gs.SetCommandPrompt("Type 'yes' to confirm reset of all urban geometry");
        gs.Get();

        // Escape or any other non-success result is returned as it is, so only an actual typed
        // string reaches the check.
        if (gs.CommandResult() != Result.Success)
            return gs.CommandResult();

        // The check ignores case, so 'YES' confirms while 'y' or any other text cancels.
        if (!gs.StringResult().Equals("yes", StringComparison.OrdinalIgnoreCase))
        {
            RhinoApp.WriteLine("Reset cancelled.");
            return Result.Cancel;
        }

        using var loggerFactory = new LoggerFactory().AddRhinoLog();

        var pipeline = new RhinoUrbanModelPipeline(doc, UrbanModel.Instance, loggerFactory);
        // The return values of the With calls are discarded, so this relies on them configuring
        // this same pipeline instance.
        pipeline.WithUrbanElementStep(new ResetUrbanElementsStep(null));
        pipeline.WithFullModelOutput();
        pipeline.WithEventHandler(Urban_RhinoPlugin.Instance.EventHandler);
        pipeline.Run();

        doc.Views.Redraw();

        RhinoApp.WriteLine("Urban model reset. All geometry deleted.");
        return Result.Success;
    }
}
