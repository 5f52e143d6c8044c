// Stand-in for the Rhino SDK (RhinoCommon).
namespace Rhino.UI;

public static class RhinoEtoApp
{
    public static Eto.Forms.Window? MainWindow { get; internal set; }
}
