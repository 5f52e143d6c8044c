/*
 * Immutable record holding a count, a running length and an area, with one shared zero-valued
 * instance.
 */
using System.Runtime.InteropServices.Marshalling;
using System.Text.Json.Serialization;
using PELSATIX.Urban.Core;
using PELSATIX.Urban.Core.Models;
using PELSATIX.Urban.RhinoInterface;
using PELSATIX.Urban.RhinoInterface.EventHandler;
using Eto.Forms;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.UI;

namespace PELSATIX.Urban.RhinoPlugin.HTML_UI.MessageToUI;

public record TransitSelectionMetrics(int Count, double RunningLength, double Area)
{
    /// <summary>
    /// The initializer runs once, so every read of Empty returns that same record.
    /// </summary>
    public static TransitSelectionMetrics Empty { get; } = new(0, 0.0, 0.0);
}
