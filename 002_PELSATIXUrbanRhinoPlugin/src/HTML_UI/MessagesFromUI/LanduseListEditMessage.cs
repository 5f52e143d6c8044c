/*
 * Adds, edits or removes an entry in the model's land-use list. It maps the UI's edit type to
 * UseEditType, parses the color and id, and runs a pipeline with a use-modification gather step
 * and the list-edit steps. The pipeline then writes the full model and recalculates metrics before
 * the state goes back to the UI.
 */
using System.Drawing;
using PELSATIX.Urban.Core.Enums;
using PELSATIX.Urban.RhinoInterface;
using PELSATIX.Urban.RhinoInterface.EventHandler;
using PELSATIX.Urban.RhinoInterface.Logging;
using PELSATIX.Urban.RhinoInterface.Pipeline.RhinoDataGatherSteps;
using PELSATIX.Urban.RhinoPlugin.HTML_UI.MessageToUI;
using Microsoft.Extensions.Logging;
using Rhino.DocObjects;

namespace PELSATIX.Urban.RhinoPlugin.HTML_UI.MessagesFromUI;

public class LanduseListEditMessage : IMessageFromUI<ModelStateMessage>
{
    public TypeOfMessage MessageType => TypeOfMessage.LanduseListEdit;
    public string useEditType { get; init; } = string.Empty;
    public string name         { get; init; } = string.Empty;
    public string color        { get; init; } = string.Empty;
    public string id           { get; init; } = string.Empty;

    public ModelStateMessage HandleMessage()
    {
        var doc = Rhino.RhinoDoc.ActiveDoc
            ?? throw new Exception("No active Rhino document.");

        // Matching is exact and lower-case. Any other value throws ArgumentException before the
        // pipeline is built.
        var editType = useEditType switch
        {
            "add"    => UseEditType.Add,
            "edit"   => UseEditType.Edit,
            "remove" => UseEditType.Remove,
            _        => throw new ArgumentException("Unknown useEditType: " + useEditType)
        };
        var parsedColor = ParseColor(color);
        // An empty id gets a fresh Guid. A non-empty id must be a valid Guid, or Guid.Parse
        // throws.
        var parsedId    = string.IsNullOrEmpty(id) ? Guid.NewGuid() : Guid.Parse(id);

        using var loggerFactory = new LoggerFactory().AddRhinoLog();

        var gatherStep = new UseModificationGatherStep(editType, name, parsedColor, parsedId);

        var pipeline = new RhinoUrbanModelPipeline(doc, PELSATIX.Urban.Core.UrbanModel.Instance, loggerFactory)
            .WithDataGatherStep(gatherStep)
            .WithLanduseListEditSteps()
            .WithFullModelOutput()
            .WithMetricsCalculation(false, doc.ModelAbsoluteTolerance);

        var eventHandler = Urban_RhinoPlugin.Instance.EventHandler;
        if (eventHandler != null)
            pipeline.WithEventHandler(eventHandler);

        pipeline.Run();

        doc.Views.Redraw();
        return new ModelStateMessage(PELSATIX.Urban.Core.UrbanModel.Instance);
    }

    /// <summary>
    /// Tries hex first, then "r,g,b", then a known color name, and returns gray for null or empty
    /// input.
    /// </summary>
    internal static Color ParseColor(string colorString)
    {
        if (string.IsNullOrEmpty(colorString))
            return Color.Gray;

        var hex = colorString.TrimStart('#');

        // A leading '#' is optional, so "FF8000" and "#FF8000" both give red 255, green 128, blue
        // 0. With eight digits the last pair is alpha, so "#FF800080" has alpha 128.
        if (hex.Length is 6 or 8
            && int.TryParse(hex[..2], System.Globalization.NumberStyles.HexNumber, null, out var r1)
            && int.TryParse(hex[2..4], System.Globalization.NumberStyles.HexNumber, null, out var g1)
            && int.TryParse(hex[4..6], System.Globalization.NumberStyles.HexNumber, null, out var b1))
            return hex.Length == 8
                ? Color.FromArgb(int.Parse(hex[6..8], System.Globalization.NumberStyles.HexNumber), r1, g1, b1)
                : Color.FromArgb(r1, g1, b1);

        // A string like "255, 128, 0" works because int.TryParse allows surrounding spaces by
        // default. Color.FromArgb throws for a component outside 0 to 255, such as "300,0,0".
        var parts = colorString.Split(',', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 3
            && int.TryParse(parts[0], out var r2)
            && int.TryParse(parts[1], out var g2)
            && int.TryParse(parts[2], out var b2))
            return Color.FromArgb(r2, g2, b2);

        // Color.FromName does not throw on an unknown name. It returns a color whose ARGB
        // components are all zero.
        return Color.FromName(colorString);
    }
}
