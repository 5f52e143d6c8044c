// Stand-in for the Rhino SDK (RhinoCommon).
namespace Rhino;

public static class RhinoMath
{
    public static double ToDegrees(double radians) => radians * 180.0 / Math.PI;
}
