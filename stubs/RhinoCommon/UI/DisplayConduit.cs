// Stand-in for the Rhino SDK (RhinoCommon).
namespace Rhino.Display;

public abstract class DisplayConduit
{
}
