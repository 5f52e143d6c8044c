/*
 * Adds transit corridors from one or more picked centerline curves. A prompt loop lets the user
 * set the width and transit type as options. The picked objects, width and type then feed a
 * centerline gather step, which a pipeline runs with the transit addition, output, metrics and
 * event-handler stages. The transit count is taken before and after the run to give the number
 * reported as added.
 */
using PELSATIX.Urban.Core;
using PELSATIX.Urban.Core.Enums;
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

public class AddTransit_PELSATIXUrban : Command
{
    public AddTransit_PELSATIXUrban()
    {

        Instance = this;
    }

    public static AddTransit_PELSATIXUrban Instance { get; private set; }

    public override string EnglishName => "AddTransit_PELSATIXUrban";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
        var go = new GetObject();
        go.SetCommandPrompt("Select centerline curves");
        go.GeometryFilter = ObjectType.Curve;

        // Width defaults to 7.0; the lower bound of 0.001 keeps it positive, and there is no
        // practical upper limit.
        var widthOption = new OptionDouble(7.0, 0.001, double.MaxValue);
        go.AddOptionDouble("Width", ref widthOption);

        var transitTypeListIndex = go.AddOptionEnumList<TransitType>("Type", TransitType.LightRail);
        var selectedType = TransitType.LightRail;

        while (true)
        {
            var getResult = go.GetMultiple(1, 100000);

            if (getResult == GetResult.Option)
            {
                if (go.Option().Index == transitTypeListIndex)
                    selectedType = (TransitType)go.Option().CurrentListOptionIndex;
                continue;
            }

            if (getResult != GetResult.Object)
                return go.CommandResult();

            double widthValue = widthOption.CurrentValue;

            var selectedObjects = go.Objects().Select(x => x.Object()).ToList();

            using var loggerFactory = new LoggerFactory().AddRhinoLog();

            var transitsBefore = UrbanModel.Instance.Transits.Count;

            var step = new SelectTransitCenterlinesStep(selectedObjects, widthValue, selectedType, loggerFactory);
            new RhinoUrbanModelPipeline(doc, UrbanModel.Instance, loggerFactory)
                .WithDataGatherStep(step)
                .WithTransitAdditionSteps()
                .WithFullModelOutput()
                .WithMetricsCalculation(true, doc.ModelAbsoluteTolerance, doc.Name)
                .WithEventHandler(Urban_RhinoPlugin.Instance.EventHandler)
                .Run();

            doc.Views.Redraw();

            // Clamped at zero so a run that leaves fewer transits never reports a negative number;
            // 5 before and 7 after reports 2.
            var transitsAdded = Math.Max(0, UrbanModel.Instance.Transits.Count - transitsBefore);
            RhinoApp.WriteLine($"Added {transitsAdded} transit corridor(s), width={widthValue}, type={selectedType}.");
            return Result.Success;
        }
    }
}
