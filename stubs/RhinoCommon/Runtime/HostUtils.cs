// Stand-in for the Rhino SDK (RhinoCommon).
using Rhino.Commands;
using Rhino.PlugIns;
using Rhino.UI;

namespace Rhino.Runtime;

public static class HostUtils
{
    public static Func<string?>? CommandLineSource { get; set; }

    public static RhinoDoc CreateDocument(string? name = null, double modelAbsoluteTolerance = 0.001) =>
        new(name, modelAbsoluteTolerance);

    public static void SetActiveDoc(RhinoDoc? doc)
    {
        RhinoDoc.ActiveDoc = doc;
        RhinoApp.SetUiThread();
    }

    public static void BeginOpenDocument(RhinoDoc doc) => doc.RaiseOpen(true);

    public static void EndOpenDocument(RhinoDoc doc) => doc.RaiseOpen(false);

    public static LoadReturnCode LoadPlugIn(PlugIn plugIn, out string errorMessage)
    {
        errorMessage = "";
        return plugIn.Load(ref errorMessage);
    }

    public static void ShutdownPlugIn(PlugIn plugIn) => plugIn.Shutdown();

    public static Result RunCommand(Command command, RhinoDoc doc) => command.Run(doc);

    public static void RaiseIdle() => RhinoApp.RaiseIdle();

    public static int RunQueuedUiCalls() => RhinoApp.RunQueuedUiCalls();

    public static void SetMainWindow(Eto.Forms.Window? window) => RhinoEtoApp.MainWindow = window;
}
