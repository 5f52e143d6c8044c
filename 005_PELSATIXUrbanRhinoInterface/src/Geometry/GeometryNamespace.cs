// Only holds the namespace that the plug-in's MCP bridge imports; nothing in it is used.
namespace PELSATIX.Urban.RhinoInterface.Geometry;

public static class GeometryNamespace
{
}
